/*
 * Counts the empty cargos on the plane of the scenario operation at operationID and compares that
 * count with cargoCount using the chosen operation. Any exception, such as a missing operation or
 * a null cargo list, makes the check false.
 */
using JalroRen.MathSpace;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalroRen.Conditions
{
    public class Condition_CargoUnloaded : Condition
    {
        [SerializeField] private int operationID;
        [SerializeField] private CompareOperation operation;
        [SerializeField] private int cargoCount = 1;

        public override bool Check()
        {
            try
            {
                var cargos = Scenarios.ScenarioSystem.operations[operationID]?.Plane.Cargos;

                var count = 0;
                foreach (var cargo in cargos)
                {
                    if (cargo.IsEmpty)
                        count++;
                }
                
                return Math.CompareInts(count, cargoCount, operation);
            }
            catch { return false; }
        }
    }
}
