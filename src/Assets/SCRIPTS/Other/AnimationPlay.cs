/*
 * Thin wrapper around a serialized legacy Animation component that reports whether it is playing
 * and can swap its default clip before playing.
 */
using UnityEngine;

public class AnimationPlay : MonoBehaviour
{
    [SerializeField] private Animation animationComponent;

    public bool IsPlaying => animationComponent.isPlaying;
    public void Play()
    {
        animationComponent.Play();
    }
    public void SetClipAndPlay(AnimationClip clip)
    {
        animationComponent.clip = clip;
        animationComponent.Play();
    }
}
