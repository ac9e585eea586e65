using System.Linq;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public partial class TurnaroundTests
    {
        /// <summary>The scenario's 'Load Passengers.' out of the plane: the player gets in the shuttle bus, drives it to the
        /// stand's stop, opens its doors until every passenger is down the stairs and in, then drives it to the terminal's
        /// gate and opens them again until all are off. The player is left driving the bus, its doors open at the gate.</summary>
        static void PassengersOut(Character player, Operation operation)
        {
            // Single throws unless exactly one load-out stage is active, so this step must run
            // only while that stage is on.
            var stage = operation.GetActiveStages().OfType<OperationStage_LoadOutPassengers>().Single();
            Assert.NotNull(stage.FlightTask.GetSubtask(Enums.SubtaskType.DriveBusToTerminal)); // stand 1 has bus stops: the scenario sends them by bus
            var bus = IntoBus(player);
            // A tenth of a second a frame while the passengers walk; the finally puts back 0.02
            // even when an assert fails.
            Engine.FrameTime = 0.1f;
            try
            {
                DriveTo(bus, Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>().GetBusArea());
                var intoBus = stage.FlightTask.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount);
                // The count is checked as well as the state, so the bus leaves only once the
                // tablet shows as many in as there are.
                Assert.True(Engine.RunUntil(() => intoBus.State == FlightTask.TaskState.Completed && All(intoBus), 1000)); // every passenger down the stairs into the bus
                DriveTo(bus, Object.FindObjectOfType<PassengerGate>().GetBusArea());
                Assert.True(Engine.RunUntil(() => stage.IsCompleted, 1000)); // all off at the terminal
                // The count off at the terminal must equal the count that got in at the stand.
                Assert.Equal(intoBus.FlightTaskRaw.GetExtraText(), stage.FlightTask.GetSubtask(Enums.SubtaskType.PassengerBusAmount).FlightTaskRaw.GetExtraText());
                Assert.All(stage.FlightTask.SubTasks, t => Assert.Equal(FlightTask.TaskState.Completed, t.State)); // every row of the tablet ticked
            }
            finally { Engine.FrameTime = 0.02f; }
        }

        /// <summary>The player walks to the shuttle bus's driver's door and gets in, unless already driving it.</summary>
        static ShuttleBus IntoBus(Character player)
        {
            var bus = Object.FindObjectOfType<ShuttleBus>();
            var vehicle = bus.GetComponent<JalroRen.Vehicles.VehicleController>();
            // Any driver at all makes it return without the player getting in.
            if (vehicle.HasDriver()) return bus;
            VehiclesTests.GetIn(player, vehicle);
            return bus;
        }

        /// <summary>The scenario's 'Load Passengers.' into the plane: the bus, waiting open at the gate, fills; the player
        /// (back in the bus if it was left) drives it to the stand's stop and opens its doors until all are up the stairs.
        /// The player is left driving the bus, its doors open at the stand's stop.</summary>
        static void PassengersIn(Character player, Operation operation)
        {
            var stage = operation.GetActiveStages().OfType<OperationStage_LoadInPassengers>().Single();
            var fromGate = stage.FlightTask.GetSubtask(Enums.SubtaskType.PassengerBusAmount);
            Engine.FrameTime = 0.1f;
            try
            {
                // No driving is needed for this row: the bus is expected to be standing open at
                // the gate already.
                Assert.True(Engine.RunUntil(() => fromGate.State == FlightTask.TaskState.Completed && All(fromGate), 1000)); // the bus waiting open at the gate fills
                DriveTo(IntoBus(player), Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>().GetBusArea());
                Assert.True(Engine.RunUntil(() => stage.IsCompleted, 1000)); // all up into the plane
                // The count up the stairs must equal the count that boarded at the gate.
                Assert.Equal(fromGate.FlightTaskRaw.GetExtraText(), stage.FlightTask.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount).FlightTaskRaw.GetExtraText());
                Assert.All(stage.FlightTask.SubTasks, t => Assert.Equal(FlightTask.TaskState.Completed, t.State)); // every row of the tablet ticked
            }
            finally { Engine.FrameTime = 0.02f; }
        }
    }
}
