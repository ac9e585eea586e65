using UnityEngine;

/// <summary>
/// Place around a plane or towbar where the pushback crew stands for one pushback step.
/// </summary>
[System.Serializable]
public class PushbackPlace
{
    [SerializeField] private Enums.PushbackState state;
    [SerializeField] private Transform place;

    public Enums.PushbackState GetState() => state;
    public Transform GetPlace() => place;
}
