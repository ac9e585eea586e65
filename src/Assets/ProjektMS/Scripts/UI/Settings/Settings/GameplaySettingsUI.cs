/*
 * Holds the gameplay page's camera wobble, plane density and GPS style in fields and persists them
 * to PlayerPrefs. Init runs Load and Apply, which shows the values on the slider and both
 * dropdowns and writes them back, then subscribes the change handlers that Deinit removes. Each
 * handler only updates its field and sets hasChanges, so PlayerPrefs holds just applied values.
 * That lets Revert restore the last applied state by loading again, and CloseDropdowns hides both
 * dropdown lists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.Settings
{
    /// <summary>The gameplay page of the settings: camera wobble, the density of planes around, the GPS map style.</summary>
    public class GameplaySettingsUI : MonoBehaviour, ISettings
    {
        [SerializeField] private Slider cameraWobbleSlider;
        [SerializeField] private TMP_Dropdown planeDensityDropdown;
        [SerializeField] private TMP_Dropdown gpsStyleDropdown;

        private float cameraWobble;
        private int planeDensity;
        private int gpsStyle;

        private bool hasChanges;

        public bool HasChanges()
        {
            return hasChanges;
        }

        public void SetHasChanges(bool value)
        {
            hasChanges = value;
        }

        public void Init()
        {
            // Because Apply writes back what Load read, the defaults get stored on first open:
            // wobble 1, density 1, GPS style 0.
            Load();
            Apply();
            cameraWobbleSlider.onValueChanged.AddListener(CameraWobbleChanged);
            planeDensityDropdown.onValueChanged.AddListener(PlaneDensityChanged);
            gpsStyleDropdown.onValueChanged.AddListener(GpsStyleChanged);
        }

        public void Deinit()
        {
            cameraWobbleSlider.onValueChanged.RemoveListener(CameraWobbleChanged);
            planeDensityDropdown.onValueChanged.RemoveListener(PlaneDensityChanged);
            gpsStyleDropdown.onValueChanged.RemoveListener(GpsStyleChanged);
        }

        private void Load()
        {
            cameraWobble = PlayerPrefs.GetFloat("CameraWobble", 1f);
            planeDensity = PlayerPrefs.GetInt("PlaneDensity", 1);
            // With no default passed, a missing key reads as 0, the first option.
            gpsStyle = PlayerPrefs.GetInt("GPSStyle");
        }

        public void Apply()
        {
            PlayerPrefs.SetFloat("CameraWobble", cameraWobble);
            // The dropdown values are option indexes, so their meaning depends on the order of the
            // dropdown's options.
            PlayerPrefs.SetInt("PlaneDensity", planeDensity);
            PlayerPrefs.SetInt("GPSStyle", gpsStyle);

            // The WithoutNotify setters stop the handlers from firing and marking the page changed
            // again.
            cameraWobbleSlider.SetValueWithoutNotify(cameraWobble);
            planeDensityDropdown.SetValueWithoutNotify(planeDensity);
            gpsStyleDropdown.SetValueWithoutNotify(gpsStyle);

            hasChanges = false;
        }

        public void Revert()
        {
            // Works only because the handlers never write PlayerPrefs, so it still holds the last
            // applied values.
            Load();
            Apply();
        }

        public void CloseDropdowns()
        {
            // Hide closes a dropdown's open option list, if it has one.
            planeDensityDropdown.Hide();
            gpsStyleDropdown.Hide();
        }

        void CameraWobbleChanged(float value)
        {
            cameraWobble = value;
            hasChanges = true;
        }

        void PlaneDensityChanged(int value)
        {
            planeDensity = value;
            hasChanges = true;
        }

        void GpsStyleChanged(int value)
        {
            gpsStyle = value;
            hasChanges = true;
        }
    }
}
