/*
 * Runs the in-game clock and sky. Each frame, Update advances TimeData, fires per-second and
 * per-minute events, and now and then refreshes sky volumes and reflection probes. The sun's
 * angles come from SunCalcNet using PreviewDateTime and the location's coordinates, and the moon
 * takes the mirrored angles. Most state is static so the menu and multiplayer code can call in
 * directly, but Initialize must run first: it caches the menu, sun, moon and coroutine helper and
 * sets initialized, and until then TimeProgress does nothing.
 */
using JalroRen.Graphics;
using JalroRen.Location;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.EvleZa
{
    public class TimeSystem : MonoBehaviour
    {
        public static TimeData TimeData { get; private set; }
        public static event Action<TimeData> OnTimeMinuteUpdate;
        /// <summary>
        /// Starts as an empty delegate, so DisableLiveMode and TimeSystemMenu can call it without a
        /// null check.
        /// </summary>
        public static Action OnTimeUpdate = () => { };
        private static SunController sunController;
        private static MoonController moonController;
        /// <summary>
        /// Real seconds scaled by TimeSpeed; the remainder is kept, so a late frame does not lose
        /// time.
        /// </summary>
        private float secondsFromLastSecondUpdate = 0;
        private float secondsFromLastMinuteUpdate = 0;
        /// <summary>
        /// Each RefreshSkyVolumes call refreshes every entry with the current stage; Initialize
        /// replaces the list, dropping earlier entries.
        /// </summary>
        public static List<SkyStageEvent> SkyStageEvents = new List<SkyStageEvent>();
        public const float TimeSpeed = 1;
        /// <summary>
        /// Counts TimeProgress frames, not seconds. Both the sun refresh and
        /// RefreshSkyVolumesRespectingCooldown use it as a cooldown.
        /// </summary>
        private static float framesFromLastSkyVolumeRefresh = 0f;
        private float lastVolumeUpdate = 0;
        /// <summary>
        /// Measured in game minutes and compared against scaled seconds times 60, so 0.3 gives a
        /// refresh every 18 seconds.
        /// </summary>
        [SerializeField][Tooltip("Rendering update time in game-time minutes. Affects Volume updates, reflection probe updates.")] private float graphicsTick = 0.3f;

        private const float refreshSkyVolumesCooldown = 30f;
        private static TimeSystemMenu timeSystemMenu;
        private static CoroutineCaller coroutineCaller;

        private static float sunAzimuth = 0;
        private static float sunAltitude = 0;

        /// <summary>
        /// While true, timed sky refreshes are skipped and the menu stops rewriting its values from
        /// data.
        /// </summary>
        private static bool isManualChangingEnabled = false;
        private static bool liveMode = false;

        [Header("Lights control: ")]
        [Tooltip("Offset in hours +/- from the dusk to switch lights on.")]
        [SerializeField] private float duskOffset;
        [Tooltip("Offset in hours +/- from the dawn to switch lights off.")]
        [SerializeField] private float dawnOffset;
        /// <summary>
        /// Static copies of the serialized offsets, so static RefreshSkyVolumes can read them; set
        /// in Initialize.
        /// </summary>
        static float DawnOffset, DuskOffset;
        private bool initialized;

        private static SkyStage lastSkyStage;
        private void Update()
        {
            TimeProgress();
        }

        /// <summary>
        /// Order matters: TimeData must be set before the menu and sun-phase calls, and the sun
        /// before the moon, because the moon copies the stored sun angles. The delayed
        /// UpdateLightsManual re-sends the stage chosen by RefreshSkyVolumes, and the minute event
        /// fires once so listeners get the starting data.
        /// </summary>
        public void Initialize(TimeData data)
        {
            TimeData = data;
            SkyStageEvents = new List<SkyStageEvent>();
            timeSystemMenu = FindObjectOfType<TimeSystemMenu>(true);
            timeSystemMenu.InitializeCalendar();
            timeSystemMenu.UpdateMenuValuesFromData();
            sunController = FindObjectOfType<SunController>();
            moonController = FindObjectOfType<MoonController>();
            coroutineCaller = FindObjectOfType<CoroutineCaller>();
            DawnOffset = dawnOffset;
            DuskOffset = duskOffset;
            TimeData.CalculateSunPhase();
            CalculateMoonPhase();
            SetSunPositionAndRotation();
            SetMoonPositionAndRotation();
            RefreshSkyVolumes();
            Invoke(nameof(UpdateLightsManual), 0.1f);
            initialized = true;
            OnTimeMinuteUpdate?.Invoke(TimeData);
        }

        public static void SetSunPositionAndRotation()
        {
            // Uses PreviewDateTime rather than DateTime, so editing the preview moves the sun
            // before it is applied.
            SunCalcNet.Model.SunPosition sunPosition = SunCalcNet.SunCalc.GetSunPosition(TimeData.PreviewDateTime, LocationSystem.LocationData.Latitude, LocationSystem.LocationData.Longitude);

            double azimuth = sunPosition.Azimuth; // South 0 deg by default
            double azimuthtTOdeg = Mathf.Rad2Deg * azimuth;
            
            // Adds the scene's offset in degrees. For example, 0.5 rad is about 28.6°, and with an
            // offset of 90 it becomes about 118.6°.
            azimuthtTOdeg += LocationSystem.LocationData.SceneOrientationOffset;

            sunController.SetAzimuth((float)azimuthtTOdeg);
            sunAzimuth = (float)azimuthtTOdeg;
            
            double altitude = sunPosition.Altitude;
            double altitudetTOdeg = Mathf.Rad2Deg * altitude;
            
            sunController.SetAltitude((float)altitudetTOdeg);
            sunAltitude = (float)altitudetTOdeg;
        }

        public static void SetMoonPositionAndRotation()
        {
            // The moon is not computed from the sky; it takes the negated sun angles, so a sun at
            // 30° altitude puts the moon at -30°.
            moonController.SetAzimuth(-sunAzimuth);
            moonController.SetAltitude(-sunAltitude);
        }

        public static void CalculateMoonPhase()
        {
            SunCalcNet.Model.MoonIllumination moonIllumination = SunCalcNet.MoonCalc.GetMoonIllumination(TimeData.PreviewDateTime);
            moonController.SetPhase((float)moonIllumination.Phase);
        }

        public static void SetSunIntensity(int value)
        {
            sunController.SetIntensityWithoutBlend(value);
        }

        public static void UpdateProbes()
        {
            SceneGraphicsManager.requestRPUpdate?.Invoke();
        }

        public static bool GetIsManualChangingEnabled()
        {
            return isManualChangingEnabled;
        }

        private void TimeProgress()
        {
            if (!initialized) return;
            secondsFromLastSecondUpdate += Time.deltaTime * TimeSpeed;
            // Seconds grows once per frame, separately from the elapsed-time counter below.
            TimeData.Seconds++;
            // Above one scaled second, one second is subtracted and DateTime moves one second. For
            // example, 0.98 + 0.05 = 1.03 leaves 0.03. A 2.5 s frame still adds one second and
            // carries 1.5.
            if (secondsFromLastSecondUpdate >= 1)
            {
                secondsFromLastSecondUpdate--;
                TimeData.DateTime = TimeData.DateTime.AddSeconds(1);

                OnTimeUpdate?.Invoke();
                timeSystemMenu.UpdateMenuValuesFromData();
            }
            secondsFromLastMinuteUpdate += Time.deltaTime * TimeSpeed;
            // Minute listeners fire every 60 scaled seconds, with the remainder kept, unlike the
            // volume timer below, which resets to zero.
            if (secondsFromLastMinuteUpdate >= 60)
            {
                secondsFromLastMinuteUpdate -= 60;
                OnTimeMinuteUpdate?.Invoke(TimeData);
            }
            lastVolumeUpdate += Time.deltaTime * TimeSpeed;
            if (lastVolumeUpdate > graphicsTick * 60)
            {
                if (!isManualChangingEnabled) RefreshSkyVolumes();
                UpdateProbes();
                lastVolumeUpdate = 0;
            }

            // The sun refreshes whenever the frame counter is a multiple of 30, and on the first
            // frame after RefreshSkyVolumesRespectingCooldown resets it to zero.
            if (framesFromLastSkyVolumeRefresh % refreshSkyVolumesCooldown == 0) sunController.Refresh();
            framesFromLastSkyVolumeRefresh++;
        }

        public static void ToggleLiveMode(bool state)
        {
            liveMode = state;
            if (liveMode)
            {
                EnableLiveMode();
            }
            else
            {
                DisableLiveMode();
            }
        }

        private static void EnableLiveMode()
        {
            timeSystemMenu.LiveMode_LockSettings(true);
            // Live mode jumps DateTime to the current UTC time and locks the hour slider.
            TimeData.DateTime = DateTime.UtcNow;
            OnTimeUpdate?.Invoke();
            timeSystemMenu.UpdateMenuValuesFromData();
        }

        private static void DisableLiveMode()
        {
            timeSystemMenu.LiveMode_LockSettings(false);
            // Turning live mode off only unlocks the slider and notifies; DateTime keeps the value
            // live mode set.
            OnTimeUpdate();
        }

        public static void RefreshSkyVolumes()
        {
            SkyStage skyStage = CaluclateSkyStage();
            //check if dawn/dusk is in preview, so it will trigger volumes before actual change
            if (skyStage == SkyStage.Dusk_Dawn)
            {
                // The hour is shifted by DawnOffset rounded to whole hours. For example, 05:40
                // with an offset of -1 is checked as 06:40, so a dawn at 06:30 counts as
                // Dawn_Sunrise an hour early.
                skyStage = CaluclateSkyStage(new TimeSpan(
                    TimeData.LocalPreviewDateTime.TimeOfDay.Hours -
                    Mathf.RoundToInt(DawnOffset), TimeData.LocalPreviewDateTime.TimeOfDay.Minutes - (int)(DawnOffset % 1 / 10f / 60),0));
            }
            // Runs after the dawn check, so its input can be the stage that check just produced.
            if (skyStage == SkyStage.Sunrise_DayLight)
            {
                skyStage = CaluclateSkyStage(new TimeSpan(
                    TimeData.LocalPreviewDateTime.TimeOfDay.Hours -
                    Mathf.RoundToInt(DuskOffset), TimeData.LocalPreviewDateTime.TimeOfDay.Minutes - (int)(DuskOffset % 1 / 10f / 60), 0));
            }
            // Light controllers are told only when the stage changes, while SkyStageEvents are
            // refreshed on every call.
            if (lastSkyStage != skyStage)
            {
                SceneGraphicsManager.Instance.NotifyLightControllers(skyStage);
                lastSkyStage = skyStage;
            }

            for (int i = 0; i < SkyStageEvents.Count; i++)
            {
                SkyStageEvents[i].Refresh(lastSkyStage);
            }
        }

        private void UpdateLightsManual()
        {
            // Re-sends the last stage even if it has not changed, so controllers that were not
            // ready during Initialize still get it.
            SceneGraphicsManager.Instance.NotifyLightControllers(lastSkyStage);
        }

        public static void RefreshSkyVolumesRespectingCooldown()
        {
            // Refreshes at once if more than 30 frames have passed; otherwise a coroutine waits
            // for that and retries. Each call inside the cooldown starts its own waiting
            // coroutine.
            if (framesFromLastSkyVolumeRefresh > refreshSkyVolumesCooldown)
            {
                framesFromLastSkyVolumeRefresh = 0;
                RefreshSkyVolumes();
                return;
            }
            coroutineCaller.StartNewCoroutine(RefreshSkyVolumesRespectingCooldownCoroutine());
        }

        static IEnumerator RefreshSkyVolumesRespectingCooldownCoroutine()
        {
            yield return new WaitUntil(() => framesFromLastSkyVolumeRefresh > refreshSkyVolumesCooldown);
            RefreshSkyVolumesRespectingCooldown();
        }

        /// <summary>
        /// Splits the day into [Dawn, SunriseStart), [SunriseStart, SunsetEnd) and [SunsetEnd,
        /// Dusk), with everything else Dusk_Dawn. Only TimeOfDay is compared, so times after
        /// midnight fall into Dusk_Dawn.
        /// </summary>
        private static SkyStage CaluclateSkyStage()
        {
            if (TimeData.LocalPreviewDateTime.TimeOfDay >= TimeData.Dawn.TimeOfDay)
                if (TimeData.LocalPreviewDateTime.TimeOfDay < TimeData.SunriseStart.TimeOfDay)
                    return SkyStage.Dawn_Sunrise;

            if (TimeData.LocalPreviewDateTime.TimeOfDay >= TimeData.SunriseStart.TimeOfDay)
                if (TimeData.LocalPreviewDateTime.TimeOfDay < TimeData.SunsetEnd.TimeOfDay)
                    return SkyStage.Sunrise_DayLight;

            if (TimeData.LocalPreviewDateTime.TimeOfDay >= TimeData.SunsetEnd.TimeOfDay)
                if (TimeData.LocalPreviewDateTime.TimeOfDay < TimeData.Dusk.TimeOfDay)
                    return SkyStage.Sunset_Dusk;

            return SkyStage.Dusk_Dawn;
        }

        /// <summary>
        /// Same intervals as the parameterless version, tested against a given time instead of the
        /// local preview time.
        /// </summary>
        private static SkyStage CaluclateSkyStage(TimeSpan customTime)
        {
            if (customTime >= TimeData.Dawn.TimeOfDay)
                if (customTime < TimeData.SunriseStart.TimeOfDay)
                    return SkyStage.Dawn_Sunrise;

            if (customTime >= TimeData.SunriseStart.TimeOfDay)
                if (customTime < TimeData.SunsetEnd.TimeOfDay)
                    return SkyStage.Sunrise_DayLight;

            if (customTime >= TimeData.SunsetEnd.TimeOfDay)
                if (customTime < TimeData.Dusk.TimeOfDay)
                    return SkyStage.Sunset_Dusk;

            return SkyStage.Dusk_Dawn;
        }

        public static DateTime ConvertToLocalTime(DateTime time)
        {
            // Adds whole hours only, with no daylight saving rule. For example, 22:00 with an
            // offset of 3 becomes 01:00 the next day.
            return time.Add(new TimeSpan(LocationSystem.LocationData.GMTTimeOffset, 0, 0));
        }

        /// <summary>
        /// Expects "hours:minutes". Anything else is logged and returned unchanged. "12:30" with an
        /// offset of 2 gives 14:30 in the culture's short time format.
        /// </summary>
        public static string ConvertTimeStringToLocalTime(string timeUTC)
        {
            string returnError = $"Can't convert time UTC: {timeUTC} to local time. Returned time UTC";

            string[] splitTime = timeUTC.Split(":");
            // if format not compatible return UTC
            if (splitTime.Length != 2)
            {
                Debug.Log(returnError);
                return timeUTC;
            }

            int hours = 0;
            int minutes = 0;

            // validate input string
            int temp;
            if (int.TryParse(splitTime[0], out temp))
            {
                hours = temp;
            }
            else
            {
                // return UTC if hours conversion fails
                Debug.Log(returnError);
                return timeUTC;
            }

            int temp2;
            if (int.TryParse(splitTime[1], out temp2))
            {
                minutes = temp2;
            }
            else
            {
                // return UTC if minutes conversion fails
                Debug.Log(returnError);
                return timeUTC;
            }

            // Today's date serves only as a carrier for the time. Parsed values are not
            // range-checked, so an hour like 25 makes the DateTime constructor throw.
            DateTime tempTime = new(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hours, minutes, 0);
            DateTime newTime = ConvertToLocalTime(tempTime);

            return newTime.ToShortTimeString();
        }

        public static void ApplyPreviewData()
        {
            // Apply copies the preview into the live time; ResetPreviewData below copies the other
            // way.
            TimeData.DateTime = TimeData.CopyDateTime(TimeData.PreviewDateTime);
        }

        public static void ResetPreviewData()
        {
            TimeData.PreviewDateTime = TimeData.CopyDateTime(TimeData.DateTime);
        }

        public static void UnlockRevertApplyButtons()
        {
            timeSystemMenu.UnlockRevertApplyButtons();
        }

        public static void ToggleManualChange(bool enabled)
        {
            isManualChangingEnabled = enabled;
        }
    }
}
