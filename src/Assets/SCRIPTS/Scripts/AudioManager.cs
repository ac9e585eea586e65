/*
 * Maps each Enums.Audio value to an FMOD event set in the inspector and plays that event at a
 * world position on request. Awake sets up the static instance and fills the lookup table.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    [System.Serializable]
    private struct AudioObject
    {
        [SerializeField] private Enums.Audio audio;
        [SerializeField] private FmodEvent fmodEvent;

        public Enums.Audio GetAudio()
        {
            return audio;
        }

        public FmodEvent GetFmodEvent()
        {
            return fmodEvent;
        }
    }
    
    [SerializeField] private List<AudioObject> audioObjects;
	private static AudioManager instance;
    private Dictionary<Enums.Audio, FmodEvent> audioDictionary;

    public static AudioManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // Dictionary.Add throws on a repeated key, so each Enums.Audio value may appear only once
        // in audioObjects. Each event is initialized as it is registered.
        audioDictionary = new Dictionary<Enums.Audio, FmodEvent>();
        foreach (var audioObject in audioObjects)
        {
            audioDictionary.Add(audioObject.GetAudio(), audioObject.GetFmodEvent());
            audioObject.GetFmodEvent().Initialize();
        }
    }
    
    public void PlayOneShoot(Enums.Audio audio, Vector3 pos)
    {
        // An audio value not registered in Awake makes the indexer throw KeyNotFoundException.
        audioDictionary[audio].PlayOneShoot(pos);
    }
}
