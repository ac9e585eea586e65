/*
 * Holds the material, tile list and layer list a terrain uses, as an asset created from the editor
 * menu, with methods to resize both lists and reassign tile IDs.
 */
using System;
using UnityEngine;

namespace JalroRen.Graphics.Landscape
{
[CreateAssetMenu(fileName = "TerrainTileData", menuName = "Terrain/Terrain Tile Data", order = 0)]
public class TerrainTileData : ScriptableObject
{
    public Material referenceMat;
    [SerializeField] Tile[] tiles;
    [SerializeField] Layer[] layers;
    public Tile[] Tiles
    {
        get
        {
            return tiles;
        }
    }
    public Layer[] Layers
    {
        get
        {
            return layers;
        }
    }
    public void SetTileID(int arrayIdx, int newID)
    {
        // The index is clamped, so 10 with four tiles writes tiles[3]; the whole Tile is replaced,
        // resetting its other fields to defaults such as intensity 0.5.
        tiles[Mathf.Clamp(arrayIdx, 0, tiles.Length-1)] = new Tile(newID);
    }
    public void SetLayerCount(int count)
    {
        // Resizing keeps existing entries; added layers are zeroed and added tiles are null.
        Array.Resize(ref layers, count);
    }
    public void SetTileCount(int count)
    {
        Array.Resize(ref tiles, count);
    }
    [System.Serializable]
    public struct Layer
    {
        [Range(0,2)]public float smoothness;
        [Range(0,1)]public float weatherMultiplier;
        [Range(0,1)]public float overlayMultiplier;
    }
}
[System.Serializable]
public class Tile
{
    public TerrainData terrainData;
    public Vector3 tilePosition;
    [Range(0, 1)] public float overlayIntensity = 0.5f;
    public Texture2D overlayTexture;
    /// <summary>
    /// Selects the material slot in SendOverlayData, independent of the tile's place in the array.
    /// </summary>
    public int instanceID;


    public Tile(int id)
    {
        instanceID = id;
    }
}
}
