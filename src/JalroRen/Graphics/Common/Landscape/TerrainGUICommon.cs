/*
 * Pushes terrain tile overlay and per-layer parameters into material shader properties, and can
 * pack each tile's overlay texture into one Texture2DArray. SendOverlayData and SendLayerData both
 * read a property's current Vector4, replace one component and write it back, so up to eight
 * entries share two Vector4 properties four at a time. When SendOverlayData builds the array, it
 * hands each tile's texture to SetPixelsFromTexture, which converts it as needed and copies every
 * mip level into that tile's slice before the array is bound to _TileAlbedo.
 */
using UnityEngine;

namespace JalroRen.Graphics.Landscape
{
public class TerrainGUICommon
{
public static void SendOverlayData(Tile[] tiles, Material mat, bool createFile = false)
{
    // The array stays null unless createFile is set, and it is touched only inside createFile
    // branches.
    Texture2DArray array = null;
    if (createFile)
    {
        // Size comes from the first tile's overlay texture, so with createFile the tiles array
        // must be non-empty and tiles[0].overlayTexture non-null; other tiles are rescaled to this
        // size. The array is DXT1 with a mip chain and linear colour.
        array = new Texture2DArray(tiles[0].overlayTexture.width, tiles[0].overlayTexture.height, tiles.Length, TextureFormat.DXT1, true, true);
    }
    for (int i = 0; i < tiles.Length; i++)
    {
        if (createFile)
        {
            // Slice i receives tile i's texture; a missing or crunched texture becomes a black
            // slice.
            SetPixelsFromTexture(tiles[i].overlayTexture, ref array, i, Color.black, true);
        }
        float intensity = tiles[i].overlayIntensity;
        Vector3 pos = tiles[i].tilePosition;
        Vector4 prevValues;
        // The slot is chosen by instanceID, not array position: IDs 0 to 3 go to x, y, z, w of
        // _OverlayIntensity0 and IDs 4 to 7 to _OverlayIntensity1, each with its own
        // _OverlayPositionN. An ID outside 0 to 7 matches no case and changes nothing.
        switch (tiles[i].instanceID)
        {
            case 0:
                // Reading the existing vector first keeps the other three tiles' intensities,
                // whether set earlier in this loop or by a previous call.
                prevValues = mat.GetVector("_OverlayIntensity0");
                mat.SetVector("_OverlayIntensity0", new Vector4(intensity, prevValues.y, prevValues.z, prevValues.w));
                // Only x and z of the tile position are sent; y is written as 0 and w as 1.
                mat.SetVector("_OverlayPosition0", new Vector4(pos.x, 0, pos.z, 1));
                break;
            case 1:
                prevValues = mat.GetVector("_OverlayIntensity0");
                mat.SetVector("_OverlayIntensity0", new Vector4(prevValues.x, intensity, prevValues.z, prevValues.w));
                mat.SetVector("_OverlayPosition1", new Vector4(pos.x, 0, pos.z, 1));
                break;
            case 2:
                prevValues = mat.GetVector("_OverlayIntensity0");
                mat.SetVector("_OverlayIntensity0", new Vector4(prevValues.x, prevValues.y, intensity, prevValues.w));
                mat.SetVector("_OverlayPosition2", new Vector4(pos.x, 0, pos.z, 1));
                break;
            case 3:
                prevValues = mat.GetVector("_OverlayIntensity0");
                mat.SetVector("_OverlayIntensity0", new Vector4(prevValues.x, prevValues.y, prevValues.z, intensity));
                mat.SetVector("_OverlayPosition3", new Vector4(pos.x, 0, pos.z, 1));
                break;
            case 4:
                prevValues = mat.GetVector("_OverlayIntensity1");
                mat.SetVector("_OverlayIntensity1", new Vector4(intensity, prevValues.y, prevValues.z, prevValues.w));
                mat.SetVector("_OverlayPosition4", new Vector4(pos.x, 0, pos.z, 1));
                break;
            // Example: a tile with instanceID 5 and intensity 0.8 sets _OverlayIntensity1.y to 0.8
            // and writes its position to _OverlayPosition5.
            case 5:
                prevValues = mat.GetVector("_OverlayIntensity1");
                mat.SetVector("_OverlayIntensity1", new Vector4(prevValues.x, intensity, prevValues.z, prevValues.w));
                mat.SetVector("_OverlayPosition5", new Vector4(pos.x, 0, pos.z, 1));
                break;
            case 6:
                prevValues = mat.GetVector("_OverlayIntensity1");
                mat.SetVector("_OverlayIntensity1", new Vector4(prevValues.x, prevValues.y, intensity, prevValues.w));
                mat.SetVector("_OverlayPosition6", new Vector4(pos.x, 0, pos.z, 1));
                break;
            case 7:
                prevValues = mat.GetVector("_OverlayIntensity1");
                mat.SetVector("_OverlayIntensity1", new Vector4(prevValues.x, prevValues.y, prevValues.z, intensity));
                mat.SetVector("_OverlayPosition7", new Vector4(pos.x, 0, pos.z, 1));
                break;
        }
    }
    if (createFile)
    {
        // The array is bound only after every slice has been filled.
        mat.SetTexture("_TileAlbedo", array);
    }
}
public static void SendLayerData(TerrainTileData.Layer[] layers, Material mat)
{
    for (int i = 0; i < layers.Length; i++)
    {
        float smoothness = layers[i].smoothness;
        float overlayMult = layers[i].overlayMultiplier;
        float weatherMult = layers[i].weatherMultiplier;
        Vector4 prevValues1, prevValues2, prevValues3;
        // Here the slot is the array index itself: layers 0 to 3 write components x to w of the
        // ...0 vectors, layers 4 to 7 those of the ...1 vectors, and layers from index 8 on are
        // ignored.
        switch (i)
        {
            case 0:
                // Smoothness, overlay multiplier and weather multiplier each have their own
                // property pair, and each is read first so the other layers' components survive.
                prevValues1 = mat.GetVector("_LayerSmoothness0");
                prevValues2 = mat.GetVector("_LayerOverlayMult0");
                prevValues3 = mat.GetVector("_LayerWeatherMult0");
                mat.SetVector("_LayerSmoothness0", new Vector4(smoothness, prevValues1.y, prevValues1.z, prevValues1.w));
                mat.SetVector("_LayerOverlayMult0", new Vector4(overlayMult, prevValues2.y, prevValues2.z, prevValues2.w));
                mat.SetVector("_LayerWeatherMult0", new Vector4(weatherMult, prevValues3.y, prevValues3.z, prevValues3.w));
                break;
            case 1:
                prevValues1 = mat.GetVector("_LayerSmoothness0");
                prevValues2 = mat.GetVector("_LayerOverlayMult0");
                prevValues3 = mat.GetVector("_LayerWeatherMult0");
                mat.SetVector("_LayerSmoothness0", new Vector4(prevValues1.x, smoothness, prevValues1.z, prevValues1.w));
                mat.SetVector("_LayerOverlayMult0", new Vector4(prevValues2.x, overlayMult, prevValues2.z, prevValues2.w));
                mat.SetVector("_LayerWeatherMult0", new Vector4(prevValues3.x, weatherMult, prevValues3.z, prevValues3.w));
                break;
            case 2:
                prevValues1 = mat.GetVector("_LayerSmoothness0");
                prevValues2 = mat.GetVector("_LayerOverlayMult0");
                prevValues3 = mat.GetVector("_LayerWeatherMult0");
                mat.SetVector("_LayerSmoothness0", new Vector4(prevValues1.x, prevValues1.y, smoothness, prevValues1.w));
                mat.SetVector("_LayerOverlayMult0", new Vector4(prevValues2.x, prevValues2.y, overlayMult, prevValues2.w));
                mat.SetVector("_LayerWeatherMult0", new Vector4(prevValues3.x, prevValues3.y, weatherMult, prevValues3.w));
                break;
            case 3:
                prevValues1 = mat.GetVector("_LayerSmoothness0");
                prevValues2 = mat.GetVector("_LayerOverlayMult0");
                prevValues3 = mat.GetVector("_LayerWeatherMult0");
                mat.SetVector("_LayerSmoothness0", new Vector4(prevValues1.x, prevValues1.y, prevValues1.z, smoothness));
                mat.SetVector("_LayerOverlayMult0", new Vector4(prevValues2.x, prevValues2.y, prevValues2.z, overlayMult));
                mat.SetVector("_LayerWeatherMult0", new Vector4(prevValues3.x, prevValues3.y, prevValues3.z, weatherMult));
                break;
            case 4:
                prevValues1 = mat.GetVector("_LayerSmoothness1");
                prevValues2 = mat.GetVector("_LayerOverlayMult1");
                prevValues3 = mat.GetVector("_LayerWeatherMult1");
                mat.SetVector("_LayerSmoothness1", new Vector4(smoothness, prevValues1.y, prevValues1.z, prevValues1.w));
                mat.SetVector("_LayerOverlayMult1", new Vector4(overlayMult, prevValues2.y, prevValues2.z, prevValues2.w));
                mat.SetVector("_LayerWeatherMult1", new Vector4(weatherMult, prevValues3.y, prevValues3.z, prevValues3.w));
                break;
            case 5:
                prevValues1 = mat.GetVector("_LayerSmoothness1");
                prevValues2 = mat.GetVector("_LayerOverlayMult1");
                prevValues3 = mat.GetVector("_LayerWeatherMult1");
                mat.SetVector("_LayerSmoothness1", new Vector4(prevValues1.x, smoothness, prevValues1.z, prevValues1.w));
                mat.SetVector("_LayerOverlayMult1", new Vector4(prevValues2.x, overlayMult, prevValues2.z, prevValues2.w));
                mat.SetVector("_LayerWeatherMult1", new Vector4(prevValues3.x, weatherMult, prevValues3.z, prevValues3.w));
                break;
            case 6:
                prevValues1 = mat.GetVector("_LayerSmoothness1");
                prevValues2 = mat.GetVector("_LayerOverlayMult1");
                prevValues3 = mat.GetVector("_LayerWeatherMult1");
                // Example: layer 6 with smoothness 1.2 sets _LayerSmoothness1.z to 1.2, leaving x,
                // y and w as they were.
                mat.SetVector("_LayerSmoothness1", new Vector4(prevValues1.x, prevValues1.y, smoothness, prevValues1.w));
                mat.SetVector("_LayerOverlayMult1", new Vector4(prevValues2.x, prevValues2.y, overlayMult, prevValues2.w));
                mat.SetVector("_LayerWeatherMult1", new Vector4(prevValues3.x, prevValues3.y, weatherMult, prevValues3.w));
                break;
            case 7:
                prevValues1 = mat.GetVector("_LayerSmoothness1");
                prevValues2 = mat.GetVector("_LayerOverlayMult1");
                prevValues3 = mat.GetVector("_LayerWeatherMult1");
                mat.SetVector("_LayerSmoothness1", new Vector4(prevValues1.x, prevValues1.y, prevValues1.z, smoothness));
                mat.SetVector("_LayerOverlayMult1", new Vector4(prevValues2.x, prevValues2.y, prevValues2.z, overlayMult));
                mat.SetVector("_LayerWeatherMult1", new Vector4(prevValues3.x, prevValues3.y, prevValues3.z, weatherMult));
                break;
        }
    }
}
/// <summary>
/// Fills one slice of a texture array from a Texture2D, all mip levels included, through one of
/// five paths: solid fill when there is no usable texture, GPU readback when the source is not
/// CPU-readable, bilinear rescale when sizes differ, re-encoding when formats differ, and a direct
/// copy otherwise. EmptyColor is the fill colour, and linear sets the colour space of every
/// temporary texture.
/// </summary>
static void SetPixelsFromTexture(Texture2D tex, ref Texture2DArray array, int layer, Color EmptyColor, bool linear = false)
{
    if (tex != null)
    {
        // Crunched sources are logged and then treated as missing, so the slice gets the fill
        // colour instead.
        if (tex.format == TextureFormat.DXT1Crunched || tex.format == TextureFormat.DXT5Crunched)
        {
            Debug.LogError("Crunched texture format is not supported! " + tex.name, tex);
            tex = null;
        }
    }
    if (tex == null)
    {
        Color[] emptyColor = new Color[array.width * array.height];
        for (int i = 0; i < emptyColor.Length; i++)
        {
            emptyColor[i] = EmptyColor;
        }
        // A temporary texture at the array's size, whose Apply(true) builds a full mip chain so
        // each level has a counterpart in an array created with mips, as SendOverlayData does.
        var temp = new Texture2D(array.width, array.height, TextureFormat.RGBA32, true, linear);
        temp.SetPixels(emptyColor);
        temp.Apply(true);
        // CopyTexture copies raw data without format conversion, so the RGBA32 temporary is
        // block-compressed first when the array is DXT.
        if (array.format == TextureFormat.DXT1 || array.format == TextureFormat.DXT5)
        {
            temp.Compress(true);
        }
        for (int m = 0; m < temp.mipmapCount; m++)
        {
            UnityEngine.Graphics.CopyTexture(temp, 0, m, array, layer, m);
        }
        return;
    }
    Texture2D tmp = null;
    // A readable texture is used as is; otherwise its pixels are pulled back from the GPU.
    if (tex.isReadable)
    {
        tmp = tex;
    }
    else
    {
        tmp = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, tex.mipmapCount > 1, linear);
        RenderTexture rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32, linear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB);
        // ReadPixels copies from whichever render texture is active, so after the Blit, rt is made
        // active, the previous target is restored, and the temporary is released.
        UnityEngine.Graphics.Blit(tex, rt);
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = rt;
        tmp.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        tmp.Apply(true);
        RenderTexture.active = prevActive;
        RenderTexture.ReleaseTemporary(rt);
    }

