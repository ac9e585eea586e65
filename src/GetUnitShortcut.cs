/*
 * Sets this object's TextMeshPro text to the weight unit shortcut once, on Awake.
 */
using TMPro;
using UnityEngine;

public class GetUnitShortcut : MonoBehaviour
{
    private void Awake()
    {
        GetComponent<TextMeshPro>().text = MetricsSystem.WeightShortcut;
    }
}
