using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The images a MultiImageButton tints together.
/// </summary>
public class MultiImageTargetGraphics : MonoBehaviour
{
    [SerializeField] private Graphic[] targetGraphics;

    public Graphic[] GetTargetImages => targetGraphics;
}
