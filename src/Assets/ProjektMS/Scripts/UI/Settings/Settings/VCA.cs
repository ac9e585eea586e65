/*
 * Maps five audio sliders (master, dialogue, planes, effects and music) onto FMOD VCA volumes and
 * keeps their values in PlayerPrefs. Each channel works on the slider's 0–100 scale, stored in a
 * volume field, and its setter converts that value to an FMOD gain and pushes it at once. Init
 * fetches the VCA handles and loads the stored values, or a default of 90. Init then calls Apply,
 * which writes the values back to PlayerPrefs and syncs sliders and labels before the slider
 * listeners are attached. Those listeners only raise a dirty flag, which Apply, Revert and Default
 * clear; nothing here calls PlayerPrefs.Save.
 */
using FMOD.Studio;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.Settings
{
    public class VCA : MonoBehaviour, ISettings
    {
        /// <summary>
        /// Scales every VCA gain; the Range attribute limits the inspector to 0–2, and with 0.7 a
        /// full master slider of 100 gives a gain of 0.7.
        /// </summary>
        [Range(0, 2)]
        [SerializeField] private float masterVolumeMultiplier = 0.7f;

        [SerializeField] private Slider masterSlider;
        [SerializeField] private Slider dialoguesSlider;
        [SerializeField] private Slider planesSlider;
        [SerializeField] private Slider sfxSlider;
        [SerializeField] private Slider musicSlider;

        [SerializeField] private TextMeshProUGUI masterSliderText;
        [SerializeField] private TextMeshProUGUI dialoguesSliderText;
        [SerializeField] private TextMeshProUGUI planesSliderText;
        [SerializeField] private TextMeshProUGUI sfxSliderText;
        [SerializeField] private TextMeshProUGUI musicSliderText;

        private FMOD.Studio.VCA master;
        private FMOD.Studio.VCA dialogues;
        private FMOD.Studio.VCA planes;
        private FMOD.Studio.VCA sfx;
        private FMOD.Studio.VCA music;

        /// <summary>
        /// Last values passed to the setters, kept on the slider's 0–100 scale rather than as FMOD
        /// gains.
        /// </summary>
        private float masterVolume;
        private float dialoguesVolume;
        private float planesVolume;
        private float sfxVolume;
        private float musicVolume;

        /// <summary>
        /// Set by any slider change and cleared by Apply, Revert and Default; SettingsUI reads it
        /// through HasChanges to detect unsaved edits.
        /// </summary>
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
            // The paths name VCAs in the FMOD project; the handles are fetched again on every
            // Init.
            master = RuntimeManager.GetVCA("vca:/Master");
            dialogues = RuntimeManager.GetVCA("vca:/VO");
            planes = RuntimeManager.GetVCA("vca:/Planes Noise");
            sfx = RuntimeManager.GetVCA("vca:/SFX");
            music = RuntimeManager.GetVCA("vca:/Music");

            // Missing keys fall back to 90, so on a first launch the master gain is 90/100*0.7 =
            // 0.63.
            if(PlayerPrefs.HasKey("MasterVolume"))
                SetMasterVolume(PlayerPrefs.GetFloat("MasterVolume"));
            else
                SetMasterVolume(90);

            if(PlayerPrefs.HasKey("DialoguesVolume"))
                SetDialoguesVolume(PlayerPrefs.GetFloat("DialoguesVolume"));
            else
                SetDialoguesVolume(90);
            
            if(PlayerPrefs.HasKey("PlanesVolume"))
                SetPlanesVolume(PlayerPrefs.GetFloat("PlanesVolume"));
            else
                SetPlanesVolume(90);
            
            if(PlayerPrefs.HasKey("SFXVolume"))
                SetSFXVolume(PlayerPrefs.GetFloat("SFXVolume"));
            else
                SetSFXVolume(90);

            if(PlayerPrefs.HasKey("MusicVolume"))
                SetMusicVolume(PlayerPrefs.GetFloat("MusicVolume"));
            else
                SetMusicVolume(90);

            // Apply writes every key, so after Init all five exist and the GetFloat calls in
            // Revert read real values. The listeners are added only after this sync.
            Apply();
            AddChangesListeners();
        }

        public void Deinit()
        {
            // Paired with AddChangesListeners in Init, so opening the screen repeatedly does not
            // stack duplicate listeners.
            RemoveChangesListenrs();
        }

        public void SetMasterVolume(float volume)
        {
            // The gain is volume/100 times the multiplier: 50 gives 0.5*0.7 = 0.35.
            master.setVolume((volume / 100) * (masterVolumeMultiplier));
            masterVolume = volume;
        }

        public void SetDialoguesVolume(float volume)
        {
            // The other four channels get an extra factor of 2, twice the master gain for the same
            // slider value: 50 gives 0.5*2*0.7 = 0.7 and the default 90 gives 1.26.
            dialogues.setVolume((volume / 100) * 2 * (masterVolumeMultiplier));
            dialoguesVolume = volume;
        }

        public void SetPlanesVolume(float volume)
        {
            planes.setVolume((volume / 100) * 2 * (masterVolumeMultiplier));
            planesVolume = volume;
        }

        public void SetSFXVolume(float volume)
        {
            sfx.setVolume((volume / 100) * 2 * (masterVolumeMultiplier));
            sfxVolume = volume;
        }

        public void SetMusicVolume(float volume)
        {
            music.setVolume((volume / 100) * 2 * (masterVolumeMultiplier));
            musicVolume = volume;
        }

        public void Apply()
        {
            // The values are only staged in PlayerPrefs here; writing them to disk is left to the
            // caller.
            PlayerPrefs.SetFloat("MasterVolume", masterVolume);
            PlayerPrefs.SetFloat("DialoguesVolume", dialoguesVolume);
            PlayerPrefs.SetFloat("PlanesVolume", planesVolume);
            PlayerPrefs.SetFloat("SFXVolume", sfxVolume);
            PlayerPrefs.SetFloat("MusicVolume", musicVolume);

            // SetValueWithoutNotify keeps ValueChanged from firing, so syncing the sliders does
            // not mark the panel dirty. The int cast truncates, so a stored 72.6 shows as 72.
            masterSlider.SetValueWithoutNotify((int)masterVolume);
            dialoguesSlider.SetValueWithoutNotify((int)dialoguesVolume);
            planesSlider.SetValueWithoutNotify((int)planesVolume);
            sfxSlider.SetValueWithoutNotify((int)sfxVolume);
            musicSlider.SetValueWithoutNotify((int)musicVolume);

            masterSliderText.text = ((int)masterVolume).ToString();
            dialoguesSliderText.text = ((int)dialoguesVolume).ToString();
            planesSliderText.text = ((int)planesVolume).ToString();
            sfxSliderText.text = ((int)sfxVolume).ToString();
            musicSliderText.text = ((int)musicVolume).ToString();

            hasChanges = false;
        }

        public void Revert()
        {
            // Reloads the last applied values from PlayerPrefs and pushes them to FMOD, then Apply
            // resyncs the sliders and labels.
            SetMasterVolume(PlayerPrefs.GetFloat("MasterVolume"));
            SetDialoguesVolume(PlayerPrefs.GetFloat("DialoguesVolume"));
            SetPlanesVolume(PlayerPrefs.GetFloat("PlanesVolume"));
            SetSFXVolume(PlayerPrefs.GetFloat("SFXVolume"));
            SetMusicVolume(PlayerPrefs.GetFloat("MusicVolume"));
            Apply();

            hasChanges = false;
        }

        public void Default()
        {
            // Resets all five channels to 90 and applies at once, which also overwrites the staged
            // PlayerPrefs values.
            SetMasterVolume(90f);
            SetDialoguesVolume(90f);
            SetPlanesVolume(90f);
            SetSFXVolume(90f);
            SetMusicVolume(90f);
            Apply();

            hasChanges = false;
        }

        void AddChangesListeners()
        {
            masterSlider.onValueChanged.AddListener(ValueChanged);
            dialoguesSlider.onValueChanged.AddListener(ValueChanged);
            planesSlider.onValueChanged.AddListener(ValueChanged);
            sfxSlider.onValueChanged.AddListener(ValueChanged);
            musicSlider.onValueChanged.AddListener(ValueChanged);

        }

        void RemoveChangesListenrs()
        {
            masterSlider.onValueChanged.RemoveListener(ValueChanged);
            dialoguesSlider.onValueChanged.RemoveListener(ValueChanged);
            planesSlider.onValueChanged.RemoveListener(ValueChanged);
            sfxSlider.onValueChanged.RemoveListener(ValueChanged);
            musicSlider.onValueChanged.RemoveListener(ValueChanged);
        }

        /// <summary>
        /// The slider value is ignored; this listener only records that an edit happened.
        /// </summary>
        void ValueChanged(float value)
        {
            hasChanges = true;
        }
    }
}
