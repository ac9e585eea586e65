using System.Linq;
using JalroRen.Scenarios;
using JalroRen.Vehicles;
using UnityEngine;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    public partial class TurnaroundTests
    {
        /// <summary>Exploration (group D): the arrival, the stages before ours done by force with what they leave, then our routines.</summary>
        [Fact]
        public void ExploreD()
        {
            var player = Arrival();
            var operation = ScenarioSystem.operations[0];
            var plane = operation.Plane;
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            void SkipTo<T>()
            {
                for (int i = 0; i < 10 && !operation.GetActiveStages().OfType<T>().Any(); i++)
                {
                    Engine.RunUntil(() => operation.GetActiveStages().Any(), 300);
                    var s = operation.GetActiveStages().First(st => !(st is OperationStage_ConnectCatering));
                    if (s is OperationStage_PlaceCones) // the cones at the plane's places, the chocks at its wheels
                    {
                        foreach (var (place, cone) in plane.AllBollardPlaces.Zip(spot.GetBollards()))
                        {
                            cone.SetOrigin(false);
                            cone.transform.position = place.transform.position;
                            place.Bollard = cone;
                            place.IsPlaced = true;
                        }
                        plane.SpawnChocksClientRpc(spot.GetChocksBox());
                    }
                    if (s is OperationStage_ConnectGPU) // the GPU's engine and DC output on, its cable plugged into the plane
                    {
                        EquipmentTests.PlugGpu(player, plane, Object.FindObjectOfType<GPU>());
                        Assert.True(plane.GPUConnected.Value);
                    }
                    if (s is OperationStage_ConnectStairs) // the stairs at the front door, the door open
                    {
                        var stairs = Object.FindObjectOfType<StairsCar>();
                        stairs.transform.position = plane.GetConnectionPoint(Enums.AreaObject.StairsPlaneConnection);
                        plane.StartStairsCheck();
                        Engine.RunFrames(2);
                        stairs.ToggleStopPipesServerRpc();
                        Engine.RunFrames(60);
                        stairs.TryConnectToPlane();
                        Use(Get(plane.GetDoor(Enums.DoorPlace.LeftFront), "interaction"), player);
                        Engine.RunFrames(60);
                        Assert.True(plane.StairsConnected.Value);
                    }
                    System.Console.WriteLine("skip " + s.ID + " " + s.GetType().Name);
                    if (!s.IsCompleted) s.Complete();
                    Engine.RunFrames(2);
                }
            }
            SkipTo<OperationStage_Fuel>();
            Refuel(player, operation);
            Catering(player, operation);
            SkipTo<OperationStage_DisconnectStairs>();
            DisconnectStairs(player, operation);
            SkipTo<OperationStage_DisconnectGPU>();
            DisconnectGpu(player, operation);
            TakeCones(player, operation);
            Assert.True(Engine.RunUntil(() => operation.GetActiveStages().OfType<OperationStage_Walkaround>().Any(), 300));
        }
    }
}
