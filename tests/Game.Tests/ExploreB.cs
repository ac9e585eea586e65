using System.Linq;
using JalroRen.Scenarios;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public partial class TurnaroundTests
    {
        /// <summary>Exploration (group B): the stages before 18 and between 18 and 25 are skipped by force.</summary>
        [Fact]
        public void ExploreB()
        {
            var player = Arrival();
            var operation = ScenarioSystem.operations[0];
            var plane = operation.Plane;
            Tap("<Keyboard>/m"); // out of marshall mode
            Engine.RunFrames(2);
            void SkipUntil<T>()
            {
                for (int i = 0; i < 100 && !operation.GetActiveStages().OfType<T>().Any(); i++)
                {
                    foreach (var s in operation.GetActiveStages().Where(s => s is not OperationStage_LoadOutPassengers && s is not OperationStage_LoadInPassengers))
                    {
                        System.Console.WriteLine("skip " + s.ID + " " + s.GetType().Name + " " + s.Name);
                        if (s is OperationStage_ConnectStairs) ConnectStairsQuick(player, plane);
                        s.Complete();
                    }
                    Engine.RunFrames(2);
                }
                Assert.True(operation.GetActiveStages().OfType<T>().Any());
            }
            SkipUntil<OperationStage_LoadOutPassengers>();
            var passengerTypeOut = SceneWiring.Get(operation.GetActiveStages().OfType<OperationStage_LoadOutPassengers>().Single(), "passengerType");
            System.Console.WriteLine("out type " + passengerTypeOut);
            PassengersOut(player, operation);
            Tap("<Keyboard>/e"); // out of the bus for the other stages
            Engine.RunFrames(5);
            System.Console.WriteLine("driver " + Object.FindObjectOfType<ShuttleBus>().GetComponent<JalroRen.Vehicles.VehicleController>().HasDriver() + " doors " + Object.FindObjectOfType<ShuttleBus>().HasOpenedDoors());
            SkipUntil<OperationStage_LoadInPassengers>();
            System.Console.WriteLine("in type " + SceneWiring.Get(operation.GetActiveStages().OfType<OperationStage_LoadInPassengers>().Single(), "passengerType"));
            PassengersIn(player, operation);
        }

        static void ConnectStairsQuick(Character player, Plane plane)
        {
            var stairs = Object.FindObjectOfType<JalroRen.Vehicles.StairsCar>();
            stairs.transform.position = plane.GetConnectionPoint(Enums.AreaObject.StairsPlaneConnection); // driven to the door
            Engine.RunFrames(2);
            stairs.ToggleStopPipesServerRpc();
            Engine.RunFrames(60);
            stairs.TryConnectToPlane();
            Assert.True(((Interactable)SceneWiring.Get(plane.GetDoor(Enums.DoorPlace.LeftFront), "interaction")).InteractSingleplayer(player, Enums.Interaction.First)); // the door opened
            Engine.RunFrames(60);
        }
    }
}
