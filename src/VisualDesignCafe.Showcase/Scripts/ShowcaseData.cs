/*
 * An asset listing showcase vehicles with description tags and scale overrides, plus hangar
 * template prefabs keyed by exclusive event type. Data returns the stored array itself, so callers
 * can change its entries.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShowcaseData", menuName = "ScriptableObjects/ShowcaseData")]
public class ShowcaseData : ScriptableObject
{
    [System.Serializable]
    public struct AssetData
    {
        public string vehicleName;
        public string descriptionTag;
        public GameObject vehicle;
        public float scaleOverride;
    }

    [System.Serializable]
    public struct HangarTemplate
    {
        public GameObject templatePrefab;
        public Enums.ExclusiveEvent type;
    }

    [SerializeField] private AssetData[] data;
    [SerializeField] private HangarTemplate[] templates;

    public AssetData[] Data { get => data; }

    /// <summary>
    /// Returns the first template whose type matches. With no match it logs an error, sets prefab
    /// to null and returns false.
    /// </summary>
    public bool TryGetTemplatePrefab(Enums.ExclusiveEvent type, out GameObject prefab)
    {
        foreach (HangarTemplate template in templates)
        {
            if(template.type == type)
            {
                prefab = template.templatePrefab;
                return true;
            }
        }
        
        Debug.LogError("Couldn't find hangar template entry in template data.");
        prefab = null;
        return false;
    }
}
