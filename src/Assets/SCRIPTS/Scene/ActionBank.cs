/*
 * Gathers public entry points, each taking at most one argument, that forward to the scenario,
 * player, tablet, input, indicator and flag systems. The class keeps no fields and reads
 * singletons and static registries at call time. Many methods look up ScenarioSystem.operations by
 * operationID and act on that operation's Plane. A recurring sequence spawns an indicator at a
 * plane point, puts the matching IInteractable into exclusive use, and registers listeners so the
 * first interaction removes the indicator and ends exclusivity. The tablet methods check player
 * state before opening, tween the tablet into view and switch input maps.
 */
using System;
using System.Collections.Generic;
using JalroRen.ComponentTags;
using JalroRen.Player;
using JalroRen.Scenarios;
using JalroRen.UI;
using JalroRen.Vehicles;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace JalroRen.Universal
{
    [AddComponentMenu("Action Bank")]
    public class ActionBank : MonoBehaviour
    {
        public static void SetInteractiveRecursive(Transform parent) => ToggleInteractiveRecursive(parent, true);
        public static void SetNonInteractiveRecursive(Transform parent) => ToggleInteractiveRecursive(parent, false);

        /// <summary>
        /// Walks the subtree depth first and sets the parent before its children. Because each
        /// child recurses the same way, every descendant ends on the chosen layer, whatever layer
        /// it had before.
        /// </summary>
        private static void ToggleInteractiveRecursive(Transform parent, bool state)
        {
            // The layer index is looked up by name at every level of the recursion, so both
            // "Interactive" and "Default" must be named layers in the project.
            int newLayer = LayerMask.NameToLayer(state ? "Interactive" : "Default");
            parent.gameObject.layer = newLayer;

            foreach (Transform child in parent)
            {
                ToggleInteractiveRecursive(child, state);
            }
        }


        /// <summary>
        /// The ?. only covers a null entry in operations. A bad operationID, or a null Plane or
        /// CisternParkArea, throws, and the catch logs only the exception message.
        /// SetCisternParkAreaInactive below behaves the same way with false.
        /// </summary>
        public void SetCisternParkAreaActive(int operationID)
        {
            try
            {
                ScenarioSystem.operations[operationID]?.Plane.CisternParkArea.ToggleAreaEffect(true);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
        public void SetCisternParkAreaInactive(int operationID)
        {
            try
            {
                ScenarioSystem.operations[operationID]?.Plane.CisternParkArea.ToggleAreaEffect(false);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        public void SetGPSPoint(Transform target) => MapViewController.SetOverridePathTarget(target);
        public void ResetGPSPoint() => MapViewController.ResetOverridePathTarget();

        /// <summary>
        /// Any exception from the lookup chain from PlayerManager to the tablet is caught and
        /// logged as a fixed message.
        /// </summary>
        public void RemoveTabletPausingTag()
        {
            try
            {
                Destroy(PlayerManager.GetInstance().GetTablet().GetComponent<PausingPanelTag>());
            }
            catch
            {
                Debug.Log("Couldn't destroy Tablet Pausing Tag");
            }
        }
        /// <summary>
        /// Each call adds another PausingPanelTag. SendMessage then invokes a method named Awake on
        /// every script of the tablet object. Pair each call with one RemoveTabletPausingTag call.
        /// </summary>
        public void AddTabletPausingTag()
        {
            PlayerManager.GetInstance().GetTablet().gameObject.AddComponent<PausingPanelTag>();
            PlayerManager.GetInstance().GetTablet().SendMessage("Awake");
        }
        /// <summary>
        /// The raycaster and the CanvasGroup are flipped together, so pointer hits and UI
        /// interaction stop or resume at once. Enabling switches to the "Tablet" map and records
        /// "Player" as the map to go back to before AddInput runs. Disabling only calls RemoveInput
        /// and leaves the current map in place.
        /// </summary>
        public void ToggleTabletInput(bool state)
        {
            var instance = PlayerManager.GetInstance().GetTablet();
            instance.GetComponent<GraphicRaycaster>().enabled = state;
            instance.GetComponent<CanvasGroup>().interactable = state;

            if (state)
            {
                InputManager.GetInstance().SwitchControlsMap("Tablet");
                PlayerManager.GetInstance().GetTablet().SetPreviousMap("Player");
                PlayerManager.GetInstance().GetTablet().AddInput();
            }
            else
            {
                PlayerManager.GetInstance().GetTablet().RemoveInput();
            }
        }
        public void ToggleMapTeleportInput(bool value)
        {
            Tablet.ToggleMapTeleportInput(value);
        }
        /// <summary>
        /// Returns silently in any of these cases: the tablet is moving, the player is in an
        /// animation, a ring exists, player input is inactive, or the character is not grounded.
        /// Otherwise it hides the indicators, disables the Global map, shows the tablet and tweens
        /// it into place.
        /// </summary>
        public void OpenTablet()
        {
            if (Tablet.IsMoving || PlayerManager.GetInstance().IsDuringAnim())
                return;

            if (UIManager.Instance.GetRing() != null)
                return;

            if (!PlayerManager.GetInstance().GetPlayerInput().inputIsActive)
                return;

            if (!PlayerManager.GetInstance().GetCharacter().IsGrounded())
                return;

            IndicatorSpawner.Instance.gameObject.SetActive(false);
            UIManager.Instance.DestroyRing();

            InputManager.GetInstance().EnableInput(Enums.Map.Global, false);
            UIAudio.Instance.TabletOpen();
            // IsMoving is raised before the tween starts. A repeated call during the 0.5 second
            // move therefore stops at the first guard until the completion callback clears the
            // flag.
            Tablet.IsMoving = true;
            PlayerManager.GetInstance().GetCharacter().GetPlayerTabletCamera().enabled = true;
            PlayerManager.GetInstance().GetTabletTransform().gameObject.SetActive(true);
            Tablet.OpenTablet("Player");

            // Moves the tablet's local Y to 0 over 0.5 seconds. The steps in the callback run only
            // when the tween finishes, so the Tablet map, the hidden crosshair and the map
            // renderer wait for the motion to end.
            LeanTween.moveLocalY(PlayerManager.GetInstance().GetTabletTransform().gameObject, 0f, 0.5f)
                .setOnComplete(() =>
                {
                    PlayerManager.GetInstance().GetCharacter().StopCameraMovement();
                    Tablet.ToggleInteractive(PlayerManager.GetInstance().GetTabletTransform(), PlayerManager.GetInstance().GetMainCam());
                    InputManager.GetInstance().SwitchControlsMap("Tablet");
                    PlayerManager.GetInstance().GetCharacter().SetCrosshairAlpha(0f);
                    Tablet.IsMoving = false;
                    PlayerManager.GetInstance().GetTablet().SetPreviousMap("Player");
                    PlayerManager.GetInstance().GetTablet().GetMapViewController().ToggleMapRenderer(true);
                    // Completion also forces timeScale back to 1, whatever it was when the tablet
                    // opened.
                    Time.timeScale = 1;
                });

            // Runs right away rather than in the tween callback, so the map refreshes while the
            // tablet is still moving.
            Tablet.UpdateMap();
        }
        public void OpenTabletTab(int index)
        {
            Tablet.OpenTab(index);
        }
        public void CloseTablet()
        {
            // Does nothing when the tablet is not open. Otherwise ToggleTablet receives the
            // default value of its parameter type.
            if (!Tablet.IsOpened)
                return;

            Tablet.ToggleTablet(default);
        }
        public void SetCanUseInteractionAction(bool value)
        {
            PlayerManager.GetInstance().SetCanUseInteractionAction(value);
        }
        public void UseInteractionAction()
        {
            PlayerManager.GetInstance().TryInvokeInteractionAction();
        }
        public void SetCanToggleTablet(bool value)
        {
            PlayerManager.GetInstance().GetTablet().SetCanToggle(value);
        }


        public void ForceActivateGroundingInteraction(int operationID)
        {
            // If the operation entry is null, the ?. skips the call and nothing happens.
            ScenarioSystem.operations[operationID]?.Plane.SetGroundingIterationActive(true);
        }
        public void PlaceIndicatorsOnChocks(int operationID)
        {
            // The operation must exist. Here ?. yields null, and a foreach over null throws
            // outside the try.
            var chocks = ScenarioSystem.operations[operationID]?.Plane.GetAllChocksInteractions();
            foreach (var chock in chocks)
            {
                var indicator = IndicatorSpawner.Instance.SpawnIndicator(chock.transform);

                // Applies the same exclusive-use and listener sequence as
                // PlaceIndicatorAndInteractionListener to each chock. A failure for one chock is
                // logged and the loop moves on to the next.
                try
                {
                    chock.SetCanUseInteractionExclusiveOn();
                    chock.ListenToInteraction(indicator.Destroy);
                    chock.ListenToInteraction(chock.SetCanUseInteractionExclusiveOff);
                }
                catch
                {
                    Debug.LogWarning("Couldn't find interactable.");
                }
            }
        }
        public void PlaceIndicatorsOnChocksAndRemoveOnTake(int operationID)
        {
            var chocks = ScenarioSystem.operations[operationID]?.Plane.GetAllChocksTakeInteractions();
            GameObject[] chocksPlacePoints = ScenarioSystem.operations[operationID]?.Plane.placeChocksInteractionTrigger;

            // Pairs chocks[i] with placeChocksInteractionTrigger[i] by index, so the trigger array
            // needs at least as many entries as there are chocks. Each pair gets its own new
            // IndicatorObject GameObject.
            for (int i = 0; i < chocks.Length; i++)
            {
                new GameObject("IndicatorObject").AddComponent<IndicatorObject>().Feed(chocksPlacePoints[i].transform, true, chocks[i]);
            }
        }
        public void PlaceIndicatorsOnCones(int operationID)
        {
            var allBollardPlaces = ScenarioSystem.operations[operationID]?.Plane.AllBollardPlaces;
            // RemoveIndicatorsFromCones is registered as an observer of PlacedBollards before any
            // indicators are spawned. It unregisters itself once every place holds a bollard.
            ScenarioSystem.operations[operationID]?.Plane.PlacedBollards.AddObserver(RemoveIndicatorsFromCones);

            foreach (var bollard in allBollardPlaces)
            {
                IndicatorSpawner.Instance.SpawnIndicator(bollard.transform);
            }
        }
        public void PlaceIndicatorsOnConesAndRemoveOnInteraction(int operationID)
        {
            var allBollardPlaces = ScenarioSystem.operations[operationID]?.Plane.AllBollardPlaces;
            ScenarioSystem.operations[operationID]?.Plane.PlacedBollards.AddObserver(RemoveIndicatorsFromCones);

            foreach (var bollard in allBollardPlaces)
            {
                // The interaction comes from the bollard's own children. It is handed to the
                // IndicatorObject with the place transform as the target.
                var interaction = bollard.Bollard.GetComponentInChildren<IInteractable>();
                new GameObject("IndicatorObject").AddComponent<IndicatorObject>().Feed(bollard.transform, true, interaction);
            }
        }
        /// <summary>
        /// Receives the list of occupied bollard places and destroys every spawner indicator that
        /// targets one of them. places[0] is read first, so the list must not be empty. Example
        /// with 4 places: a list of 2 leaves the observer registered and clears 2 indicators, while
        /// a list of 4 also removes the observer.
        /// </summary>
        private void RemoveIndicatorsFromCones(List<BollardPlace> places)
        {
            if (places.Count >= places[0].Plane.AllBollardPlaces.Length)
            {
                places[0].Plane.PlacedBollards.RemoveObserver(RemoveIndicatorsFromCones);
            }

            foreach (var place in places)
            {
                foreach (var indicator in IndicatorSpawner.Instance.GetIndicators())
                {
                    if (indicator.GetTarget() == place.transform)
                    {
                        indicator.Destroy();
                    }
                }
            }
        }
        public void PlaceIndicatorOnTowbarConnectPoint(int operationID)
        {
            IndicatorSpawner.Instance.SpawnIndicator(ScenarioSystem.operations[operationID]?.Plane.GetTowbarConnectPoint());
        }
        public void PlaceIndicatorOnBypassPin(int operationID)
        {
            Transform pinPoint = ScenarioSystem.operations[operationID]?.Plane.GetBypassPinPoint();
            IndicatorSpawner.Instance.SpawnIndicator(pinPoint);
        }
        public void PlaceIndicatorOnBypassPinAndRemoveOnInteraction(int operationID)
        {
            Transform pinPoint = ScenarioSystem.operations[operationID]?.Plane.GetBypassPinPoint();
            // Unity's bool conversion is false for a null or destroyed Transform. No
            // IndicatorObject is made when the plane has no bypass pin point.
            if (pinPoint)
                new GameObject("IndicatorObject").AddComponent<IndicatorObject>().Feed(pinPoint, true, ScenarioSystem.operations[operationID]?.Plane.GetBypassInteraction());
        }
        public void PlaceIndicatorsOnNeoFrontCargoFlap(int operationID)
        {
            PlaceIndicatorOnNeoCargoFlap(operationID, Enums.CargoPlace.Front);
        }
        public void PlaceIndicatorsOnNeoRearCargoFlap(int operationID)
        {
            PlaceIndicatorOnNeoCargoFlap(operationID, Enums.CargoPlace.Back);
        }
        /// <summary>
        /// Targets the first interaction of type CargoFlapFront or CargoFlapRear, and any other
        /// CargoPlace value falls back to the front one. Each list needs at least one entry. A null
        /// operation entry leaves connectPoint null, which throws at the spawn call.
        /// </summary>
        private void PlaceIndicatorOnNeoCargoFlap(int operationID, Enums.CargoPlace place)
        {
            Transform connectPoint;
            switch (place)
            {
                case Enums.CargoPlace.Front:
                    connectPoint = ScenarioSystem.operations[operationID]
                        ?.Plane.GetTutorialInteractions()
                        .GetInteraction(TutorialInteractions.PlaneInteractionType.CargoFlapFront)[0].transform;
                    break;
                case Enums.CargoPlace.Back:
                    connectPoint = ScenarioSystem.operations[operationID]
                        ?.Plane.GetTutorialInteractions()
                        .GetInteraction(TutorialInteractions.PlaneInteractionType.CargoFlapRear)[0].transform;                    
                    break;
                default:
                    connectPoint = ScenarioSystem.operations[operationID]
                        ?.Plane.GetTutorialInteractions()
                        .GetInteraction(TutorialInteractions.PlaneInteractionType.CargoFlapFront)[0].transform;
                    break;
            }
            IndicatorSpawner.Instance.SpawnIndicator(connectPoint.transform);
        }
        public void BlockCargoFlapsInteraction(int operationID)
        {
            ToggleBlockCargoFlapsInteraction(operationID, true);
        }
        public void UnlockCargoFlapsInteraction(int operationID)
        {
            ToggleBlockCargoFlapsInteraction(operationID, false);
        }
        /// <summary>
        /// Sets enabled to !isBlocked on the Collider of the first CargoDoorsFront interaction and
        /// the first CargoDoorsBack interaction. There is no ?. or try here, so a missing
        /// operation, interaction or Collider throws.
        /// </summary>
        private void ToggleBlockCargoFlapsInteraction(int operationID, bool isBlocked)
        {
            ScenarioSystem.operations[operationID].Plane.GetTutorialInteractions()
                .GetInteraction(TutorialInteractions.PlaneInteractionType.CargoDoorsFront)[0].GetComponent<Collider>().enabled = !isBlocked;

            ScenarioSystem.operations[operationID].Plane.GetTutorialInteractions()
                .GetInteraction(TutorialInteractions.PlaneInteractionType.CargoDoorsBack)[0].GetComponent<Collider>().enabled = !isBlocked;
        }
        public void PlaceIndicatorOnGPUFlap(int operationID)
        {
            Transform connectPoint = ScenarioSystem.operations[operationID]?.Plane.GPUConnectPoint;
            var indicator = IndicatorSpawner.Instance.SpawnIndicator(connectPoint.transform);

            try
            {
                // The interactable is searched under the connect point's parent, including
                // inactive objects because of the true argument. The first match gets the shared
                // exclusive-use sequence.
                var interaction = connectPoint.parent.GetComponentInChildren<IInteractable>(true);
                interaction.SetCanUseInteractionExclusiveOn();
                interaction.ListenToInteraction(indicator.Destroy);
                interaction.ListenToInteraction(interaction.SetCanUseInteractionExclusiveOff);
            }
            catch
            {
                Debug.LogWarning("Couldn't find interactable.");
            }
        }
        public void PlaceIndicatorsOnPlaneDoors(int operationID)
        {
            var cargos = ScenarioSystem.operations[operationID]?.Plane.Cargos;
            // Spawns one indicator per cargo and searches that cargo's children for the
            // interactable, inactive ones included. A failure for one cargo is logged without
            // stopping the loop.
            foreach (var cargo in cargos)
            {
                var indicator = IndicatorSpawner.Instance.SpawnIndicator(cargo.transform);

                try
                {
                    var interaction = cargo.GetComponentInChildren<IInteractable>(true);
                    interaction.SetCanUseInteractionExclusiveOn();
                    interaction.ListenToInteraction(indicator.Destroy);
                    interaction.ListenToInteraction(interaction.SetCanUseInteractionExclusiveOff);
                }
                catch
                {
                    Debug.LogWarning("Couldn't find interactable.");
                }
            }
        }
        public void PlaceIndicatorOnFuelPanel(int operationID)
        {
            Transform panelPlacePoint = ScenarioSystem.operations[operationID]?.Plane.PlaneFuelPanel.transform;
            var indicator = IndicatorSpawner.Instance.SpawnIndicator(panelPlacePoint);

            try
            {
                // Here the IInteractable must sit on the panel's own transform. Without it, the
                // call on null throws, only a warning is logged, and the indicator stays in place.
                var interaction = panelPlacePoint.GetComponent<IInteractable>();
                interaction.SetCanUseInteractionExclusiveOn();
                interaction.ListenToInteraction(indicator.Destroy);
                interaction.ListenToInteraction(interaction.SetCanUseInteractionExclusiveOff);
            }
            catch
            {
                Debug.LogWarning("Couldn't find interactable.");
            }
        }
        public void PlaceIndicatorOnFuelInlet(int operationID)
        {
            Transform placeToPut = ScenarioSystem.operations[operationID]?.Plane.GetFuelHosePoint();
            PlaceIndicatorAndInteractionListener(placeToPut);
        }
        public void PlaceIndicatorOnGrounding(int operationID)
        {
            // Grounding follows the same pattern, with the interactable expected on the grounding
            // transform itself.
            Transform groundingPoint = ScenarioSystem.operations[operationID]?.Plane.GetGroundingInteractionTransform();
            var indicator = IndicatorSpawner.Instance.SpawnIndicator(groundingPoint);

            try
            {
                var interaction = groundingPoint.GetComponent<IInteractable>();
                interaction.SetCanUseInteractionExclusiveOn();
                interaction.ListenToInteraction(indicator.Destroy);
                interaction.ListenToInteraction(interaction.SetCanUseInteractionExclusiveOff);
            }
            catch
            {
                Debug.LogWarning("Couldn't find interactable.");
            }
        }
        public void SetGPUFlapExclusiveInteractionOn(int operationID)
        {
            ToggleGPUFlapExclusiveInteraction(true, operationID);
        }
        public void SetGPUFlapExclusiveInteractionOff(int operationID)
        {
            ToggleGPUFlapExclusiveInteraction(false, operationID);
        }
        private void ToggleGPUFlapExclusiveInteraction(bool state, int operationID)
        {
            try
            {
                // Only the first IInteractable on each object is switched. The try wraps the whole
                // loop, so one object without an IInteractable stops the remaining ones.
                GameObject[] interactions = Tutorials.TutorialCustomInteractions.GetInteractions(TutorialInteractions.PlaneInteractionType.GPUFlap, operationID);
                foreach (var interaction in interactions)
                {
                    if (state)
                        interaction.GetComponent<IInteractable>().SetCanUseInteractionExclusiveOn();
                    else
                        interaction.GetComponent<IInteractable>().SetCanUseInteractionExclusiveOff();
                }
            }
            catch
            {
                Debug.LogWarning("Couldn't find interactable.");
            }
        }
        public void SetGPUConnectionExclusiveInteractionOn(int operationID)
        {
            ToggleGPUConnectionExclusiveInteraction(true, operationID);
        }
        public void SetGPUConnectionExclusiveInteractionOff(int operationID)
        {
            ToggleGPUConnectionExclusiveInteraction(false, operationID);
        }
        private void ToggleGPUConnectionExclusiveInteraction(bool state, int operationID)
        {
            try
            {
                GameObject[] interactions = Tutorials.TutorialCustomInteractions.GetInteractions(TutorialInteractions.PlaneInteractionType.GPUConnection, operationID);
                foreach (var interaction in interactions)
                {
                    // Unlike the flap variant, this switches every IInteractable on each object.
                    // The try still wraps the whole loop, so one failure ends it early.
                    var components = interaction.GetComponents<IInteractable>();
                    foreach (var component in components)
                    {
                        if (state)
                            component.SetCanUseInteractionExclusiveOn();
                        else
                            component.SetCanUseInteractionExclusiveOff();
                    }
                }
            }
            catch
            {
                Debug.LogWarning("Couldn't find interactable.");
            }
        }
        /// <summary>
        /// Spawns the indicator first. It then puts the point's IInteractable into exclusive use
        /// and registers two listeners: the first destroys the indicator, the second ends
        /// exclusivity. If the point has no IInteractable, the indicator stays and only a warning
        /// is logged.
        /// </summary>
        private void PlaceIndicatorAndInteractionListener(Transform indicatorPoint)
        {
            var indicator = IndicatorSpawner.Instance.SpawnIndicator(indicatorPoint);

            try
            {
                var interaction = indicatorPoint.GetComponent<IInteractable>();
                interaction.SetCanUseInteractionExclusiveOn();
                interaction.ListenToInteraction(indicator.Destroy);
                interaction.ListenToInteraction(interaction.SetCanUseInteractionExclusiveOff);
            }
            catch
            {
                Debug.LogWarning("Couldn't find interactable.");
            }
        }

        public void ToggleAllInteractions(bool state)
        {
            // Passing true sets the InteractionsInactive flag, so true turns interactions off and
            // false turns them back on.
            FlagsManager.SetFlag(FlagName.InteractionsInactive, state);
        }

        /// <summary>
        /// Both methods do nothing when IndicatorSpawner.Instance is null. Deactivating only hides
        /// the indicators and keeps them in the spawner's list, while destroying goes through the
        /// spawner.
        /// </summary>
        public void DestroyAllIndicators() => IndicatorSpawner.Instance?.DestroyAllIndicators();
        public void DeactivateAllIndicators() => IndicatorSpawner.Instance?.GetIndicators().ForEach(x => x.gameObject.SetActive(false));

        /// <summary>
        /// Adds or subtracts 2 on every axis, so (1,1,1) becomes (3,3,3) and back. Scaling down
        /// from (1,1,1) gives (-1,-1,-1), which mirrors the object.
        /// </summary>
        public void OffsetScaleUp(Transform t) => t.localScale += Vector3.one * 2f;
        public void OffsetScaleDown(Transform t) => t.localScale -= Vector3.one * 2f;

        public void BackToMenu()
        {
        }

        public void ShowPopup(PopupData data) => PopupsManager.GetInstance().AddPopup(data);
    }
}
