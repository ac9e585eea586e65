/*
 * Plays a radio message: FmodEvent audio, a localized subtitle and a player arm animation, all run
 * through the single WalkieTalkie registered in Awake.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using JalroRen.Player;

public class WalkieTalkie : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI dialoguesText;
    [SerializeField] private AnimationClip armsAnimation;

    private CanvasGroup dialoguesCG;
    private static WalkieTalkie Instance;

    public static WalkieTalkie GetInstance() => Instance;

    private void Awake()
    {
        Instance = this;
        // The subtitle text object must also carry a CanvasGroup, whose alpha shows and hides the
        // text.
        dialoguesCG = dialoguesText.GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Returns the event length at once while the coroutine runs. With centerCamera the audio
    /// starts one second later, so the whole sequence lasts the length plus one second.
    /// </summary>
    public float Play(FmodEvent fmodEvent, string textKey, bool centerCamera)
    {
        float time = fmodEvent.GetLength();
        
        IEnumerator Ie()
        {
            if(centerCamera)
            {
                PlayerManager.GetInstance().GetCharacter().CenterCamera(1f);
                yield return new WaitForSeconds(1f);
            }
            
            PlayerManager.GetInstance().GetCharacter().PlayPlayerAnimation(armsAnimation);

            fmodEvent.Initialize();
            fmodEvent.Play();

            dialoguesText.text = TextManager.GetStaticText(textKey);
            dialoguesCG.alpha = 1f;

            yield return new WaitForSeconds(time);

            dialoguesCG.alpha = 0f;
        }

        StartCoroutine(Ie());

        return time;
    }
}
