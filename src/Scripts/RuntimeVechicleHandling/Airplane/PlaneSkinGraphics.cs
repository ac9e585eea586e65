/*
 * Applies an airline skin to a plane by swapping base color textures on its renderers' materials,
 * and spawns that skin's bollard prefab. In multiplayer, the random skin and the bollard index are
 * chosen only on the server and broadcast by observers RPC, so all peers apply the same choice. In
 * single-player they are applied locally. Choosing by airline name falls back to a random skin
 * when the name is "Random", empty, or unknown. Bollards are set on every skin application, even
 * when the skin name matches the current one.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

public class PlaneSkinGraphics : NetworkBehaviour
{
    /// <summary>
    /// Used as the key for SkinManager skin and bollard lookups.
    /// </summary>
    [SerializeField] private string planeName;
    /// <summary>
    /// Compared against the new skin's name so an unchanged skin skips texture work.
    /// </summary>
    [SerializeField] private string currentSkinName;

    [Space]
    [SerializeField] private Plane plane;
    [SerializeField] private Transform bollardPointsContainer;

    /// <summary>
    /// If this is empty when a skin is applied, it is filled from all child renderers.
    /// </summary>
    [SerializeField] private Renderer[] renderers;

    [Header("Test: ")]
    [SerializeField] private string testSkinToSet;

    public string GetPlaneName()
    {
        return planeName;
    }

    public string GetCurrentSkinName()
    {
        return currentSkinName;
    }

    /// <summary>
    /// On a multiplayer client that is not the server this returns, so the fallback paths in
    /// SetSkin(string) do nothing there.
    /// </summary>
    public void SetRandomSkin()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (!IsServer)
            {
                return;
            }
            
            PlaneSkin skin = SkinManager.instance.GetRandomSelectedSkin(planeName, JalroRen.Scenarios.ScenarioSystem.GetInstance().GetAirportSceneReferences().GetAirportType());

            ObserverRpcSetSkin(skin.airlineName);
            return;
        }

        PlaneSkin localSkin = SkinManager.instance.GetRandomSelectedSkin(planeName, JalroRen.Scenarios.ScenarioSystem.GetInstance().GetAirportSceneReferences().GetAirportType());
        
        SetSkin(localSkin.airlineName);
    }

    [ObserversRpc]
    private void ObserverRpcSetSkin(string airlineName)
    {
        SetSkin(airlineName);
    }

    public void SetSkin(string airlineName)
    {
        if (airlineName == "Random" || airlineName == "")
        {
            SetRandomSkin();
            return;
        }

        // Reached both locally and from the observers RPC, so every peer resolves the airline name
        // on its own.
        PlaneSkin skin = SkinManager.instance.GetSkinByAirline(airlineName, planeName);

        if (skin == null)
        {
            SetRandomSkin();
            return;
        }

        SetSkin(skin);
    }

    /// <summary>
    /// SetBollards runs before the same-skin check. Each call therefore places bollards again, even
    /// for a repeated skin.
    /// </summary>
    public void SetSkin(PlaneSkin skin)
    {
        SetBollards(skin);

        if (skin.skinName == currentSkinName)
        {
            return;
        }

        if (renderers.Length == 0)
        {
            UpdateRenderers();
        }

        foreach (Renderer renderer in renderers)
        {
            SetTextures(renderer, skin);
        }

        currentSkinName = skin.skinName;
    }

    /// <summary>
    /// Each material slot gets a new Material copy. Every texture whose name equals the copy's name
    /// is written into _BaseColorMap. The copies are only assigned back if at least one texture
    /// matched.
    /// </summary>
    private void SetTextures(Renderer renderer, PlaneSkin skin)
    {
        if (renderer == null)
        {
            return;
        }

        Material[] sharedMaterials = renderer.sharedMaterials;

        Material[] materials = new Material[sharedMaterials.Length];

        if(sharedMaterials == null || sharedMaterials.Length == 0)
        {
            return;
        }

        bool changed = false;

        for (int i = 0; i < sharedMaterials.Length; i++)
        {
            Material sharedMaterial = new Material(sharedMaterials[i]);

            for (int j = 0; j < skin.textures2D.Count; j++)
            {
                if (sharedMaterial != null && sharedMaterial.name == skin.textures2D[j].name)
                {
                    sharedMaterial.SetTexture("_BaseColorMap", skin.textures2D[j]);

                    changed = true;
                }
            }

            materials[i] = sharedMaterial;
        }

        if (changed)
        {
            renderer.sharedMaterials = materials;
        }
    }

    /// <summary>
    /// Random.Range with integers excludes the upper bound. For example, three entries give an
    /// index from 0 to 2. On a multiplayer client that is not the server this returns, and the
    /// bollards arrive through the server's RPC instead.
    /// </summary>
    public void SetBollards(PlaneSkin skin)
    {
        if(!bollardPointsContainer)
        {
            return;
        }

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (!IsServer)
            {
                return;
            }
            
            int index = skin.bollardPrefabIndexes[Random.Range(0, skin.bollardPrefabIndexes.Length)];
            ObserverRpcSetBollards(index);
            return;
        }
        
        int localIndex = skin.bollardPrefabIndexes[Random.Range(0, skin.bollardPrefabIndexes.Length)];
        SetBollardsInternal(localIndex);
    }

    [ObserversRpc]
    private void ObserverRpcSetBollards(int index)
    {
        SetBollardsInternal(index);
    }

    /// <summary>
    /// The prefab is created as a child of the container and then snapped to zero local offset.
    /// Every BollardPlace inside it is pointed at this plane, and the whole set is registered with
    /// the plane.
    /// </summary>
    private void SetBollardsInternal(int index)
    {
        GameObject bollardsContainer = Instantiate(SkinManager.instance.GetBollards(index, planeName), bollardPointsContainer.position, bollardPointsContainer.rotation, bollardPointsContainer);
        bollardsContainer.transform.localPosition = Vector3.zero;

        BollardPlace[] bollardPlaces = bollardsContainer.GetComponentsInChildren<BollardPlace>();

        foreach (BollardPlace bp in bollardPlaces)
        {
            bp.Plane = plane;
        }

        plane.SetBollardPoints(bollardPlaces);
    }

    [ContextMenu("UpdateRenderers")]
    public void UpdateRenderers()
    {
        renderers = GetComponentsInChildren<Renderer>();
    }

    /// <summary>
    /// Applies testSkinToSet through the airline-name path, so an empty value falls back to a
    /// random skin.
    /// </summary>
    [ContextMenu("SetSkinTest")]
    public void SetSkin_Test()
    {
        SetSkin(testSkinToSet);
    }
}
