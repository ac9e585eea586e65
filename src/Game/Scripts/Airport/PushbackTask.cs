/*
 * Drives a pushback supervisor NPC through a chain of pushback steps on a plane, with the
 * wingwalkers held alongside. ChangeState starts each step: it sends the supervisor to a place, or
 * snaps it there and plays an animation with IK targets. Arrival callbacks and TaskStateHandler,
 * which the constructor registers with the supervisor, then pick the next step. The ending flag,
 * set on entering PumpPlace, switches the path from flap opening, pin insert and walking to
 * pumping, towbar disconnect, flap close, bypass pin handling and despawn. UpdateSpeed is a
 * separate endless coroutine that scales walking speed by the distance to each destination.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalroRen.Player;
using JalroRen.Scenarios;
using static Enums;
using OperationStage = Enums.OperationStage;

namespace JalroRen.Airport
{
    public class PushbackTask
    {

        private Plane plane;
        private ParkingSpot parkingSpot;
        private List<NPCCharacter> wingwalkers;
        private NPCCharacter supervisor;
        private Supervisor supervisorController;
        /// <summary>
        /// Last state passed to ChangeState, written after its switch and used only in its log
        /// line.
        /// </summary>
        private PushbackState state;
        /// <summary>
        /// Holds a coroutine handed in through SetCoroutine so it can be fetched back later; this
        /// class never starts one itself.
        /// </summary>
        private Coroutine coroutine;
        
        /// <summary>
        /// Set when PumpPlace is entered and never cleared here; it turns PinInsert into the
        /// plug-out path that leads to FlapClose, and it gates DespawnSupervisor.
        /// </summary>
        private bool ending;

        /// <summary>
        /// True once the first Pump step has snapped the supervisor and started the lever
        /// animation, so later Pump steps only pump; leaving the pump loop for PlaneWheelTowbar
        /// clears it.
        /// </summary>
        private bool pumpLoopInited = false;
        public void SetCoroutine(Coroutine coroutine) { this.coroutine = coroutine; }
        public Coroutine GetCoroutine() { return coroutine; }

        public NPCCharacter GetSupervisor() { return supervisor; }

        public List<NPCCharacter> GetWingwalkers() { return wingwalkers; }

        /// <summary>
        /// Needs a non-null supervisor that carries a Supervisor component; it registers
        /// TaskStateHandler as the supervisor's task action and passes on the plane type. No step
        /// is started here, so the first ChangeState call comes from outside.
        /// </summary>
        public PushbackTask(Plane plane, ParkingSpot parkingSpot, List<NPCCharacter> wingwalkers, NPCCharacter supervisor, PushbackState state)
        {
            this.plane = plane;
            this.parkingSpot = parkingSpot;
            this.wingwalkers = wingwalkers;
            this.supervisor = supervisor;
            supervisorController = supervisor.GetComponent<Supervisor>();
            this.state = state;

            supervisor.SetTaskAction(TaskStateHandler);
            supervisor.SetPlaneType(plane.GetPlaneType());
        }

        public bool ContainsWalker(NPCCharacter npc)
        {
            if (wingwalkers.Contains(npc))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the walker from the list before despawning it, so later UpdateSpeed passes skip
        /// it; returns false without despawning when the walker is not part of this task.
        /// </summary>
        public bool DespawnWalker(NPCCharacter npc)
        {
            if (wingwalkers.Contains(npc))
            {
                wingwalkers.Remove(npc);
                npc.Despawn();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Does nothing unless npc is this task's supervisor and the ending phase has begun; the
        /// field is cleared, which is why UpdateSpeed tests supervisor for null.
        /// </summary>
        public void DespawnSupervisor(NPCCharacter npc)
        {
            if (supervisor.Equals(npc) && ending)
            {
                supervisor = null;
                npc.Despawn();
            }
        }

        public int GetWingwalkerCount()
        {
            return wingwalkers.Count;
        }

        /// <summary>
        /// Never finishes on its own; every frame it sets each NPC's speed multiplier to the
        /// squared distance to its destination divided by 100, plus 1, clamped to 1..2. For
        /// example, 5 units away gives 25/100+1 = 1.25, while 10 units or more gives 2.
        /// </summary>
        public IEnumerator UpdateSpeed()
        {
            while (true)
            {
                foreach (NPCCharacter walker in wingwalkers)
                {
                    if (walker.GetDestinationTransform() != null)
                    {
                        walker.SetSpeedMulti(Mathf.Clamp((walker.transform.position - walker.GetDestinationTransform().position).sqrMagnitude / 100 + 1, 1, 2));
                    }
                }

                if (supervisor != null && supervisor.GetDestinationTransform() != null)
                {
                    supervisor.SetSpeedMulti(Mathf.Clamp((supervisor.transform.position - supervisor.GetDestinationTransform().position).sqrMagnitude / 100 + 1, 1, 2));
                }
                yield return null;
            }
        }

        /// <summary>
        /// Flattens the target point to the NPC's own height so the NPC turns only around its
        /// vertical axis instead of tilting.
        /// </summary>
        private void LookAt(Transform target, Transform npc)
        {
            var position = target.position;
            position.y = npc.position.y;
            npc.LookAt(position);
        }

        /// <summary>
        /// Arrival callbacks passed to SetDestinationReached; each one moves from a walking step to
        /// the action done at that place.
        /// </summary>
        private void FlapReached()
        {
            ChangeState(PushbackState.FlapOpen);
        }

        private void TowbarReached()
        {
            ChangeState(PushbackState.TowbarDisconnect);
        }

        private void BypassPinReached()
        {
            ChangeState(PushbackState.BypassPinTake);
        }
        private void PumpReached()
        {
            ChangeState(PushbackState.Pump);
        }

        private void BypassPinShowPlaceReached()
        {
            ChangeState(PushbackState.BypassPinShow);
        }

        /// <summary>
        /// Picks the step that follows the given one; states without a case are ignored. Traced
        /// from FlapOpen before ending: PinInsert, then Walk. In the ending phase, Pump repeats
        /// until the towbar is gone or the pump is at max level. It then goes to PlaneWheelTowbar,
        /// then TowbarDisconnect, which disconnects and goes to Flap, then FlapOpen, PinInsert,
        /// FlapClose and BypassPinPlace. Through arrival callbacks it continues to BypassPinTake,
        /// BypassPinShowPlace, BypassPinShow and Despawn.
        /// </summary>
        public void TaskStateHandler(PushbackState state)
        {
            switch (state)
            {
                case PushbackState.FlapOpen:
                    ChangeState(PushbackState.PinInsert);
                    break;
                case PushbackState.PinInsert:
                    if (!ending)
                    {
                        ChangeState(PushbackState.Walk);
                    }
                    else
                    {
                        ChangeState(PushbackState.FlapClose);
                    }
                    break;
                case PushbackState.FlapClose:
                    ChangeState(PushbackState.BypassPinPlace);
                    break;
                case PushbackState.TowbarDisconnect:
                    plane.DisconnectTowbar();
                    ChangeState(PushbackState.Flap);
                    break;
                case PushbackState.Pump:
                    // Keeps pumping while a towbar is attached and the pump is below max; the
                    // break skips the release code below.
                    if (plane.GetConnectedTowbar() != null && !plane.IsPushbackPumpMaxLevel)
                    {
                        ChangeState(PushbackState.Pump);
                        break;
                    }
                    // Leaving the pump loop re-enables navigation and releases the IK and the
                    // lever so the supervisor can walk to the towbar; resetting pumpLoopInited
                    // makes a later Pump snap and grab again.
                    supervisor.GetAgent().isStopped = false;
                    supervisor.GetAgent().enabled = true;
                    supervisor.SetIKTarget(Enums.PushbackTargetTransform.None, Enums.PushbackTargetTransform.None, 0.5f);
                    supervisor.SetAnimationBool("PullLever", false);
                    ChangeState(PushbackState.PlaneWheelTowbar);
                    pumpLoopInited = false;
                    break;
                case PushbackState.BypassPinTake:
                    ChangeState(PushbackState.BypassPinShowPlace);
                    break;
                case PushbackState.BypassPinShow:
                    ChangeState(PushbackState.Despawn);
                    break;
            }
        }

        /// <summary>
        /// Most walking steps set a destination plus an arrival callback, while in-place steps snap
        /// the supervisor and run IK and animation in the snap callback. Without a towbar,
        /// PumpPlace and Pump fall back to PlaneWheelTowbar, which in turn falls back to Flap.
        /// </summary>
        public void ChangeState(PushbackState state)
        {
            switch (state)
            {
                case PushbackState.Flap:
                    supervisor.SetDestinationTransform(plane.GetPushbackPlace(PushbackState.Flap));
                    supervisor.SetDestinationReached(FlapReached);
                    break;
                case PushbackState.FlapOpen:
                    // If the GPU panel interaction is not active, the flap is opened by animation
                    // and the interaction is forced on; otherwise the supervisor only snaps to the
                    // flap place and goes straight to PinInsert.
                    if (!plane.GetGpuPanelInteraction().IsActive())
                    {
                        supervisor.SnapTo(plane.GetPushbackPlace(PushbackState.Flap), ()=> { 
                            supervisor.SetIKTarget(Enums.PushbackTargetTransform.None, Enums.PushbackTargetTransform.Plane_GpuFlapHandle, true); 
                            supervisor.PlayAnimation("OpenFlap");
                            plane.ForceInteractionGpu(true);
                        });
                        
                    }
                    else 
                    {
                        supervisor.SnapTo(plane.GetPushbackPlace(PushbackState.Flap), ()=> { ChangeState(PushbackState.PinInsert); });
                        
                    }
                    break;
                case PushbackState.PinInsert:
                    supervisor.SetIKTarget(Enums.PushbackTargetTransform.None, Enums.PushbackTargetTransform.Plane_GpuFlapHandle, true);
                    supervisorController.SetRopePin(plane, Enums.PushbackTargetTransform.Plane_GpuPanelInteraction);
                    // The same rope-pin setup serves both phases; only the animation differs
                    // between plugging in at the start and plugging out at the end.
                    if (ending)
                    {
                        supervisor.PlayAnimation("PlugOutCoord");
                    }
                    else
                    {
                        supervisor.PlayAnimation("PluginCoord");
                    }
                    break;
                case PushbackState.Walk:
                    supervisor.SetDestinationTransform(plane.GetPushbackPlace(PushbackState.Supervisor));
                    parkingSpot.StartLitterArea();
                    foreach (NPCCharacter c in wingwalkers)
                    {
                        c.PlayAnimation("Ready");
                        plane.LightingController?.ExecuteLightAction(PlaneLightingController.LightAction.Pushback);
                    }
                    break;
                case PushbackState.FlapClose:
                    supervisor.SetIKTarget(Enums.PushbackTargetTransform.Plane_GpuLeftHandFlapHandle, Enums.PushbackTargetTransform.None, true);
                    supervisor.PlayAnimation("CloseFlap");
                    // A one-second tween acts as a delay, so the forced GPU interaction ends one
                    // second after the close animation starts.
                    LeanTween.value(0f, 1f, 1f).setOnComplete(() =>
                    {
                        plane.ForceInteractionGpu(false);
                    });
                    break;
                case PushbackState.PlaneWheelTowbar:
                    if (plane.GetConnectedTowbar() != null)
                    {
                        supervisor.SetDestinationTransform(plane.GetConnectedTowbar().GetPushbackPlace(PushbackState.PlaneWheelTowbar));
                        supervisor.SetDestinationReached(TowbarReached);
                    }
                    else
                    {
                        ChangeState(PushbackState.Flap);
                    }
                    break;
                case PushbackState.BypassPinPlace:
                    supervisor.SetDestinationTransform(plane.GetPushbackPlace(PushbackState.BypassPinPlace));
                    supervisor.SetDestinationReached(BypassPinReached);
                    break;
                case PushbackState.TowbarDisconnect:
                    if (plane.GetConnectedTowbar() != null)
                    {
                        Transform target = plane.GetConnectedTowbar().GetPushbackPlace(PushbackState.PlaneWheelTowbar);
                        supervisor.SnapTo(target, true, () => { 
                            supervisor.SetIKTarget(Enums.PushbackTargetTransform.Towbar_PlaneSideHandleLeft, Enums.PushbackTargetTransform.Towbar_PlaneSideHandleRight, true); 
                            supervisor.PlayAnimation("DetachTowbar"); 
                        });
                    }
                    else
                    {
                        ChangeState(PushbackState.Flap);
                    }
                    break;
                case PushbackState.PumpPlace:
                    // Entering PumpPlace switches the task into its ending phase even when no
                    // towbar is attached and the code falls through to PlaneWheelTowbar.
                    ending = true;
                    if (plane.GetConnectedTowbar() != null)
                    {
                        supervisor.SetDestinationTransform(plane.GetConnectedTowbar().GetPushbackPlace(PushbackState.PumpPlace));
                        supervisor.SetDestinationReached(PumpReached);
                    }
                    else
                    {
                        ChangeState(PushbackState.PlaneWheelTowbar);
                    }
                    break;
                case PushbackState.Pump:
                    if (plane.GetConnectedTowbar() != null)
                    {
                        // Only the first Pump step snaps to the pump place and grabs the handle;
                        // repeated Pump steps from TaskStateHandler go straight to another
                        // PushbackPomp(1.75f) call.
                        if (!pumpLoopInited)
                        {
                            Transform target = plane.GetConnectedTowbar().GetPushbackPlace(PushbackState.PumpPlace);
                            supervisor.SnapTo(target, true, () => {
                                // The towbar is checked again inside the snap callback; if it is
                                // gone by then, ChangeState(Pump) finds no towbar and moves on to
                                // PlaneWheelTowbar.
                                if (plane.GetConnectedTowbar() != null)
                                {
                                    supervisor.SetIKTarget(Enums.PushbackTargetTransform.None, Enums.PushbackTargetTransform.Towbar_HandleGrip, true, 0.5f, false);
                                    supervisor.SetAnimationBool("PullLever", true);
                                    // A 0.15 second tween delays the first pump after the lever
                                    // grab starts.
                                    LeanTween.value(0f, 1f, 0.15f).setOnComplete(() =>
                                    {
                                        plane.PushbackPomp(1.75f);
                                    });
                                }
                                else
                                {
                                    ChangeState(PushbackState.Pump);
                                }
                            });
                            pumpLoopInited = true;
                        }
                        else
                        {
                            plane.PushbackPomp(1.75f);
                        }
                    }
                    else
                    {
                        ChangeState(PushbackState.PlaneWheelTowbar);
                    }
                    break;
                case PushbackState.BypassPinShowPlace:
                    supervisor.SetDestinationTransform(plane.GetPushbackPlace(PushbackState.BypassPinShowPlace));
                    supervisor.SetDestinationReached(BypassPinShowPlaceReached);
                    break;
                case PushbackState.BypassPinTake:
                    supervisor.SnapTo(plane.GetPushbackPlace(PushbackState.BypassPinPlace), ()=> { 
                        supervisor.SetIKTarget(Enums.PushbackTargetTransform.None, Enums.PushbackTargetTransform.Plane_BypassPinPoint, true);
                        supervisor.PlayAnimation("DetachPin");
                        plane.ForceInteractionBypass(Interaction.First);
                    });
                    break;
                case PushbackState.BypassPinShow:
                    supervisor.SnapTo(plane.GetPushbackPlace(PushbackState.BypassPinShowPlace), ()=> { 
                        supervisor.PlayAnimation("ShowPin");
                    });
                    break;
                case PushbackState.Despawn:
                    // Walks the supervisor to the parking spot's despawn point and reports
                    // PushbackSupervisorFinish to the scenario system; no arrival callback is set
                    // here.
                    supervisor.SetDestinationTransform(parkingSpot.GetSupervisroDespawn());
                    ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.PushbackSupervisorFinish);
                    break;
                case PushbackState.PinTakingOut:
                    // Turns the supervisor toward the GPU panel on the horizontal plane before the
                    // plug-out animation and IK start.
                    LookAt(plane.GetGpuPanelInteraction().transform, supervisor.transform);
                    supervisor.PlayAnimation("PlugOutCoord");
                    supervisor.SetIKTarget(Enums.PushbackTargetTransform.None, Enums.PushbackTargetTransform.Plane_GpuPanelInteraction, true, 3);
                    break;
            }
            Debug.Log("previous pushback state" + this.state.ToString() + " next state " + state.ToString());
            this.state = state;
        }

    }
}
