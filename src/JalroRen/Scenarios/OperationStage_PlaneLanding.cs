/*
 * Moves the plane along a runway's landing path and finishes the stage when the Complete callback
 * passed with that path fires. At start the plane is also teleported to the runway spawn point,
 * and the parking spot is given the plane. In multiplayer, completion is sent as Checkpoint1 and
 * the client handler runs CompleteInternal. In single player, CompleteInternal runs directly.
 */
using FishNet;
using FishNet.Object;
using JalroRen.Airport;
using JalroRen.UI;
using UnityEngine;

namespace JalroRen.Scenarios
{
	public class OperationStage_PlaneLanding : OperationStage
	{
		LandingRunway runway;
		ParkingSpot parkingSpot;

		public OperationStage_PlaneLanding(string name, Operation operation, LandingRunway runway, FlightTask flightTask, ParkingSpot parkingSpot) : base(name, operation, flightTask)
		{
			this.runway = runway;
			
			this.parkingSpot = parkingSpot;
		}

		[Server]
		protected override void ServerStartStage()
		{
			// The stage starts only when a server is active; otherwise a warning is logged through
			// the network manager, or through Unity's Debug if no manager exists.
			if(!InstanceFinder.IsServer)
			{
				if(InstanceFinder.NetworkManager != null)
				{
					InstanceFinder.NetworkManager.LogWarning("Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off");
				}
				else
				{
					Debug.LogWarning("Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off");
				}
			}
			else
			{
				StartStageInternal();
			}
		}

		protected override void StartStageInternal()
		{
			base.StartStageInternal();

			Operation.Plane.SetNewDestination(runway.LandingPath, false, () => Complete());
			// Subscribes the landing rotation RPC to the plane's update event for the rest of the
			// landing.
			Operation.Plane.OnUpdate += Operation.Plane.SetLandingRotationClientRpc;

			Operation.Plane.TeleportPlane(runway.PlaneSpawnPoint.transform.position);

			parkingSpot.SetPlane(Operation.Plane);
		}

		public override void Complete()
		{
			if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
			{
				ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1);
			}
			else
			{
				CompleteInternal();
			}
		}

		private void CompleteInternal()
		{
			Operation.Plane.SetFlaskSecondStageClientRpc();

			// FlightTask may be null for this stage, so it is completed only when present; the
			// base completion always runs.
			if (FlightTask != null)
			{
				FlightTask.Complete();
			}
			base.Complete();
		}

		protected override void SetupCheckpointActions()
		{
			base.SetupCheckpointActions();

			if(InstanceFinder.IsClient)
			{
				// Ties Checkpoint1 to local completion so clients finish the landing when the
				// server reports it.
				observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientCompleteMultiplayer);
			}
		}

		[Client]
		private void ClientCompleteMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
		{
			// Completes only on an active client; otherwise it logs the same style of warning as
			// the server start.
			if(!InstanceFinder.IsClient)
			{
				if(InstanceFinder.NetworkManager != null)
				{
					InstanceFinder.NetworkManager.LogWarning("Cannot complete action because client is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off.");
				}
				else
				{
					Debug.LogWarning("Cannot complete action because client is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off.");
				}
			}
			else
			{
				CompleteInternal();
			}
		}
	}
}
