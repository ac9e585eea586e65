/*
 * Singleton that maps each Tutorial value to its configured TutorialQueue, starts a tutorial by
 * activating that queue, and records progress in PlayerPrefs. Progress is a single integer: the
 * highest TutorialsOrder index finished. Tutorials therefore unlock in list order. BeginTutorial
 * sets the active entry, which DynamicPopup reads goals from and SetCurrentTutorialFinished
 * records.
 */
using UnityEngine;
using System.Collections.Generic;
using static Enums;

namespace JalroRen.Tutorials
{
    public class TutorialManager : MonoBehaviour
    {

        [System.Serializable]
        public struct TutorialEntry
        {
            public Tutorial tutorialType;
            public TutorialQueue tutorialQueue;
        }
        [SerializeField] private TutorialEntry[] tutorialEntries;
        private static TutorialManager instance;
        private TutorialEntry activeTutorial;
        private Dictionary<Tutorial, TutorialEntry> allTutorials = new Dictionary<Tutorial, TutorialEntry>();

        /// <summary>
        /// A tutorial's index in this list is its progress value, with None at 0.
        /// </summary>
        public static readonly List<Tutorial> TutorialsOrder = new List<Tutorial>(15){
            Tutorial.None,
            Tutorial.Tablet,
            Tutorial.FollowMe,
            Tutorial.Marshall,
            Tutorial.ChocksAndCones,
            Tutorial.GPU,
            Tutorial.Stairs,
            Tutorial.Catering,
            Tutorial.ShuttleBus,
            Tutorial.Jetway,
            Tutorial.Luggage,
            Tutorial.LuggageA320,
            Tutorial.Fueling,
            Tutorial.FuelingA320,
            Tutorial.PushbackAndWalkaround
        };

        public static TutorialManager GetInstance() => instance;

        public TutorialEntry ActiveTutorial => activeTutorial;

        // ######### Player Prefs Methods

        public static int GetTutorialIndex(Tutorial type) => TutorialsOrder.IndexOf(type);

        public static string FinishedTutorialsPlayerPrefsEntry { get; } = "TUTORIALS_FINISHED";
        
        // ######### Mono Behaviour Methods

        private void Awake()
        {
            if (instance == null) instance = this;
            else Destroy(gameObject);

            allTutorials.Clear();

            foreach (var tutorialEntry in tutorialEntries)
            {
                // Each tutorialType may appear only once, because Dictionary.Add throws on a
                // repeated key.
                allTutorials.Add(tutorialEntry.tutorialType, tutorialEntry);
            }
        }

        // ######### Tutorial Methods

        public bool BeginTutorial(Tutorial type)
        {
            // For an unknown type, this logs a warning and returns false, leaving the active
            // tutorial unchanged.
            if (allTutorials.TryGetValue(type, out TutorialEntry entry))
            {
                entry.tutorialQueue.Activate();
                activeTutorial = entry;
                return true;
            }
            Debug.LogWarning("Couldn't find tutorial of type: " + type);
            return false;
        }

        public static void SetTutorialFinished(Tutorial type)
        {
            int type2Int = GetTutorialIndex(type);

            // GetInt gives 0 when nothing is stored yet. Progress only rises: with 4 stored,
            // finishing Tablet (index 1) keeps 4.
            if (PlayerPrefs.GetInt(FinishedTutorialsPlayerPrefsEntry) < type2Int)
            {
                PlayerPrefs.SetInt(FinishedTutorialsPlayerPrefsEntry, type2Int);
            }
        }

        /// <summary>
        /// Records the tutorial last started through BeginTutorial.
        /// </summary>
        public static void SetCurrentTutorialFinished() => SetTutorialFinished(instance.activeTutorial.tutorialType);

        public static bool CheckAvailableTutorial(Tutorial tutorialEntry)
        {
            int playerProgress = PlayerPrefs.GetInt(FinishedTutorialsPlayerPrefsEntry);

            int tutorialProgress = GetTutorialIndex(tutorialEntry);

            // Indexes 0 and 1 are always open, and a type missing from the list gives -1, which is
            // also open. Every other tutorial needs the one before it finished; for example,
            // Marshall (index 3) needs progress of at least 2.
            if (tutorialProgress > 1 && playerProgress < tutorialProgress - 1)
                return false;
            return true;
        }
    }
}
