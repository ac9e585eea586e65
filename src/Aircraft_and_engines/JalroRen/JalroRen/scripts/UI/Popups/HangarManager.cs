/*
 * Runs the aircraft showcase hangar: on Start it loads ShowcaseData from Resources, spawns a
 * seasonal template when today matches one of the listed dates, fills the aircraft and skin
 * dropdowns, and shows the first selection. The dropdown handlers SelectAircraft and SelectSkin
 * only record the choice and call HandleApply, which shows the apply button while the displayed
 * plane or skin differs from the dropdowns. Apply then swaps the spawned aircraft and sets its
 * skin. Dropdown indexes map straight into data.Data and into SkinManager's skin list for the
 * selected plane, so both lists must stay in the same order as the options built from them.
 */
using FMOD.Studio;
using FMODUnity;
using JalroRen.EvleZa;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace JalroRen.UI
{
    [RequireComponent(typeof(Fade))]
    public class HangarManager : MonoBehaviour
    {
        /// <summary>
        /// Static handle set in Start and cleared in OnDisable, so GetInstance returns null while
        /// the hangar is disabled.
        /// </summary>
        private static HangarManager Instance;
        /// <summary>
        /// Write-only flag whose only effect is showing or hiding the apply button.
        /// </summary>
        private bool requireUpdate { set => applyButton.SetActive(value); }
        private readonly string audioHangarParameter = "Hangar";

        [Header("Panel: ")]
        [SerializeField] private TMP_Dropdown aircraftSelectionDropdown;
        [SerializeField] private TMP_Dropdown skinSelectionDropdown;
        [SerializeField] private GameObject applyButton;
        [SerializeField] private Transform assetSpawnParent;

        [Header("Cameras: ")]
        [SerializeField] private GameObject freeLookCamera;
        [SerializeField] private GameObject camerasContainer;

        [Header("UI: ")]
        [SerializeField] private GameObject showcaseInfo;

        private ShowcaseData data;
        private PlaneSkinGraphics currentGraphics;
        private Fade fade;

        /// <summary>
        /// Checked in order by SpawnHangarTemplate, and the first entry whose MonthDay matches
        /// today wins.
        /// </summary>
        private static readonly ExclusiveDateEvent[] exclusiveDates = new ExclusiveDateEvent[]
        {
            new ExclusiveDateEvent(Enums.ExclusiveEvent.NewYear, Enums.Month.December, 31, 2),
            new ExclusiveDateEvent(Enums.ExclusiveEvent.ValentinesDay, Enums.Month.February, 14, 0),
            new ExclusiveDateEvent(Enums.ExclusiveEvent.StPatricksDay, Enums.Month.March, 17, 0),
            new ExclusiveDateEvent(Enums.ExclusiveEvent.EarthDay, Enums.Month.April, 22, 0),
            new ExclusiveDateEvent(Enums.ExclusiveEvent.Halloween, Enums.Month.October, 31, 0),
            new ExclusiveDateEvent(Enums.ExclusiveEvent.Christmas, Enums.Month.December, 23, 4)
        };

        public static HangarManager GetInstance()
        {
            return Instance;
        }
        private string GetSelectedAircraft()
        {
            // Reads the PlaneSkinGraphics name from the prefab at the aircraft dropdown index, not
            // from the spawned instance, so it reflects the pending choice.
            return data.Data[aircraftSelectionDropdown.value].vehicle.GetComponent<PlaneSkinGraphics>().GetPlaneName();
        }
        private string GetSelectedSkin()
        {
            // Picks the skin at the skin dropdown index from the skin list of the selected
            // aircraft.
            return SkinManager.instance.GetPlaneSkins(GetSelectedAircraft())[skinSelectionDropdown.value].skinName;
        }

        private void Start()
        {
            Instance = this;

            fade = GetComponent<Fade>();

            // Passing true sets the FMOD "Hangar" parameter to 0.
            SetHangarAudioParameter(true);
            try
            {
                data = Resources.Load<ShowcaseData>("MainMenuData");
            }
            catch
            {
                Debug.LogError("There's no main menu data of type ShowcaseData in resources catalog.");
                return;
            }

            // Template, dropdowns and first Apply run in this order because Apply reads both
            // dropdown values, and the skin options depend on the aircraft dropdown value.
            SpawnHangarTemplate();
            UpdateDropdowns();
            Apply();
        }

        private void OnDisable()
        {
            Instance = null;
        }

        private void UpdateDropdowns()
        {
            AddAircraftOptions();
            AddSkinOptions();
        }

        private void AddAircraftOptions()
        {
            List<string> aircraftNames = new List<string>(data.Data.Length);
            aircraftSelectionDropdown.options.Clear();
            for (int i = 0; i < data.Data.Length; i++)
                aircraftNames.Add(data.Data[i].vehicleName);

            aircraftSelectionDropdown.AddOptions(aircraftNames);
        }

        private void AddSkinOptions()
        {
            // If the selected prefab has no PlaneSkinGraphics, the skin dropdown keeps its old
            // options.
            string aircraft = "";
            try
            {
                aircraft = GetSelectedAircraft();
            }
            catch
            {
                Debug.LogError("Missing component of type PlaneSkinGraphics on selected aircraft");
                return;
            }
            var skins = SkinManager.instance.GetPlaneSkins(aircraft);

            List<string> skinNames = new List<string>(skins.Count);
            skinSelectionDropdown.options.Clear();
            for (int i = 0; i < skins.Count; i++)
                skinNames.Add(skins[i].skinName);

            skinSelectionDropdown.AddOptions(skinNames);
        }

        public void SelectAircraft(int value)
        {
            // SetValueWithoutNotify changes the shown value without raising the dropdown's change
            // event.
            aircraftSelectionDropdown.SetValueWithoutNotify(value);
            AddSkinOptions();
            // The skin list has just been rebuilt for the new aircraft, so the skin index goes
            // back to the first entry.
            skinSelectionDropdown.SetValueWithoutNotify(0);
            HandleApply();
        }

        public void SelectSkin(int value)
        {
            skinSelectionDropdown.SetValueWithoutNotify(value);
            HandleApply();
        }

        public void Apply()
        {
            // SpawnAircraft keeps the current instance when its plane already matches the
            // dropdown, so a skin-only change re-skins the existing aircraft.
            SpawnAircraft();
            currentGraphics.SetSkin(SkinManager.instance.GetPlaneSkins(currentGraphics.GetPlaneName())[skinSelectionDropdown.value]);

            requireUpdate = false;
        }

        private void HandleApply()
        {
            bool skinRequiresUpdate = false;
            bool aircraftRequiresUpdate = false;

            // For example, when the spawned plane matches the dropdown but the selected skin
            // differs, only skinRequiresUpdate is true, and the apply button still appears.
            if (string.Equals(currentGraphics.GetCurrentSkinName(), GetSelectedSkin()) == false)
                skinRequiresUpdate = true;

            if (string.Equals(currentGraphics.GetPlaneName(), GetSelectedAircraft()) == false)
                aircraftRequiresUpdate = true;

            requireUpdate = skinRequiresUpdate || aircraftRequiresUpdate;
        }

        private void SpawnHangarTemplate()
        {
            // Only month and day are used, so each event recurs every year.
            MonthDay currentDate = new MonthDay((Enums.Month)DateTime.Now.Month, (uint)DateTime.Now.Day, 0);

            Enums.ExclusiveEvent representedEvent = Enums.ExclusiveEvent.NewYear;

            bool hasFoundDate = false;

            foreach (ExclusiveDateEvent date in exclusiveDates)
            {
                MonthDay monthDay = date.monthDay;

                if (monthDay.Compare(currentDate))
                {
                    representedEvent = date.exclusiveEvent;
                    hasFoundDate = true;
                    break;
                }
            }

            GameObject template;

            // No template is spawned when no date matches or ShowcaseData has no prefab for the
            // event.
            if (hasFoundDate && data.TryGetTemplatePrefab(representedEvent, out template))
            {
                Instantiate(template);
            }
        }

        private void SpawnAircraft()
        {    
            //Destroy current aircraft if there is one
            if (currentGraphics)
            {
                // The same plane is already on display, so it stays and only its skin may change
                // later.
                if (string.Equals(currentGraphics.GetPlaneName(), GetSelectedAircraft()))
                    return;

                Destroy(currentGraphics.gameObject);
            }

            if (!assetSpawnParent)
                assetSpawnParent = new GameObject("Aircraft").transform;

            currentGraphics = Instantiate(data.Data[aircraftSelectionDropdown.value].vehicle, assetSpawnParent).GetComponent<PlaneSkinGraphics>();
        }

        public void Fade(bool visible)
        {
            // Toggle(true) only starts a fade-in when the panel is hidden, while Toggle(false)
            // always restarts the fade-out.
            fade.Toggle(visible);
        }

        public void SetHangarAudioParameter(bool isOff)
        {
            FMOD.Studio.System studioSystem = FMODUnity.RuntimeManager.StudioSystem;
            // isOff true writes 0 and false writes 1.
            studioSystem.setParameterByName(audioHangarParameter, (float)(isOff ? 0 : 1), false);
        }

        public void ToggleFreeLookCamera(bool isOff)
        {
            // Free-look mode and the camera container are mutually exclusive, and the showcase
            // info panel follows the free-look camera's active state.
            freeLookCamera.SetActive(!isOff);
            camerasContainer.SetActive(isOff);
            showcaseInfo.SetActive(!isOff);
        }
    }
}
