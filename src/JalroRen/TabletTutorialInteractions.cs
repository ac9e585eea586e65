using System.Collections.Generic;
using UnityEngine;

namespace JalroRen
{
    /// <summary>
    /// The tablet's tabs that tutorials point at.
    /// </summary>
    public class TabletTutorialInteractions : MonoBehaviour
    {
        public enum TabletInteractionType
        {
            TasksTab,
            OperationsTab,
            MapTab,
            WeatherTab
        }

        [System.Serializable]
        public struct Interaction
        {
            public TabletInteractionType type;
            public GameObject tab;
        }

        [SerializeField] private List<Interaction> interactions = new List<Interaction>();

        /// <summary>
        /// Returns the tab of the first entry with a matching type, or null when none is
        /// configured. Later duplicates are never reached.
        /// </summary>
        public GameObject GetInteraction(TabletInteractionType type)
        {
            foreach (Interaction interaction in interactions)
            {
                if (interaction.type == type)
                    return interaction.tab;
            }
            return null;
        }
    }
}
