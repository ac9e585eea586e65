/*
 * A ScriptableObject that adds driver and marshall models to the base class's model list, stamping
 * each with its role as it is added, and turns the full list into a lookup from CharacterInfo to
 * prefab.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>The player's character models: the generic ones and those of each role (driver, marshall).</summary>
[CreateAssetMenu(fileName = "PlayerSkinData", menuName = "Game/Player Skin Data")]
public class PlayerSkinData : CharacterSkinData
{
    [field: SerializeField]
    public List<CharacterSkin> DriverCharacters { get; private set; }

    [field: SerializeField]
    public List<CharacterSkin> MarshallCharacters { get; private set; }

    protected override List<CharacterSkin> GetAllCharacters()
    {
        var list = base.GetAllCharacters();
        AddWithRole(list, DriverCharacters, Enums.PlayerCharacter.Driver);
        AddWithRole(list, MarshallCharacters, Enums.PlayerCharacter.Marshall);
        return list;
    }

    private static void AddWithRole(List<CharacterSkin> list, List<CharacterSkin> skins, Enums.PlayerCharacter role)
    {
        // A role list left unset in the inspector adds nothing.
        if (skins == null)
            return;

        foreach (CharacterSkin skin in skins)
        {
            skin.SetRole(role);
            list.Add(skin);
        }
    }

    /// <summary>Fills the dictionary with the model of each role, gender and race.</summary>
    public void FillDictionaryWithAvailableSkins(ref Dictionary<CharacterInfo, GameObject> skins)
    {
        // A null dictionary is replaced by a new one, which ref hands back.
        if (skins == null)
            skins = new Dictionary<CharacterInfo, GameObject>();

        foreach (CharacterSkin skin in GetAllCharacters())
        {
            // The first model met for an info wins: keys already present, then base models, then
            // drivers, then marshalls.
            if (!skins.ContainsKey(skin.info))
                skins.Add(skin.info, skin.prefab);
        }
    }
}
