/*
 * Maps each plane interaction kind to the objects set for it in the inspector, so tutorials can
 * look them up by kind.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen
{
    /// <summary>
    /// The plane's interaction objects that tutorials point at, by kind.
    /// </summary>
    public class TutorialInteractions : MonoBehaviour
    {
        public enum PlaneInteractionType
        {
            CargoFlapFront,
            CargoFlapRear,
            CargoDoorsFront,
            CargoDoorsBack,
            GPUFlap,
            GPUConnection
        }

        [System.Serializable]
        public struct Interaction
        {
            public PlaneInteractionType type;
            public GameObject[] objects;
        }

        [SerializeField] private List<Interaction> interactions = new List<Interaction>();

        public GameObject[] GetInteraction(PlaneInteractionType type)
        {
            foreach (Interaction interaction in interactions)
            {
                // If a type is listed twice, the first entry wins.
                if (interaction.type == type)
                    return interaction.objects;
            }
            // A type that is not listed gives an empty array, not null.
            return new GameObject[0];
        }
    }
}
