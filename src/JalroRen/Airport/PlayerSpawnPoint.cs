/*
 * Marks a player spawn location and exposes its inspector-set name read-only.
 */
using UnityEngine;

namespace JalroRen.Airport
{
    public class PlayerSpawnPoint : MonoBehaviour
    {
        [SerializeField]private string spawnPointName;

        public string Name => spawnPointName;
    }
}
