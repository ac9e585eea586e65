/*
 * SetInstanceID builds a 16×16 texture filled with one gray level derived from ID, creating the
 * MaterialPropertyBlock on first use.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;

[RequireComponent(typeof(Terrain))]
public class TerrainInstance : MonoBehaviour
{
    MaterialPropertyBlock mpb;
    [SerializeField] private int ID;
    Texture2D instanceData;
    int shaderPropertyID = Shader.PropertyToID("_InstanceID");

    public void SetInstanceID()
    {
        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }
        instanceData = new Texture2D(16, 16, DefaultFormat.LDR, TextureCreationFlags.None);
        instanceData.wrapMode = TextureWrapMode.Clamp;
        instanceData.filterMode = FilterMode.Bilinear;
        instanceData.anisoLevel = 2;


        Color[] pixels = instanceData.GetPixels();
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = Color.Lerp(Color.black, Color.white, (ID + 1) / 16f
            );
        instanceData.SetPixels(pixels);
        instanceData.Apply(false);
        TerrainData td = GetComponent<Terrain>().terrainData;
    }
}
