/*
 * Reads and writes global FMOD Studio parameters by name. Each enum member's name is passed as it
 * stands, so it must match a global parameter name exactly.
 */
using FMODUnity;
using UnityEngine;

public class GlobalAudioParams : MonoBehaviour
{
    public enum GlobalAudioParamName
    {
        InOut,
        Headphones,
        Roof,
        Asphalt_Grass,
    }

    /// <summary>
    /// Static, so callers need no instance of this component.
    /// </summary>
    public static void Set(GlobalAudioParamName paramName, float value)
    {
        RuntimeManager.StudioSystem.setParameterByName(paramName.ToString(), value);
    }

    public static float Get(GlobalAudioParamName paramName)
    {
        float value = 0f;
        RuntimeManager.StudioSystem.getParameterByName(paramName.ToString(), out value);
        return value;
    }
}
