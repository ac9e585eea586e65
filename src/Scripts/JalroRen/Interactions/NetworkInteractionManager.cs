/*
 * Holds a static registry of Interaction components keyed by network ID, filled by
 * Interaction.InitializeOnMulti. Start and end calls pass from each ServerRpc method straight to
 * its ClientRpc method, which invokes the registered interaction's _Multi event. An unregistered
 * key throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Interactions
{
    public class NetworkInteractionManager : MonoBehaviour
    {
        public static NetworkInteractionManager Instance;
        public static Dictionary<string, Interaction> Interactions = new Dictionary<string, Interaction>();
        
        private void Awake()
        {
            // The most recently awakened instance becomes the one that Interaction calls through
            // Instance.
            Instance = this;
        }
        public void ExecuteStart_ServerRpc(string key)
        {
            ExecuteStart_ClientRpc(key);
        }
        public void ExecuteStart_ClientRpc(string key)
        {
            Interactions[key].OnInteractionStart_Multi.Invoke();
        }

        public void ExecuteEnd_ServerRpc(string key)
        {
            ExecuteEnd_ClientRpc(key);
        }

        public void ExecuteEnd_ClientRpc(string key)
        {
            Interactions[key].OnInteractionEnd_Multi.Invoke();
        }
    }
}
