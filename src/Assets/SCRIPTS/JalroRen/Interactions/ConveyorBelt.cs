/*
 * Moves objects along a conveyor belt and spawns luggage onto it. While the belt is active,
 * FixedUpdate pushes each registered PickupObject's rigidbody along the belt's negative forward
 * axis. A toggle button runs ButtonOpen and ButtonClose, which switch the belt on and off along
 * with its visual and sounds. SpawnLuggage is a coroutine that drops bags at the spawn point only
 * while the belt runs. Between StartLuggageCheck and StopLuggageCheck, a CheckArea reports bags of
 * the current plane code entering or leaving the start area to the scenario system.
 */
using JalroRen.Scenarios;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Interactions
{
    public class ConveyorBelt : MonoBehaviour
    {
        [SerializeField]
        private float speed;

        [SerializeField]
        private FloatValue direction;

        [SerializeField]
        private ToggleInteraction buttonInteraction;

        [SerializeField]
        private GameObject visualisation;

        [SerializeField]
        private ButtonVisualization buttonVisualization;

        [SerializeField]
        private AudioInstance onEvent;

        [SerializeField]
        private AudioInstance offEvent;

        [SerializeField]
        private AudioInstance loop;

        [SerializeField]
        private Transform spawnPoint;
        /// <summary>
        /// Seconds waited after each spawned bag, so a larger value means slower spawning.
        /// </summary>
        [SerializeField]
        private float luggageSpawnRate = 4;

        [SerializeField]
        private bool active;

        [SerializeField]
        private CheckArea luggageCheck;

        /// <summary>
        /// True only while a SpawnLuggage coroutine is running, and read through GetUsed.
        /// </summary>
        private bool used;
        /// <summary>
        /// One-shot callback that SpawnLuggage invokes just before its first bag while the belt is
        /// active, then clears, so SetAction is needed again for every run.
        /// </summary>
        private System.Action<ConveyorBelt> action;
        /// <summary>
        /// Bodies currently carried by the belt. List.Add allows duplicates, and Remove drops only
        /// one entry.
        /// </summary>
        private List<PickupObject> toMove = new List<PickupObject>();

        /// <summary>
        /// Filter used by LuggageCondition and the code attached to scenario events.
        /// StopLuggageCheck empties it.
        /// </summary>
        private string currentPlaneCode;

        public void RegisterRigidbody(PickupObject po)
        {
            toMove.Add(po);
        }
        public void UnregisterRigidbody(PickupObject po)
        {
            toMove.Remove(po);
        }

        public void SetActive(bool active)
        {
            this.active = active;
        }

        public void SetAction(System.Action<ConveyorBelt> action)
        {
            this.action = action;
        }

        public bool GetUsed()
        {
            return used;
        }

        private void Awake()
        {
            // Hooks are wired only for assigned references, so a missing button or check area just
            // leaves that feature off.
            if (buttonInteraction != null)
            {
                buttonInteraction.SetOpenAction(ButtonOpen);
                buttonInteraction.SetCloseAction(ButtonClose);
                buttonInteraction.SetCondition(ButtonCondition);
            }

            if (luggageCheck != null)
            {
                luggageCheck.SetAddedAction(LuggageAdded);
                luggageCheck.SetRemovedAction(LuggageRemoved);
                luggageCheck.SetAddedCondition(LuggageCondition);
            }
        }

        private void FixedUpdate()
        {
            if (active)
            {
                for (int i = 0; i < toMove.Count; i++)
                {
                    // Entries whose Rb is null are unregistered during the loop. The step is
                    // -forward * direction * speed / MovedByConveyors per physics tick, not per
                    // second. For example, with speed 0.05, direction 1 and MovedByConveyors 2,
                    // this belt moves the body 0.025 units each tick.
                    if (toMove[i].Rb == null)
                        UnregisterRigidbody(toMove[i]);
                    else if (!toMove[i].GetIsStacked())
                        toMove[i].Rb.MovePosition(toMove[i].Rb.position + -transform.forward * direction.Value * speed / toMove[i].MovedByConveyors);
                }
            }
        }

        /// <summary>
        /// The plane code is set before checking starts so that LuggageCondition already filters by
        /// it. luggageCheck must be assigned.
        /// </summary>
        public void StartLuggageCheck(string planeCode)
        {
            this.currentPlaneCode = planeCode;
            luggageCheck.StartChecking();
        }

        public void StopLuggageCheck()
        {
            luggageCheck.StopChecking();
            this.currentPlaneCode = "";
        }

        /// <summary>
        /// With count 3, it spawns a bag, waits luggageSpawnRate, and repeats until count reaches
        /// 0. While the belt is inactive, the inner loop is skipped and the outer loop polls every
        /// second. used goes back to false after the last bag's wait and one more 1-second wait.
        /// </summary>
        public IEnumerator SpawnLuggage(int count, string planeCode, string departureTime)
        {
            used = true;
            while (count > 0)
            {
                while (active && count > 0)
                {
                    if (action != null)
                    {
                        action.Invoke(this);
                        action = null;
                    }

                    // The name suffix counts down. For example, plane code "AB12" with count 3
                    // gives "AB123", then "AB122", then "AB121".
                    LuggageBag bag = LuggageSpawner.Instance.SpawnLuggage(spawnPoint.position, planeCode + count, Enums.LuggageType.None);
                    if (bag != null)
                    {
                        bag.Initialize(planeCode, departureTime, false);
                        // Turning off kinematic mode lets physics, including this belt's
                        // MovePosition, act on the new bag.
                        bag.GetComponent<Rigidbody>().isKinematic = false;
                    }
                    count--;
                    yield return new WaitForSeconds(luggageSpawnRate);
                }
                yield return new WaitForSeconds(1);
            }
            used = false;
        }

        /// <summary>
        /// Registered as the button's open action in Awake. Both open and close call Push on the
        /// button visual.
        /// </summary>
        public void ButtonOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            visualisation.SetActive(true);
            buttonVisualization.Push();
            active = true;
            onEvent?.Play();
            loop?.Play();
        }
        public void ButtonClose(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            visualisation.SetActive(false);
            buttonVisualization.Push();
            active = false;
            loop?.Stop();
            offEvent?.Play();
        }
        /// <summary>
        /// Blocks the button while the character holds a pickup object or a rope.
        /// </summary>
        private bool ButtonCondition(Character character)
        {
            if (character.HasPickupObject() || character.IsHasRope())
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Both luggage events carry currentPlaneCode, which is empty if checking was stopped.
        /// </summary>
        private void LuggageAdded(CheckObject checkObject)
        {
            ScenarioSystem.GetInstance().SendEvent(currentPlaneCode, Enums.OperationStage.Luggage_BagAddedToStartingPlace);
        }
        private void LuggageRemoved(CheckObject checkObject)
        {
            ScenarioSystem.GetInstance().SendEvent(currentPlaneCode, Enums.OperationStage.Luggage_BagRemovedFromStartingPlace);
        }
        /// <summary>
        /// Admits only objects owned by a LuggageBag whose plane code equals currentPlaneCode.
        /// After StopLuggageCheck, only bags with an empty code would pass.
        /// </summary>
        private bool LuggageCondition(CheckObject checkObject)
        {
            LuggageBag bag = checkObject.GetOwner() as LuggageBag;
            if (bag == null)
                return false;
            if (bag.GetPlaneCode() != currentPlaneCode)
                return false;
            return true;
        }
    }
}
