/*
 * Runs a tutorial's stages in order. In Awake, every active child DynamicPopup is queued in the
 * order GetComponentsInChildren returns them, and marked queued so it does not start itself.
 * Activate disables every interaction dependency, waits for PopupsManager and the configured
 * delay, then initializes the head stage with NextInQueue as its completion callback. When a stage
 * completes, it is dequeued and the next one is initialized. That stage begins at once, or after
 * the finished stage's delay, only if the finished stage had AutoActivate. An empty queue marks
 * the tutorial finished and shows the end screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Tutorials
{
    public class TutorialQueue : MonoBehaviour
    {
        Queue queue;
        DynamicPopup currentPopup;
        DynamicPopup lastPopup;
        [SerializeField] bool playOnAwake = false;
        [SerializeField] float delay = 1f;
        [SerializeField] private List<TutorialGoal> tutorialGoals = new List<TutorialGoal>();


        /// <summary>
        /// Builds a new array of goal names on each call, indexed like GoalID.
        /// </summary>
        public string[] Goals {
            get {
                string[] myGoals = new string[tutorialGoals.Count];

                for (int i = 0; i < myGoals.Length; i++)
                {
                    myGoals[i] = tutorialGoals[i].GetGoalName();
                }

                return myGoals;
            }
        }

        public string GetGoalTitleTag(int goalID)
        {
            return tutorialGoals[goalID].GetGoalTag();
        }

        HashSet<Collider> allInteractionDependencies;

        public DynamicPopup GetLastPopup() => lastPopup;
        public DynamicPopup GetCurrentPopup() => currentPopup;
        void Awake() => Initialize();

        void Initialize()
        {
            queue = new Queue();
            // False excludes inactive children from the queue.
            DynamicPopup[] popups = GetComponentsInChildren<DynamicPopup>(false);
            allInteractionDependencies = new HashSet<Collider>();

            foreach (DynamicPopup popup in popups)
            {
                queue.Enqueue(popup);
                popup.SetQueued(true);
                // The set merges colliders shared by several stages, so each is disabled once in
                // Activate.
                allInteractionDependencies.UnionWith(popup.GetInteractionDependencies());
            }

            if (playOnAwake) Activate();
        }

        internal void Activate()
        {
            foreach (Collider c in allInteractionDependencies)
            {
                c.enabled = false;
            }

            StartCoroutine(StartPopupDelayed());
        }

        IEnumerator StartPopupDelayed()
        {
            yield return new WaitUntil(() => PopupsManager.GetInstance() != null);
            yield return new WaitForSeconds(delay);
            // The first stage is told to begin at once, still subject to its open conditions.
            ActivatePopup(true, 0);
        }

        void ActivatePopup(bool begin, float delay = 0f) {
            if (queue.Count < 1)
            {
                Debug.Log("Tutorial End");
                TutorialManager.SetCurrentTutorialFinished();
                UI.UIManager.Instance.ShowEndTutorialScreen();
                return;
            }
            // Peek leaves the stage at the head while it runs, so NextInQueue can dequeue it on
            // completion.
            currentPopup = (DynamicPopup)queue.Peek();
            currentPopup.Initialize(begin, delay, NextInQueue);
        }

        void NextInQueue() {
            // These values are read from the finished stage before it is dequeued, and they decide
            // how the next stage starts.
            bool autoActivate = currentPopup.AutoActivate;
            float delay = currentPopup.delay;
            queue.Dequeue();
            lastPopup = currentPopup;
            ActivatePopup(autoActivate, delay);
        }
    }
}
