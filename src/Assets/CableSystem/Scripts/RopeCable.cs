/*
 * Reports a cable collision to the scenario system as the stage event that matches the rope's
 * type. Initialize must run first to set the type and the container that supplies the plane.
 */
using JalroRen.Scenarios;
using UnityEngine;

public class RopeCable : MonoBehaviour
{
    private Enums.RopeType ropeType;
    private IRopeContainer ropeContainer;

    public void Initialize(Enums.RopeType ropeType, IRopeContainer ropeContainer)
    {
        this.ropeContainer = ropeContainer;
        this.ropeType = ropeType;
    }

    public void SendCollisionEvent()
    {
        Plane plane = ropeContainer.GetPlane();

        // Nothing is sent when the container has no plane.
        if (plane == null)
            return;

        // Rope types other than the three listed send nothing.
        switch (ropeType)
        {
            case Enums.RopeType.GPU_Rope:
                ScenarioSystem.GetInstance().SendEvent(plane, Enums.OperationStage.GPURope_Collision, null);
                break;

            case Enums.RopeType.Fuel_Rope:
                ScenarioSystem.GetInstance().SendEvent(plane, Enums.OperationStage.Fuel_RopeCollision, null);
                break;

            case Enums.RopeType.Grounding_Rope:
                ScenarioSystem.GetInstance().SendEvent(plane, Enums.OperationStage.Fuel_GroundingRopeCollision, null);
                break;
        }
    }
}
