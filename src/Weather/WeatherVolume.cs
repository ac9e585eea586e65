/*
 * Pushes per-object weather settings (edge blend distance and snow and rain reduction) to this
 * object's renderer through a MaterialPropertyBlock, leaving the shared material unchanged. It
 * also draws the volume's unit box as a gizmo.
 */
using UnityEngine;


public class WeatherVolume : MonoBehaviour
{
    [HideInInspector]
    public bool showGizmo = true;
    [HideInInspector]
    public float edgeBlendDistance = 0.15f;
    [HideInInspector]
    [Range(0f, 1f)]
    public float snowReduction = 1f;
    [HideInInspector]
    [Range(0f, 1f)]
    public float rainReduction = 1f;
    public static bool visualizeInfluence = false;

    public bool showAdditionalOptions { set { SetHidden(value); } }

    MaterialPropertyBlock prop;
    Renderer rend;

    
    private void Awake()
    {
       SetValuesOnPropertyBlock();
    }

    public void SetValuesOnPropertyBlock()
    {
        if (rend == null)
            rend = GetComponent<Renderer>();

        if (prop == null)
            prop = new MaterialPropertyBlock();
        
        // Reading the current block first keeps any other overrides already set on the renderer.
        rend.GetPropertyBlock(prop);

        prop.SetFloat("_EdgeDistance", edgeBlendDistance);
        prop.SetFloat("_SnowReduction", snowReduction);
        prop.SetFloat("_RainReduction", rainReduction);

        rend.SetPropertyBlock(prop);
    }

    private void OnDrawGizmos()
    {
        if (showGizmo)
        {
            // Drawing a unit cube in local space makes the gizmo follow the object's position,
            // rotation and scale.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = new Color(0.3f, 0.7f, 0.7f, 0.25f);
            Gizmos.DrawCube(Vector3.zero, Vector3.one);
        }
    }

    private void Reset()
    {
        SetHidden(true);
    }

    public void SetHidden(bool value)
    {

    }
}