    // Sizes differ: each array pixel samples the source bilinearly at normalized coordinates; with
    // a 512-wide array, column 256 samples the source at u = 0.5 whatever its own width.
    if (array.width != tmp.width || array.height != tmp.height)
    {
        Color[] texScalled = new Color[array.width * array.height];
        for (float x = 0; x < array.width; x++)
        {
            for (float y = 0; y < array.height; y++)
            {
                // The row-major index x + y * width matches the order SetPixels expects; pixel (3,
                // 2) of a 512-wide array lands at 3 + 2 * 512 = 1027.
                texScalled[(int)(x + (y * array.width))] = tmp.GetPixelBilinear(x / array.width, y / array.height);
            }
        }

        tmp = new Texture2D(array.width, array.height, TextureFormat.RGBA32, true, linear);
        tmp.SetPixels(texScalled);
        tmp.Apply(true);
        if (array.format == TextureFormat.DXT1 || array.format == TextureFormat.DXT5)
        {
            tmp.Compress(true);
        }
        for (int m = 0; m < tmp.mipmapCount; m++)
        {
            UnityEngine.Graphics.CopyTexture(tmp, 0, m, array, layer, m);
        }
        return;
    }
    // Same size but a different format: pixels are read one by one into a new RGBA32 texture,
    // which gets mips and compression before the raw copy.
    if (array.format != tmp.format)
    {
        Color[] texScalled = new Color[array.width * array.height];
        for (int x = 0; x < array.width; x++)
        {
            for (int y = 0; y < array.height; y++)
            {
                texScalled[x + (y * array.width)] = tmp.GetPixel(x, y);
            }
        }
        tmp = new Texture2D(array.width, array.height, TextureFormat.RGBA32, true, linear);
        tmp.SetPixels(texScalled);
        tmp.Apply(true);
        if (array.format == TextureFormat.DXT1 || array.format == TextureFormat.DXT5)
        {
            tmp.Compress(true);
        }
        for (int m = 0; m < tmp.mipmapCount; m++)
        {
            UnityEngine.Graphics.CopyTexture(tmp, 0, m, array, layer, m);
        }
        return;
    }
    // Size and format already match, so each mip level of the source is copied straight into the
    // slice.
    for (int m = 0; m < tmp.mipmapCount; m++)
    {
        UnityEngine.Graphics.CopyTexture(tmp, 0, m, array, layer, m);
    }
}
}
}
