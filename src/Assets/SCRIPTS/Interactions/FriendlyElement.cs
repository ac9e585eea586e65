/*
 * Unity component that only carries a public string ID field.
 */
using UnityEngine;

public class FriendlyElement : MonoBehaviour
{
    public string ID;
}
