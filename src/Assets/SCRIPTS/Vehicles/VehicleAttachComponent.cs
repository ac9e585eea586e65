/*
 * Links a ToggleInteraction to a trailer hitch: opening attaches the trailer, and closing detaches
 * it. Each plays a one-shot sound at trailerAttach and tells the vehicle audio. Init must be
 * called first, since it stores the audio and binds the callbacks.
 */
using UnityEngine;
using NWH.VehiclePhysics2.Modules.Trailer;

[System.Serializable]
public class VehicleAttachComponent
{
    [SerializeField] private Enums.Audio attachAudio;
    [SerializeField] private Enums.Audio detachAudio;

    [SerializeField] private ToggleInteraction interaction;
    [SerializeField] private Transform trailerAttach;
    [SerializeField] private TrailerHitchModuleWrapper trailerHitch;

    /// <summary>
    /// May be null; Attach and Detach then skip the audio notice.
    /// </summary>
    private VehicleAudio vehicleAudio;

    public TrailerHitchModuleWrapper GetTrailerHitch()
    {
        return trailerHitch;
    }

    public void Init(VehicleAudio vehicleAudio)
    {
        this.vehicleAudio = vehicleAudio;

        interaction.SetOpenAction(Attach);
        interaction.SetCloseAction(Detach);
        interaction.SetCondition(Condition);
    }

    public void Attach(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        trailerHitch.AttachTrailer();
        AudioManager.GetInstance().PlayOneShoot(attachAudio, trailerAttach.position);
        vehicleAudio?.AttachedTrailer(true);
    }

    public void Detach(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Does nothing when no trailer is attached; otherwise it also forces the toggle back to
        // inactive.
        if (trailerHitch.GetAttachedTrailer() != null)
        {
            interaction.SetActive(false);
            trailerHitch.DetachTrailer();
            AudioManager.GetInstance().PlayOneShoot(detachAudio, trailerAttach.position);
            vehicleAudio?.AttachedTrailer(false);
        }
    }

    /// <summary>
    /// Allows the toggle only for an empty-handed character without a rope, while the hitch is
    /// unlocked and a trailer is in range.
    /// </summary>
    public bool Condition(Character character)
    {
        if (character.HasPickupObject())
            return false;
        
        if (character.IsHasRope())
            return false;

        if (trailerHitch.IsLocked)
            return false;

        if (!trailerHitch.IsTrailerInRange)
            return false;

        return true;
    }
}
