/*
 * Holds a designer-authored list of character skins, each pairing a prefab with gender, race and
 * role info; GetRandom draws prefabs from a copy of that list and GetDefault returns the first
 * entry's prefab.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerSkinData", menuName = "Game/Character Skin Data")]
public class CharacterSkinData : ScriptableObject
{
    [field: SerializeField]
    public List<CharacterSkin> GenericCharacters { get; private set; }

    /// <summary>
    /// Returns a new list so GetRandom can remove picks without altering the serialized
    /// GenericCharacters.
    /// </summary>
    protected virtual List<CharacterSkin> GetAllCharacters()
    {
        var list = new List<CharacterSkin>();
        list.AddRange(GenericCharacters);
        return list;
    }

    /// <summary>
    /// Gets the amount of random character models.
    /// </summary>
    /// <param name="canRepeat"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public GameObject[] GetRandom(bool canRepeat, int count)
    {
        var objs = new GameObject[count];
        var list = GetAllCharacters();
        for (int i = 0; i < count; i++)
        {
            var index = Random.Range(0, list.Count);
            objs[i] = list[index].prefab;
            // Without repeats each pick is removed, so count must not exceed the skin count: with
            // 3 skins and count 4, the fourth pick indexes an empty list.
            if (!canRepeat)
            {
                list.RemoveAt(index);
            }
        }
        return objs;
    }

    public GameObject GetDefault()
    {
        // Needs at least one generic skin.
        return GenericCharacters[0].prefab;
    }


    [System.Serializable]
    public class CharacterSkin
    {
        public CharacterInfo info;
        public GameObject prefab;

        public void SetRole(Enums.PlayerCharacter role)
        {
            // info is a struct field on a class instance, so this assignment changes the stored
            // value in place.
            info.role = role;
        }
    }

    [System.Serializable]
    public struct CharacterInfo
    {
        /// <summary>
        /// Hidden from the inspector because SetRole assigns it in code.
        /// </summary>
        [HideInInspector]
        public Enums.PlayerCharacter role;

        public Enums.CharacterGender gender;
        public Enums.CharacterRace race;
    }
}
