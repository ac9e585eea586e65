using UnityEngine;

/// <summary>
/// Класс для того чтобы показать концепцию в модели самолета
/// </summary>
public class InspectorInfo : MonoBehaviour
{
}
