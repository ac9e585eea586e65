/*
 * Holds one walker's transform, its current target and the index of the field area it roams; Crowd
 * rewrites the target each frame.
 */
using UnityEngine;

namespace JalroRen.Graphics.Simulation
{
public abstract class Person { }
public class MovablePerson : Person
{
    public Vector3 position;
    public Vector3 target;
    public Transform transform;
    public int areaID;

    public MovablePerson(Vector3 position, Vector3 target, Transform transform, int areaID)
    {
        this.position = position; 
        this.target = target;
        this.transform = transform;
        this.areaID = areaID;
    }
};

}
