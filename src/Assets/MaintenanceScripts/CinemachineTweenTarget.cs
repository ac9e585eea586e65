/*
 * Tags a transform with an integer ID that blend tracks match against path points; Randomize picks
 * one from 0 to 999998.
 */
using UnityEngine;

public class CinemachineTweenTarget : MonoBehaviour
{
    [SerializeField]
    private int id;
    public int ID { get { return id; } }

    public void Randomize()
    {
        id = Random.Range(0, 999999);
    }
}
