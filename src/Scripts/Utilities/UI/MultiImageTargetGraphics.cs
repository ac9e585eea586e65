using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The graphics a MultiImageButton tints together (and CopiesForMultiTarget copies for its pressed look).
/// </summary>
public class MultiImageTargetGraphics : MonoBehaviour
{
    [SerializeField] private Graphic[] targetGraphics = new Graphic[0];

    public Graphic[] GetTargetImages => targetGraphics;
}
