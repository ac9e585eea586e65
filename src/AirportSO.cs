/*
 * Defines a ScriptableObject asset, created from the asset menu, that holds one airport's name,
 * type, description tag, image and scene references, all set in the Inspector and read-only at
 * runtime.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "AirportSO", menuName = "ScriptableObjects/AirportSO")]
public class AirportSO : ScriptableObject
{
    [field: SerializeField] public string AirportName { get; private set; }
    [field: SerializeField] public EAirportType AirportType { get; private set; }

    [SerializeField] private string descriptionTag;
    public string DescriptionTag => descriptionTag;


    [field: SerializeField] public Sprite Image { get; private set; }

    [field: SerializeField] public AirportSceneReferences airportSceneReferences { get; private set; }
}
