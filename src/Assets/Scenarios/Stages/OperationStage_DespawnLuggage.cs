/*
 * Stage that despawns the luggage of every cargo on the plane and completes at once when started.
 */
using JalroRen.Scenarios;
using UnityEngine;

public class OperationStage_DespawnLuggage : OperationStage
{

    public OperationStage_DespawnLuggage(string name, Operation operation) : base(name, operation) { }

    protected override void StartStageInternal()
    {
        base.StartStageInternal();

        foreach (Cargo cargo in Operation.Plane.Cargos)
            cargo.DespawnLuggages();

        Complete();
    }


}
