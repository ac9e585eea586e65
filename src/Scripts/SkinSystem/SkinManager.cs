/*
 * Keeps a list of plane skins built from folders on disk. UpdateSkins scans either the default
 * skins folder or a Community/PlaneSkins folder two levels above the streaming assets path, and
 * AddSkin and UpdateSkin parse each folder's TextData.txt into a PlaneSkin. Textures for
 * non-default skins load from a cached compressed .air file when one exists, otherwise they are
 * decoded from PNG, compressed and written to that cache. Lookups select skins by name, airline,
 * plane and airport, and random picks fall back from selected skins to default skins. Each skin's
 * selection flag is read from PlayerPrefs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first SkinManager to wake, while later instances destroy their own GameObject.
    /// </summary>
    public static SkinManager instance;

    [Header("Data:")]
    [SerializeField] private List<DefaultSkinData> defaultSkinsDatas = new List<DefaultSkinData>();

    /// <summary>
    /// All loaded skins of every type, and UpdateSkins replaces the entries of one type at a time.
    /// </summary>
    [SerializeField] private List<PlaneSkin> planeSkins = new List<PlaneSkin> { };

    /// <summary>
    /// A relative path, so Directory calls resolve it against the process's current directory.
    /// </summary>
    private string defaultSkinsFolderPath = @"Assets/Data/Skins/Default";
    private string playerSkinsFolderPath;
    /// <summary>
    /// Once set, later UpdateSkins calls for player skins return at once, so player folders are
    /// read only once per manager.
    /// </summary>
    bool skinsUpdated_Player = false;

    public List<PlaneSkin> GetPlaneSkins()
    {
        return planeSkins;
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;

        } else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Matches on airlineName, not skinName, and returns the first match or null.
    /// </summary>
    public PlaneSkin GetPlaneSkin(string skinName)
    {
        foreach (var item in planeSkins)
        {
            if (item.airlineName.Equals(skinName))
                return item;
        }

        return null;
    }

    public List<PlaneSkin> GetPlaneSkins(string planeName)
    {
        List<PlaneSkin> planeSkins = new List<PlaneSkin> { };

        foreach (var item in this.planeSkins)
        {
            if (item.planeName.Equals(planeName))
                planeSkins.Add(item);
        }

        return planeSkins;
    }

    /// <summary>
    /// Substring match: a template named Jet also matches JetXL, and the first template in list
    /// order wins.
    /// </summary>
    private DefaultSkinData GetTemplateSkinData(string planeName)
    {
        foreach (var item in defaultSkinsDatas)
        {
            if (planeName.Contains(item.planeName))
                return item;
        }

        return null;
    }

    public void UpdateSkins(Enums.PlaneSkinType skinType)
    {
        if (skinType == Enums.PlaneSkinType.Player && skinsUpdated_Player == true)
        {
            return;
        }

        List<string> paths = new List<string> { };

        switch (skinType)
        {
            case Enums.PlaneSkinType.Default:
                paths = Directory.GetDirectories(defaultSkinsFolderPath, "*").ToList();
                break;
            case Enums.PlaneSkinType.Player:
                string projectDataPath = Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, @"..\..\")); //Root/Application/Build dir... 
                // Player skins are read from Community/PlaneSkins two directories above the
                // streaming assets folder.
                playerSkinsFolderPath = Path.Combine(projectDataPath, @"Community", "PlaneSkins");
                paths = Directory.GetDirectories(playerSkinsFolderPath, "*").ToList();
                break;
        }

        // Removing this type first makes a rescan replace its skins instead of duplicating them,
        // and for Subscribed no paths are collected, so that type is only cleared.
        planeSkins.RemoveAll(x => x.skinType == skinType);

        foreach (var path in paths)
        {
            try
            {
                var navigation = Directory.GetFiles(path, "*");
                foreach (var fileName in navigation)
                {
                    // AddSkin runs once per file whose name contains TextData and that is not a
                    // .meta file, and any repeats are dropped by the duplicate check in
                    // UpdateSkin.
                    if (fileName.Contains("TextData") && !fileName.Contains(".meta"))
                    {
                        AddSkin(path, skinType);
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failure in one folder, such as a missing key or a bad number in TextData.txt,
                // skips only that folder.
                Debug.Log("SkinManager: Cant find navigation file; " + e);
            }
        }

        if (skinType == Enums.PlaneSkinType.Player)
            skinsUpdated_Player = true;
    }

    public void AddSkin(string folderPath, Enums.PlaneSkinType skinType)
    {
        PlaneSkin skin = UpdateSkin(folderPath, skinType);
        // UpdateSkin returns null for a skin whose name and plane pair is already loaded.
        if (skin == null || planeSkins.Contains(skin)) return;

        planeSkins.Add(skin);
    }

    private PlaneSkin UpdateSkin(string folderPath, Enums.PlaneSkinType skinType)
    {
        // Each line is Key|Value: lines without a separator are skipped, and text after a second
        // separator is ignored.
        string[] lines = File.ReadAllLines(Path.Combine(folderPath, "TextData.txt"));

        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        for (int i = 0; i < lines.Length; i++)
        {
            string[] texts = lines[i].Split('|');
            if (texts.Length < 2)
                continue;
            // Dictionary.Add throws on a repeated key, so a duplicate key fails the whole skin.
            dictionary.Add(texts[0], texts[1]);
        }

        PlaneSkin planeSkin = new PlaneSkin();

        // All seven keys read here and below are required, and a missing one throws
        // KeyNotFoundException.
        planeSkin.skinName = dictionary["SkinName"];
        planeSkin.description = dictionary["Description"];
        planeSkin.planeName = dictionary["PlaneName"];
        planeSkin.airlineName = dictionary["AirlineName"];
        planeSkin.airlinePrefix = dictionary["AirlinePrefix"];
        planeSkin.skinType = skinType;
        planeSkin.folderPath = folderPath;

        // Checked before any texture is loaded and across all skin types, so a name and plane pair
        // loads only once.
        if (SkinAlreadyAdded(planeSkin.skinName, planeSkin.planeName))
            return null;

        // The key is the names and type plus Selected: with no stored value the default 1 selects
        // the skin, and only a stored 0 or below deselects it.
        int bollardsCheck = PlayerPrefs.GetInt(planeSkin.skinName + planeSkin.planeName + planeSkin.airlineName + planeSkin.skinType.ToString() + "Selected", 1);
        if (bollardsCheck > 0)
        {
            planeSkin.selected = true;
        } else
            planeSkin.selected = false;

        // Semicolon-separated integers, where int.Parse throws on any non-number, including an
        // empty entry.
        var data = dictionary["BollardsIndexes"].Split(";");
        planeSkin.bollardPrefabIndexes = new int[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            planeSkin.bollardPrefabIndexes[i] = int.Parse(data[i]);
        }

        List<string> airportsNames = dictionary["Airports"].Split(";").ToList();
        planeSkin.airports = new List<EAirportType>();
        // Keeps only names that exactly match an EAirportType member, in enum order, and ignores
        // unknown names.
        foreach (EAirportType value in (EAirportType[])System.Enum.GetValues(typeof(EAirportType)))
        {
            if (airportsNames.Contains(value.ToString()))
                planeSkin.airports.Add(value);
        }

        planeSkin.textures2D = UpdateSkinTextures2D(planeSkin);

        return planeSkin;
    }

    /// <summary>
    /// Builds textures only for non-default skins, so default skins get an empty list.
    /// </summary>
    private List<Texture2D> UpdateSkinTextures2D(PlaneSkin planeSkin)
    {
        List<string> textureNameByModel = new List<string> { };

        List<Texture2D> textureTemplate = new List<Texture2D> { };

        foreach (var item in defaultSkinsDatas)
        {
            // Uses the last DefaultSkinData whose planeName matches exactly, unlike
            // GetTemplateSkinData, and its texture names decide which files are loaded.
            if (item.planeName == planeSkin.planeName)
                textureTemplate = item.textures2D;
        }

        List<Texture2D> textures2D = new List<Texture2D>(textureNameByModel.Count);


        foreach (var textureTemplateName in textureTemplate)
        {
            string textureFilePath = Path.Combine(planeSkin.folderPath, textureTemplateName.name + ".png");
            string aFilePath = Path.Combine(planeSkin.folderPath, textureTemplateName.name + ".air");

            if (planeSkin.skinType != Enums.PlaneSkinType.Default)
            {
                Texture2D texture;

                int blockSize = 256;

                if (File.Exists(aFilePath))
                {
                    byte[] bytesA = File.ReadAllBytes(aFilePath);

                    // The cache's last byte holds the width divided by 256, so a trailing 8 gives
                    // a 2048×2048 texture.
                    var textureSize = bytesA[bytesA.Length - 1] * blockSize;

                    // Strips that size byte so only raw DXT5 data is loaded.
                    System.Array.Resize(ref bytesA, bytesA.Length - 1);

                    texture = new Texture2D(textureSize, textureSize, TextureFormat.DXT5, false);
                    texture.LoadRawTextureData(bytesA);
                }
                else
                {
                    // LoadImage resizes the texture to the PNG's own size.
                    texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                    texture.LoadImage(System.IO.File.ReadAllBytes(textureFilePath));

                    // Compresses in memory so the raw bytes written below can be loaded directly
                    // next time.
                    texture.Compress(false);

                    var bytes = texture.GetRawTextureData();

                    // Only the width is stored, so the cache assumes a square texture whose width
                    // is a multiple of 256, and a 2048 width stores 8.
                    byte sizeByte = (byte)(texture.width / blockSize);

                    System.Array.Resize(ref bytes, bytes.Length + 1);
                    bytes[bytes.Length - 1] = sizeByte;

                    File.WriteAllBytes(aFilePath, bytes);
                }

                texture.name = textureTemplateName.name;
                // Uploads to the GPU and releases the CPU copy, so scripts cannot read the texture
                // afterwards.
                texture.Apply(false, true);
                
                textures2D.Add(texture);
            }
        }

        return textures2D;
    }

    /// <summary>
    /// Deletes every file in the skin's folder whose path contains .air, then rebuilds, so every
    /// texture is recompressed from PNG.
    /// </summary>
    public void RefreshSkinTextures2D(PlaneSkin skin)
    {
        if (skin.skinType == Enums.PlaneSkinType.Default)
            return;

        skin.textures2D.Clear();

        foreach (string dirPath in Directory.GetFiles(skin.folderPath))
        {
            if (dirPath.Contains(".air"))
                File.Delete(dirPath);
        }

        skin.textures2D = UpdateSkinTextures2D(skin);
    }

    /// <summary>
    /// The index is 1-based and is decremented, so 0 or any value past the list maps to the first
    /// prefab, and index 3 with two prefabs returns the first.
    /// </summary>
    public GameObject GetBollards(int index, string planeName)
    {
        List<GameObject> bollardPrefabs = GetTemplateSkinData(planeName).bollardPrefabs;
        index--;

        if (index >= bollardPrefabs.Count || index < 0)
        {
            index = 0;
        }

        return bollardPrefabs[index];
    }

    /// <summary>
    /// Returns the first skin matching both names, or null with an error log.
    /// </summary>
    public PlaneSkin GetSkin(string skinName, string planeName)
    {
        foreach (var skin in planeSkins)
        {
            if (skin.skinName == skinName && skin.planeName == planeName)
                return skin;
        }

        Debug.LogError("Can't find a skin with name - " + skinName + " for plane " + planeName);
        return null;
    }

    public PlaneSkin GetSkinByAirline(string airlineName, string planeName)
    {
        foreach (var skin in planeSkins)
        {
            if (skin.airlineName == airlineName && skin.planeName == planeName)
                return skin;
        }

        Debug.LogError("Can't find a skin with airline name - " + airlineName + " for plane " + planeName);
        return null;
    }

    /// <summary>
    /// Picks uniformly among selected skins for this plane that list the airport, and when none
    /// qualify it falls back to GetRandomDefaultSkin, which may also return null.
    /// </summary>
    public PlaneSkin GetRandomSelectedSkin(string planeName, EAirportType airportType)
    {
        List<PlaneSkin> selectedSkins = new List<PlaneSkin>();

        foreach (var skin in planeSkins)
        {
            if (skin.planeName == planeName && skin.selected && skin.airports.Contains(airportType))
                selectedSkins.Add(skin);
        }

        if (selectedSkins.Count > 0)
            return selectedSkins[Random.Range(0, selectedSkins.Count)];

        Debug.LogError("Can't find SELECTED skins for plane " + planeName);
        return GetRandomDefaultSkin(planeName);
    }

    /// <summary>
    /// Ignores selection and airports and considers only default-type skins for the plane.
    /// </summary>
    public PlaneSkin GetRandomDefaultSkin(string planeName)
    {
        List<PlaneSkin> defaultSkins = new List<PlaneSkin>();
        foreach (var skin in planeSkins)
        {
            if (skin.planeName == planeName && skin.skinType == Enums.PlaneSkinType.Default)
                defaultSkins.Add(skin);
        }

        if (defaultSkins.Count > 0)
            return defaultSkins[Random.Range(0, defaultSkins.Count)];

        Debug.LogError("Can't find DEFAULT skins for plane " + planeName);
        return null;
    }

    /// <summary>
    /// A skin is identified by its skin name and plane name together, whatever its type.
    /// </summary>
    public bool SkinAlreadyAdded(string skinName, string planeName)
    {
        foreach (var skin in planeSkins)
        {
            if (skin.skinName == skinName && skin.planeName == planeName)
                return true;
        }

        return false;
    }
    
    #region Editor

    /// <summary>
    /// Context-menu entries that run the loaders from the Inspector.
    /// </summary>
    [ContextMenu("UpdateSkins_Default")]
    void UpdateSkins_Default()
    {
        UpdateSkins(Enums.PlaneSkinType.Default);
    }

    [ContextMenu("UpdateSkins_Player")]
    void UpdateSkins_Player()
    {
        UpdateSkins(Enums.PlaneSkinType.Player);
    }

    [ContextMenu("UpdateSkins_Subscribed")]
    void UpdateSkins_Subscribed()
    {
        UpdateSkins(Enums.PlaneSkinType.Subscribed);
    }

    /// <summary>
    /// Loads textures only for skins that have none yet.
    /// </summary>
    [ContextMenu("UpdateTextures_Test")]
    void UpdateTextures_Test()
    {
        foreach (var skin in planeSkins)
        {
            if (skin.textures2D == null || skin.textures2D.Count == 0)
                skin.textures2D = UpdateSkinTextures2D(skin);
        }
    }

    #endregion

    /// <summary>
    /// Per-plane template: the names in textures2D list the files a skin folder must provide, and
    /// GetBollards indexes bollardPrefabs.
    /// </summary>
    [System.Serializable]
    public class DefaultSkinData
    {
        public string planeName;
        public string defaultSkinName;
        public List<Texture2D> textures2D = new List<Texture2D>();
        public List<GameObject> bollardPrefabs = new List<GameObject>();
    }
}

/// <summary>
/// One loaded skin as parsed from its TextData.txt, with selected overwritten from PlayerPrefs on
/// load.
/// </summary>
[System.Serializable]
public class PlaneSkin
{
    public string skinName;
    public string description;

    public string planeName;
    public string airlineName;
    public string airlinePrefix;

    public Enums.PlaneSkinType skinType;
    public List<Texture2D> textures2D;

    public int[] bollardPrefabIndexes;

    public List<EAirportType> airports;

    public string folderPath;
    public Sprite previewSprite;

    public bool selected = true;
}
