/*
 * Converts metric values into the selected unit system through shared static multipliers and unit
 * labels. ToggleImperial swaps the multipliers and labels together, and every Convert method reads
 * them, so all callers see a switch immediately. It starts in metric, where each multiplier is 1.
 */
using System;
using UnityEngine;

public static class MetricsSystem
{
    private static bool useImperial = false;

    //modifiers
    private static float lengthMod = 1f;
    private static float weightMod = 1f;
    private static float speedMod = 1f;

    //Constants
    private const float metricsLengthMod = 1f;
    private const float metricsWeightMod = 1f;
    private const float metricsSpeedMod = 1f;
    /// <summary>
    /// Public and mutable; ToggleImperial overwrites all three labels along with the multipliers so
    /// the labels always match the active units.
    /// </summary>
    public static string LengthShortcut = "m";
    public static string WeightShortcut = "kg";
    public static string SpeedShortcut = "km/h";

    /// <summary>
    /// Imperial factors: metres to feet, kilograms to pounds, km/h to mph. Example:
    /// ConvertSpeed(100) gives 62.13712 after ToggleImperial(true).
    /// </summary>
    private const float imperialLengthMod = 3.28084f;
    private const float imperialWeightMod = 2.20462f;
    private const float imperialSpeedMod = 0.6213712f;
    private const string metricsLengthShortcut = "m";
    private const string metricsWeightShortcut = "kg";
    private const string metricsSpeedShortcut = "km/h";
    private const string imperialLengthShortcut = "ft";
    private const string imperialWeightShortcut = "lbs";
    private const string imperialSpeedShortcut = "mph";
    
    public static void ToggleImperial(bool state)
    {
        useImperial = state;
        if(useImperial)
        {
            lengthMod = imperialLengthMod;
            weightMod = imperialWeightMod;
            speedMod = imperialSpeedMod;
            LengthShortcut = imperialLengthShortcut;
            WeightShortcut = imperialWeightShortcut;
            SpeedShortcut = imperialSpeedShortcut;
        }
        else
        {
            lengthMod = metricsLengthMod;
            weightMod = metricsWeightMod;
            speedMod = metricsSpeedMod;
            LengthShortcut = metricsLengthShortcut;
            WeightShortcut = metricsWeightShortcut;
            SpeedShortcut = metricsSpeedShortcut;
        }
        
    }
    public static float ConvertLength(float length)
    {
        return length * lengthMod;
    }
    
    public static float ConvertWeight(float weight)
    {
        return weight * weightMod;
    }

    public static float ConvertSpeed(float speed)
    {
        return speed * speedMod;
    }

    /// <summary>
    /// Converts first, then snaps to a multiple of roundedTo. Example: 10 kg in imperial is 22.0462
    /// lbs; with roundedTo 5, 4.409 becomes 4 for Nearest and Floor (20) and 5 for Ceil (25). An
    /// unknown option throws ArgumentOutOfRangeException.
    /// </summary>
    public static int ConvertAndRoundWeight(float weight, int roundedTo, Enums.RoundingOption roundingOption = Enums.RoundingOption.Nearest)
    {
        weight = ConvertWeight(weight);
        weight = roundingOption switch
        {
            Enums.RoundingOption.Nearest => Mathf.Round(weight / roundedTo) * roundedTo,
            Enums.RoundingOption.Floor => Mathf.Floor(weight / roundedTo) * roundedTo,
            Enums.RoundingOption.Ceil => Mathf.Ceil(weight / roundedTo) * roundedTo,
            _ => throw new ArgumentOutOfRangeException(nameof(roundingOption), roundingOption, null)
        };
        // The value is already a whole multiple, so the int cast only drops the fractional zero.
        return (int)weight;
    }
}
