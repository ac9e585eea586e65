/*
 * Drives one tutorial stage: it decides when a popup opens, shows it through PopupsManager, and
 * decides when it closes. Opening can come from interactions on listed objects, completion of a
 * named flight task, a custom interaction set, waiting for conditions, or a PopupTrigger. Each of
 * these routes ends in Begin, which re-checks the open conditions, fires onBegin and onActivate,
 * adds the popup, and ties onClose and onComplete to that popup closing. When TutorialQueue has
 * marked the stage as queued, Start does nothing. The queue then calls Initialize with a callback
 * that advances to the next stage once this popup closes.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using JalroRen.Conditions;
using JalroRen.UI;
using JalroRen.Scenarios;
using JalroRen.Player;
using static Enums;

namespace JalroRen.Tutorials
{
    public sealed class DynamicPopup : MonoBehaviour
    {
        public PopupData Data;
        public Enums.PopupOpenType OpenType;
        public Condition[] Conditions;
        public string ConditionsNotMetInfo;
        /// <summary>
        /// TutorialQueue reads this after the stage completes: it delays the next stage's Begin,
        /// and only when AutoActivate is set here.
        /// </summary>
        [HideInInspector]
        public float delay;
        /// <summary>
        /// Target for LookAt. When null, the camera-facing step is skipped.
        /// </summary>
        [HideInInspector]
        public Transform cameraTarget;
        /// <summary>
        /// When set, Initialize raises the InteractionsInactive flag and puts the listed
        /// interactables into exclusive use. Exclusive use is lifted through onComplete or
        /// onActivate.
        /// </summary>
        [Tooltip("If this is checked no other interactions can be done when waiting for the specified for this stage.")][HideInInspector]
        public bool SoloInteractions;
        /// <summary>
        /// Affects only the opening interactions: exclusive use is lifted when the stage activates
        /// instead of when it completes.
        /// </summary>
        [Tooltip("If this is checked specified interactions can only be used once in this stage.")][HideInInspector]
        public bool OneTimeInteractions;

        /// <summary>
        /// All needs every item to be satisfied; Any is satisfied by the first one.
        /// </summary>
        public enum CompareMethod
        {
            All,
            Any
        }
        /// <summary>
        /// Decides how Conditions are combined in CheckConditions when opening.
        /// </summary>
        public CompareMethod openCompare;
        

        /// <summary>
        /// Becomes true in Initialize. PopupTrigger ignores contacts until then.
        /// </summary>
        private bool canUseTriggers;
        public bool CanUseTriggers => canUseTriggers;

        /// <summary>
        /// TutorialQueue sets this in its Awake, before Start runs. It stops Start from
        /// initializing the stage, and it makes TaskCompleted stages look up their task
        /// immediately.
        /// </summary>
        private bool isQueued;
        public bool IsQueued => isQueued;

        public void SetQueued(bool state) => isQueued = state;

        /// <summary>
        /// Passed to PopupsManager together with Data each time a popup is added, including
        /// reminders.
        /// </summary>
        public DataOverrides Overrides = new DataOverrides();
        /// <summary>
        /// Gates closing. See canUseCloseConditions for when these are watched.
        /// </summary>
        public Condition[] CloseConditions;
        public string CloseConditionsNotMetInfo;
        public CompareMethod closeCompare;

        [System.Serializable]
        public struct InteractionGroup
        {
            public GameObject[] Interactions;
            public CompareMethod Compare;
            /// <summary>
            /// Counts GameObjects, not interactable components.
            /// </summary>
            public int GetLength() => Interactions.Length;
        }

        public int GoalID;
        public string GoalDescriptionTag;

        public InteractionGroup Interactions;
        public InteractionGroup CloseInteractions;

        /// <summary>
        /// None leaves Interactions as set in the inspector. PlaneInteraction replaces them with
        /// the plane's objects for PlaneInteractionType.
        /// </summary>
        public TutorialCustomInteractions.CustomInteractionType InteractionType;
        public TutorialInteractions.PlaneInteractionType PlaneInteractionType;
        public int operationID;
        public string TaskName;

        public enum InjectionPoint
        {
            OnBegin,
            OnClose
        }
        /// <summary>
        /// Chooses whether indicators appear when the popup opens or only after it closes.
        /// </summary>
        public InjectionPoint IndicatorSpawn;
        public bool hasIndicators => IndicatorPoints.Length != 0;
        /// <summary>
        /// Filled by SetIndicators(true) and used by SetIndicators(false) to force-remove them.
        /// </summary>
        private List<IndicatorObject> indicators;
        [System.Serializable]
        public struct PopupIndicator
        {
            public Transform IndicatorPoint;
            public bool RemoveOnInteraction;
            public GameObject Interactable;
        }
        public PopupIndicator[] IndicatorPoints = new PopupIndicator[0];
        public UnityEvent onBegin;
        public UnityEvent onClose;
        /// <summary>
        /// The empty delegates mean Invoke is valid even when no handler was added.
        /// </summary>
        public System.Action onActivate = delegate { };
        public System.Action onComplete = delegate { };

        /// <summary>
        /// Read by TutorialQueue when this stage completes: it makes the next stage begin without
        /// waiting for its own listeners.
        /// </summary>
        [Tooltip("Automatically activate next popup in queue when this one is over.")]
        public bool AutoActivate;
        /// <summary>
        /// Seconds passed to PlayerLookAt when the popup faces the camera.
        /// </summary>
        [HideInInspector]
        public float cameraFaceTime = 2f;
        /// <summary>
        /// When false, SetListeners leaves opening to a PopupTrigger. An Any-type interaction also
        /// sets it false after Begin, so later interactions are ignored.
        /// </summary>
        [HideInInspector]
        public bool canUseInteractions = true;
        /// <summary>
        /// TutorialQueue disables all of these when the tutorial activates; Initialize re-enables
        /// the ones belonging to this stage.
        /// </summary>
        [Tooltip("Prevent these Interactables from being used before this stage is on.")]
        public Collider[] interactionDependencies;

        private Popup popup;

        public bool canUseCloseInteractions {
            get {
                if (Data != null) {
                    if (Data.CloseType == Enums.PopupCloseType.Interaction) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// This works out to: CloseConditions is not null and CloseType is neither Timeout nor
        /// VoiceOverFinished. For example, an Interaction close type with close conditions returns
        /// true, so the conditions still gate closing.
        /// </summary>
        public bool canUseCloseConditions {
            get {
                if (Data != null) {
                    if (CloseConditions != null) {
                        if (Data.CloseType == Enums.PopupCloseType.WaitForConditions || !(Data.CloseType == Enums.PopupCloseType.Timeout || Data.CloseType == Enums.PopupCloseType.VoiceOverFinished)) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Number of distinct interactables used toward an All-type opening.
        /// </summary>
        int interactions;
        /// <summary>
        /// Created lazily in BeginOnInteraction, and used so that repeat interactions from the same
        /// component are not counted twice.
        /// </summary>
        List<IInteractable> interactionsPerformed;

        /// <summary>
        /// Counts every close interaction event. Unlike the opening side, repeats from the same
        /// object each count.
        /// </summary>
        int closeInteractions;

        public Collider[] GetInteractionDependencies() => interactionDependencies;

        // stage popup headquarter methods

        public bool IsStagePopupActive() {
            // Before the first Begin there is no popup, so it counts as inactive.
            if (popup == null) return false;
            return popup.IsActive;
        }

        private void Start()
        {
            if (!isQueued) Initialize();
        }

        /// <summary>
        /// The steps run in this order: set the exclusivity flag, wire listeners, enable
        /// dependencies, append the callback, then start. When started is true, a queued
        /// TaskCompleted stage whose task is already done begins at once. Otherwise, autoActivate
        /// begins now or after the delay. With neither, the stage waits for its listeners.
        /// </summary>
        public void Initialize(bool autoActivate = false, float delay = 0f, System.Action callback = null)
        {
            // The flag is written from SoloInteractions every time, so a non-solo stage clears it.
            FlagsManager.SetFlag(FlagName.InteractionsInactive, SoloInteractions);
            SetListeners(out bool started);
            canUseTriggers = true;

            if (interactionDependencies.Length > 0)
            {
                foreach(Collider c in interactionDependencies) {
                    c.enabled = true;
                    if (SoloInteractions)
                    {
                        try {
                            IInteractable[] ints = c.GetComponents<IInteractable>();
                            foreach (IInteractable inter in ints) {
                                inter.SetCanUseInteractionExclusiveOn();
                                onComplete += inter.SetCanUseInteractionExclusiveOff;
                            }
                        } catch { Debug.LogWarning("Provided GameObject is not an interactable."); }
                    }
                }
            }

            // Adding a null callback leaves onComplete unchanged, so stand-alone stages can pass
            // nothing.
            onComplete += callback;

            if (started)
            {
                Begin();
                return;
            }
            else if (autoActivate)
            {
                // For example, a delay of 1.5 schedules Begin 1.5 seconds later through a
                // coroutine; 0 begins in the same call.
                if (delay > 0) StartCoroutine(DelayedBegin(delay));
                else Begin();
            }
            Debug.Log("Tutorial stage: " + gameObject.name);
        }

        private void SetListeners(out bool started)
        {
            started = false;

            // Close interactions are wired before the canUseInteractions check, so they work even
            // for trigger-opened stages.
            if (Data.CloseType == Enums.PopupCloseType.Interaction) SubscribeToCloseInteractions();

            // Opening is left to a PopupTrigger on this object, if one exists. Initialize arms it,
            // because queued triggers do not arm themselves in OnEnable.
            if (!canUseInteractions)
            {
                if (TryGetComponent(out PopupTrigger trigger)) trigger.Initialize();
                return;
            }

            switch (OpenType) {
                case Enums.PopupOpenType.Interaction: SubscribeToInteractions(); break;
                case Enums.PopupOpenType.TaskCompleted: {
                    // A stand-alone stage waits for the game to start before looking up the task.
                    // A queued stage looks it up now, and flags started if the task is already
                    // completed.
                    if (!isQueued) StartCoroutine(SetTaskCompletionDependencies());
                    else {
                        FlightTasksMultiplayerSync.Instance.TaskRegisterByName.TryGetValue(TaskName, out FlightTask task);
                        if (task.State == FlightTask.TaskState.Completed) started = true;
                        else task.ListenToCompletion(Begin);
                    }
                } break;
                case Enums.PopupOpenType.Custom: 
                    if (InteractionType != TutorialCustomInteractions.CustomInteractionType.None)
                    {
                        // PlaneInteraction goes through the plane overload, which resolves objects
                        // from operation operationID.
                        if (InteractionType != TutorialCustomInteractions.CustomInteractionType.PlaneInteraction)
                            this.Interactions.Interactions = TutorialCustomInteractions.GetInteractions(InteractionType, operationID);
                        else
                            this.Interactions.Interactions = TutorialCustomInteractions.GetInteractions(PlaneInteractionType, operationID);
                        SubscribeToInteractions();
                    }
                    break;
                // Polls the open conditions each frame, then calls Begin.
                case Enums.PopupOpenType.WaitForConditions: StartCoroutine(WaitForConditions(InjectionPoint.OnBegin, true)); break; 
                default: break;
            }
        }

        /// <summary>
        /// Every IInteractable component on each listed object reports back to BeginOnInteraction
        /// with itself. All-type progress is therefore counted per distinct component, while the
        /// target is the number of GameObjects.
        /// </summary>
        void SubscribeToInteractions()
        {
            if (Interactions.GetLength() > 0)
            {
                foreach (GameObject interactable in Interactions.Interactions)
                {
                    try
                    {
                        IInteractable[] ints = interactable.GetComponents<IInteractable>();

                        if (ints != null)
                        {
                            foreach (var inter in ints)
                            {
                                // Each loop iteration has its own inter, so every listener reports
                                // the component it was attached to.
                                inter.ListenToInteraction(() => BeginOnInteraction(inter));

                                if (SoloInteractions)
                                {
                                    inter.SetCanUseInteractionExclusiveOn();

                                    // OneTimeInteractions lifts exclusive use as soon as the stage
                                    // activates; otherwise exclusive use lasts until the stage
                                    // completes.
                                    if (OneTimeInteractions) onActivate += inter.SetCanUseInteractionExclusiveOff;
                                    else onComplete += inter.SetCanUseInteractionExclusiveOff;
                                }
                            }
                        }
                    }
                    catch
                    {
                        Debug.LogError("Provided GameObject is not an interactable.");
                    }
                }
            }
        }

        void SubscribeToCloseInteractions()
        {
            // Only runs when CloseType is Interaction and at least one close object is listed.
            if (CloseInteractions.GetLength() > 0 && canUseCloseInteractions)
            {
                foreach (GameObject interactable in CloseInteractions.Interactions)
                {
                    try
                    {
                        IInteractable[] ints = interactable.GetComponents<IInteractable>();

                        if (ints != null)
                        {
                            foreach (var inter in ints)
                            {
                                inter.ListenToInteraction(() => CloseOnInteraction());

                                if (SoloInteractions)
                                {
                                    inter.SetCanUseInteractionExclusiveOn();
                                    onComplete += inter.SetCanUseInteractionExclusiveOff;
                                }
                            }
                        }
                    }
                    catch
                    {
                        Debug.LogError("Provided GameObject is not an interactable.");
                    }
                }
            }
        }

        IEnumerator DelayedBegin(float delay)
        {
            yield return new WaitForSeconds(delay);
            Begin();
        }

        IEnumerator SetTaskCompletionDependencies() {

            yield return new WaitUntil(()=> ScenarioSystem.GetInstance().GameStarted);
            //we have to wait a little more because other objects may be instantiated one frame after this
            yield return new WaitForSeconds(.1f);

            FlightTasksMultiplayerSync.Instance.TaskRegisterByName.TryGetValue(TaskName, out FlightTask task);
            // Begin is registered to run when the named task completes.
            task.ListenToCompletion(Begin);
        }
        
        /// <summary>
        /// For OnClose, the popup cannot close until the close conditions hold; closing is then
        /// allowed again. Execute decides whether the coroutine then calls Begin or Close itself,
        /// or only releases that block.
        /// </summary>
        IEnumerator WaitForConditions(InjectionPoint injectionPoint, bool execute)
        {
            if (injectionPoint == InjectionPoint.OnClose) popup.SetCanClose(false);
            yield return new WaitUntil(() => CheckConditions(injectionPoint));
            if (injectionPoint == InjectionPoint.OnClose) popup.SetCanClose(true);
            if (execute)
            {
                switch (injectionPoint)
                {
                    case InjectionPoint.OnBegin: Begin(); break;
                    case InjectionPoint.OnClose: Close(); break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Returns whether the stage began. PopupTrigger uses this to decide whether to spend a
        /// one-time trigger.
        /// </summary>
        public bool BeginWithConditions()
        {
            if (!CheckConditions(InjectionPoint.OnBegin)) return false;

            Begin();
            return true;
        }

        public void Begin()
        {
            // Every opening route passes through here, so the open conditions are always checked
            // last.
            if (!CheckConditions(InjectionPoint.OnBegin)) return;

            onBegin.Invoke();
            onActivate.Invoke();

            // The popup is kept for Close, IsStagePopupActive and the SetCanClose calls in
            // WaitForConditions.
            PopupsManager.GetInstance().AddPopup(Data, out Popup p, Overrides);
            popup = p;

            // onComplete.Invoke is bound to the invocation list as it is now, including
            // TutorialQueue's callback. Handlers added to onComplete after this line do not run
            // when the popup closes.
            p.onClose += onClose.Invoke;
            p.onClose += onComplete.Invoke;

            LookAt();

            // With OnClose, indicators appear only after the popup closes.
            if (IndicatorSpawn == InjectionPoint.OnBegin) SetIndicators(true);
            else p.onClose += SpawnIndicators;

            // Special values: "REMOVE" clears the overview, and "NONE" shows the goal title with
            // an empty description. Any other text is used as the description.
            if (!string.IsNullOrEmpty(GoalDescriptionTag))
            {
                if(GoalDescriptionTag.Equals("REMOVE"))
                {
                    PopupsManager.GetInstance().RemoveOverview();
                }
                else
                {
                    string goalTitle = TutorialManager.GetInstance().ActiveTutorial.tutorialQueue.GetGoalTitleTag(GoalID);
                    string goalDescription = GoalDescriptionTag.Equals("NONE") ? "" : GoalDescriptionTag;
                    // When the goal has no text tag, the goal name at the same GoalID is used
                    // instead.
                    if (string.IsNullOrEmpty(goalTitle)) 
                        goalTitle = TutorialManager.GetInstance().ActiveTutorial.tutorialQueue.Goals[GoalID];
                    PopupsManager.GetInstance().AddOverview(goalTitle, goalDescription);
                }
            }

            if (canUseCloseConditions)
            {
                // Only a WaitForConditions close type makes the coroutine close the popup. Other
                // close types just keep it from closing until the conditions hold.
                bool interactableExecute = Data.CloseType == Enums.PopupCloseType.WaitForConditions ? true : false;
                StartCoroutine(WaitForConditions(InjectionPoint.OnClose, interactableExecute));
            }
        }

        /// <summary>
        /// With Any, the first interaction that passes the open conditions begins the stage and
        /// stops further interaction handling. With All, distinct interactables are counted. For
        /// example, with three objects and uses A, A, B, C, the count goes 1, 1, 2, 3 and the stage
        /// begins at C. Interactions made while the open conditions fail are not counted.
        /// </summary>
        void BeginOnInteraction(IInteractable interactable)
        {
            if (interactionsPerformed == null) interactionsPerformed = new List<IInteractable>();

            if (!canUseInteractions || !CheckConditions(InjectionPoint.OnBegin)) return;

            if (Interactions.Compare == CompareMethod.Any)
            {
                Begin();
                canUseInteractions = false;
                return;
            }

            if (!interactionsPerformed.Contains(interactable))
            {
                interactionsPerformed.Add(interactable);
                interactions++;

                if (interactions == Interactions.GetLength())
                {
                    Begin();
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// Does nothing while the stage popup is showing, and nothing for Broadcast popups.
        /// Otherwise it shows a fresh copy built from Data's tags, voice over, briefings and type,
        /// and replaces the stored popup with that copy.
        /// </summary>
        public void RemindPopup()
        {
            if (IsStagePopupActive() == true)
            {
                return;
            }

            if (Data.PopupType != PopupType.Broadcast)
            {
                PopupData d = PopupData.ConstructNew(Data.TitleTag, Data.DescriptionTag, Data.VoiceOver, Data.Briefings, Data.PopupType);
                PopupsManager.GetInstance().AddPopup(d, out popup, Overrides);
            }
        }

        /// <summary>
        /// Requires that Begin has run, because popup is only set there or by RemindPopup.
        /// </summary>
        public void Close()
        {
            popup.Close();
        }

        /// <summary>
        /// With Any, the first close interaction closes the popup. With All, events are counted
        /// until they equal the number of close objects; for example, with two objects the second
        /// event closes it.
        /// </summary>
        void CloseOnInteraction()
        {
            if (CloseInteractions.Compare == CompareMethod.Any)
            {
                Close();
                return;
            }
            else
            {
                closeInteractions++;
                if (closeInteractions == CloseInteractions.GetLength())
                {
                    Close();
                    return;
                }
            }
        }

        /// <param name="injectionPoint">OnBegin or OnClose</param>
        private bool CheckConditions(InjectionPoint injectionPoint)
        {
            // Selects the message, the list and the compare method for the chosen side. A null
            // list passes; disabled conditions are skipped.
            string conditionsNotMetMessage = injectionPoint == InjectionPoint.OnBegin ? ConditionsNotMetInfo : CloseConditionsNotMetInfo;

            bool hasPopupMessage = !string.IsNullOrEmpty(conditionsNotMetMessage);

            Condition[] conditions = injectionPoint == InjectionPoint.OnBegin ? Conditions : CloseConditions;

            CompareMethod compareMethod = injectionPoint == InjectionPoint.OnBegin ? openCompare : closeCompare; 

            if (conditions == null) return true;

            bool compareFetchedFalse = false;

            foreach (Condition c in conditions) {
                if (c.enabled)
                {
                    if (!c.Check())
                    {
                        //An All condition failed.
                        if (hasPopupMessage)
                            InteractionPopupsManager.Instance.ShowPopupWithText(conditionsNotMetMessage, 2f, this, 0, Enums.InteractionType.NotAvailable);

                        // With All, the first failing enabled condition ends the check as false,
                        // leaving any message shown.
                        if (compareMethod == CompareMethod.All) return false;

                        // With Any, a failure is only recorded, and a later passing condition
                        // still returns true. For example, [fail, pass] shows the message and then
                        // returns true without hiding it.
                        compareFetchedFalse = true;
                    }
                    //We got an ANY condition met
                    else if (compareMethod == CompareMethod.Any) return true;
                }
            }

            // This point is reached when All found no failure, or when Any found no passing
            // condition. An empty or fully disabled list passes.
            if (hasPopupMessage)
                InteractionPopupsManager.Instance.HidePopup(this);

            return !compareFetchedFalse;
        }

    #region Utils

        void LookAt()
        {
            // Runs only when the popup data asks to face the camera and a target is set. Inputs
            // are unlocked at the end unless the data locks input.
            if (!Data.FaceCamera || cameraTarget == null) return;
            bool UnlockInputsOnEnd = !Data.LockInput;
            PlayerManager.GetInstance().GetCharacter().PlayerLookAt(cameraTarget, cameraFaceTime, UnlockInputsOnEnd);
        }

        void SetIndicators(bool state)
        {
            if (IndicatorPoints.Length < 1 || IndicatorPoints == null) return;
            if (state)
            {
                // Each spawn starts a new list and adds a new IndicatorObject component on every
                // indicator point.
                indicators = new List<IndicatorObject>();
                foreach (PopupIndicator i in IndicatorPoints)
                {
                    IndicatorObject iObject = i.IndicatorPoint.gameObject.AddComponent<IndicatorObject>();
                    IInteractable interactionTarget = null;
                    // The interactable, when given, is passed so the indicator can react to that
                    // interaction.
                    if(i.Interactable != null) interactionTarget = i.Interactable?.GetComponent<IInteractable>();
                    iObject.Feed(i.IndicatorPoint, i.RemoveOnInteraction, interactionTarget != null? interactionTarget: null);
                    indicators.Add(iObject);
                }
            } else {
                // Removal goes over the list from the last spawn; an indicator already destroyed
                // is skipped.
                foreach (IndicatorObject i in indicators)
                {
                    try {
                        if(i != null) i.ForceRemoveIndicator();
                    } catch {}
                }
            }
        }

        public void SpawnIndicators() => SetIndicators(true);
        public void RemoveIndicators() => SetIndicators(false);

    #endregion
    }

    /// <summary>
    /// Extra values passed to PopupsManager with the popup data.
    /// </summary>
    [System.Serializable]
    public class DataOverrides {
        public string TitleTag;
    }
}
