/*
 * Component holding an object name and texture ID set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class SkinnedElement : MonoBehaviour
{
    [SerializeField] string objectName;
    [SerializeField] int textureID;

    private void Awake()
    {
    }

   
}
