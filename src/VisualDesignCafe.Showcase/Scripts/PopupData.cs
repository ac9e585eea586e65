/*
 * An asset describing a popup: localisation tags, type, voice-over, how it closes, how it affects
 * input, movement, camera and mouse, and optional secondary briefings. Designers author instances
 * in the editor, or ConstructNew builds one at runtime through Init. Init picks the close type
 * from whether a voice-over is given and disables input locking.
 */
using UnityEngine;
using FMODUnity;
using UnityEngine.InputSystem;

[CreateAssetMenu(fileName = "PopupData", menuName = "Game/UI/Popup Data")]
public class PopupData : ScriptableObject
{
    [field: SerializeField] public string TitleTag { get; private set; }
    [field: SerializeField] public string DescriptionTag { get; private set; }
    [HideInInspector] public InputActionReference InputAction;
    [field: SerializeField] public Enums.PopupType PopupType { get; private set; }
    [field: SerializeField] public Enums.PopupCloseType CloseType { get; private set; }
    [field: SerializeField] public EventReference VoiceOver { get; private set; }
    [field: SerializeField] public bool DontInterruptOtherDialogues { get; private set; } = false;
    [field: SerializeField] public bool LockInput { get; private set; } = true;
    [field: SerializeField] public bool FreezeMovement { get; private set; }
    [field: SerializeField] public bool LockVehicleCamera { get; private set; } = false;
    [field: SerializeField] public bool ForceUnlockMouse { get; private set; } = false;
    [field: SerializeField] public bool FaceCamera { get; private set; } = false; 
    /// <summary>
    /// These are hidden in the inspector but still serialized as public fields.
    /// </summary>
    [HideInInspector] public float volumeMultiplier = 1f;
    [HideInInspector] public float ambientVolumeMultiplier = 0.1f;
    [HideInInspector] public float timeout = 1f;
    [HideInInspector] public bool canSkip = false;
    [HideInInspector] public bool showAdditionalInfo = false;
    [HideInInspector] public string additionalInfoTag = "";

    [field: SerializeField, Header("Secondary popups: ")] public Briefing[] Briefings { get; private set; }

    public void Init(string titleTag, string descriptionTag, EventReference voiceOver, Briefing[] briefings, Enums.PopupType popupType)
    {
        TitleTag = titleTag;
        DescriptionTag = descriptionTag;
        VoiceOver = voiceOver;
        // Stores the caller's array itself, not a copy.
        Briefings = briefings;
        PopupType = popupType;

        // With no voice-over, the popup closes by timeout, which is raised from the default 1 to
        // 8. Otherwise it closes when the voice-over finishes.
        if (voiceOver.IsNull)
        {
            CloseType = Enums.PopupCloseType.Timeout;
            timeout = 8f;
        }
        else {
            CloseType = Enums.PopupCloseType.VoiceOverFinished;
        }

        // Runtime-built popups never lock input, unlike the asset default of true.
        LockInput = false;
    }

    public static PopupData ConstructNew(string titleTag, string descriptionTag, EventReference voiceOver, Briefing[] briefings, Enums.PopupType popupType)
    {
        // CreateInstance makes an in-memory object that is not saved as an asset.
        PopupData instance = CreateInstance<PopupData>();
        instance.Init(titleTag, descriptionTag, voiceOver, briefings, popupType);

        return instance;
    }

    /// <summary>
    /// Secondary popup content with its own title, description and voice-over, but no close type or
    /// timing of its own.
    /// </summary>
    [System.Serializable]
    public struct Briefing
    {
        public string TitleTag;
        public string DescriptionTag;
        public EventReference VoiceOver;
    }
}
