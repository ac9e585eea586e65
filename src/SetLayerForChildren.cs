/*
 * Moves every active GameObject with a MeshRenderer, this one included, to the given layer, but
 * leaves any already on layer 14 as it is.
 */
using UnityEngine;

public class SetLayerForChildren : MonoBehaviour
{
    public void SetLayer(int value)
    {
        var meshComponents = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var item in meshComponents)
        {
            if (item.gameObject.layer == 14) continue;
            item.gameObject.layer = value;
        }
    }
}
