/*
 * Runs the walkaround stage of an operation: it starts the plane's walkaround, counts checked
 * items, random events that occurred and events that were managed, shows those counts on three
 * subtasks, and turns them into a score. ReceiveEvent routes each incoming walkaround event either
 * to a counter update or to finishing. Taking a pickable item and finishing both branch on
 * multiplayer. Single player acts at once. In multiplayer a checkpoint is sent; its server handler
 * forwards it, and its client handler performs the despawn or the final confirmation.
 */
using System;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;
using FlightTask = JalroRen.UI.FlightTask;

namespace JalroRen.Scenarios
{
	public class OperationStage_Walkaround : OperationStage
	{
		private FlightTask subTask_checkPlane;
		private FlightTask subTask_manageEvents;
		private FlightTask subTask_confirmTask;

		/// <summary>
		/// This total is read from the plane at stage start, then compared with the checked count
		/// for the missed figure and the final "x / y" text.
		/// </summary>
		private int allItemsToCheckQuantity;
		private int checkedItemsQuantity;
		
		private int eventsOccured;
		private int eventsManaged;
		
		// Statistical
		private int missedItems;
		/// <summary>
		/// Both missed counters are clamped at zero and decide which approval entry CalculateScore
		/// adds.
		/// </summary>
		private int missedEvents;

		public OperationStage_Walkaround(string name, Operation operation, FlightTask flightTask) : base(name, operation, flightTask)
		{
			subTask_checkPlane = flightTask.GetSubtask(Enums.SubtaskType.CheckPlane);
			subTask_manageEvents = flightTask.GetSubtask(Enums.SubtaskType.ManageEvents);
			subTask_confirmTask = flightTask.GetSubtask(Enums.SubtaskType.ConfirmTask);
		}

		protected override void StartStageInternal()
		{
			base.StartStageInternal();
			Operation.Plane.WalkaroundStart();
			
			allItemsToCheckQuantity = Operation.Plane.WalkaroundGetItemsToCheckQuantity();

			// The counters still hold their field defaults here (0 on a new stage), so the
			// subtasks first show plain counts without totals.
			subTask_checkPlane.UpdateExtraTextServerCall(String.Format("{0}", checkedItemsQuantity));
			subTask_manageEvents.UpdateExtraTextServerCall(String.Format("{0}", eventsManaged));
			
			FlightTask.Active();
			subTask_checkPlane.Active();
			subTask_manageEvents.Active();
			subTask_confirmTask.Active();
		}

		protected override Transform SetGPSTarget()
		{
			return Operation.Plane.GetVerticalRotator();
		}

		private void ConfirmMakingRandomEvents()
		{
			eventsOccured++;
			// Example: 3 events occurred and 1 managed gives missedEvents 2; if managed ever runs
			// ahead, the clamp keeps it at 0.
			missedEvents = Math.Max(0, eventsOccured - eventsManaged);
		}

		private void UpdateCheckedItemsQuantity()
		{
			checkedItemsQuantity++;
			subTask_checkPlane.UpdateExtraTextServerCall(String.Format("{0}", checkedItemsQuantity));

			// Example: with 10 items and 7 checked, missedItems is 3; checks beyond the total
			// leave it at 0.
			missedItems = allItemsToCheckQuantity - checkedItemsQuantity;
			if (missedItems < 0)
			{
				missedItems = 0;
			}
		}

		private void UpdateManagedEventsQuantity()
		{
			eventsManaged++;
			subTask_manageEvents.UpdateExtraTextServerCall(String.Format("{0}", eventsManaged));
			
			missedEvents = eventsOccured - eventsManaged;
			if (missedEvents < 0)
			{
				missedEvents = 0;
			}
		}
		
		/// <summary>
		/// A taken pickable item counts as a managed event before the object itself is removed.
		/// </summary>
		private void UpdateTakenItemsQuantity(NetworkBehaviour objectToDestroy)
		{
			UpdateManagedEventsQuantity();
			
			// Multiplayer puts the object into the Checkpoint2 sync data so the client handler can
			// despawn it through its NetworkObject; single player destroys the GameObject straight
			// away.
			if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
			{ 
				// multiplayer
				NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint2, new OperationStageMultiplayerSyncManager.SyncData()
				{
					NetworkBehaviour = objectToDestroy
				});
			}
			else
			{
				// single player
				DestroyPickableObjects(objectToDestroy, false);
			}
		}

		/// <summary>
		/// The flag chooses a network despawn or a local GameObject destroy; only the client
		/// checkpoint handler passes true.
		/// </summary>
		private void DestroyPickableObjects(NetworkBehaviour objectToDestroy, bool multiplayerEnabled)
		{
			if (multiplayerEnabled)
			{
				EntityManager.GetInstance().DespawnObject(objectToDestroy.NetworkObject);
			}
			else
			{
				EntityManager.GetInstance().DestroyObject(objectToDestroy.gameObject);
			}
		}

		private void ConfirmCheck()
		{
			if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
			{ 
				// multiplayer
				ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
			}
			else
			{
				// single player
				ConfirmCheckInternal();
			}
		}

		private void ConfirmCheckInternal()
		{
			Operation.Plane.WalkaroundStop();
			
			// The final text shows progress against totals, e.g. 8 of 10 items checked becomes "8
			// / 10".
			subTask_checkPlane.UpdateExtraTextServerCall(String.Format("{0} / {1}", checkedItemsQuantity, allItemsToCheckQuantity));
			subTask_manageEvents.UpdateExtraTextServerCall(String.Format("{0} / {1}", eventsManaged, eventsOccured));

			subTask_confirmTask.Complete();
			
			Complete();
		}

		/// <summary>
		/// Returns true only for the five walkaround events handled here; any other stage value
		/// returns false after the base call.
		/// </summary>
		public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
		{
			base.ReceiveEvent(operationStage);

			switch (operationStage)
			{
				case Enums.OperationStage.Walkaround_RandomEventOccured:
					ConfirmMakingRandomEvents();
					return true;
				case Enums.OperationStage.Walkaround_ItemChecked:
					UpdateCheckedItemsQuantity();
					return true;
				case Enums.OperationStage.Walkaround_EventManaged:
					UpdateManagedEventsQuantity();
					return true;

				case Enums.OperationStage.Walkaround_PickableItemTaken:
					UpdateTakenItemsQuantity((NetworkBehaviour)ob);
					return true;
				case Enums.OperationStage.Walkaround_Finish:
					ConfirmCheck();
					return true;
			}

			return false;
		}

		/// <summary>
		/// Completes the two counting subtasks and the parent flight task before base completion;
		/// ConfirmCheckInternal completes the confirm subtask before calling this.
		/// </summary>
		public override void Complete()
		{
			subTask_checkPlane.Complete();
			subTask_manageEvents.Complete();
			FlightTask.Complete();

			UIAudio.Instance.CompleteMainTask();
			
			base.Complete();
		}

		protected override void SetOperationScore()
		{
			operationScore = new OperationScore(Enums.ScoreSystemOperation.Walkaround);
		}

		protected override void CalculateScore()
		{
			// Example: 10 items with 8 checked adds 8 identification points and 2 missed points
			// and sets missedItems to 2, so the without-all-items approval is added; any missed
			// item or event picks that branch.
			missedItems = Math.Max(0, allItemsToCheckQuantity - checkedItemsQuantity);
			operationScore.AddActionPoints(Enums.ScoreSystemAction.Walkaround_Point_Identification, checkedItemsQuantity);
			operationScore.AddActionPoints(Enums.ScoreSystemAction.Walkaround_Point_Missed, allItemsToCheckQuantity - checkedItemsQuantity);

			if (missedEvents + missedItems > 0)
			{
				operationScore.AddActionPoints(Enums.ScoreSystemAction.Walkaround_Approval_WithOut_AllItems, 1f);
			}
			else
			{
				operationScore.AddActionPoints(Enums.ScoreSystemAction.Walkaround_AllItems_Approval, 1f);
			}
		}

		protected override void SetupCheckpointActions()
		{
			base.SetupCheckpointActions();

			// A host that is both server and client registers both sets of handlers.
			if (InstanceFinder.IsServer)
			{
				serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ServerDestroyPickableObjectMultiplayer);
				serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ServerConfirmCheckMultiplayer);
			}

			if (InstanceFinder.IsClient)
			{
				observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientDestroyPickableObjectMultiplayer);
				observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientConfirmCheckMultiplayer);
			}
		}

		[Server]
		private void ServerDestroyPickableObjectMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
		{
			// The server side passes the received sync data on with the checkpoint; the client
			// handler for Checkpoint2 does the despawn.
			ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2, syncData);
		}

		[Server]
		private void ServerConfirmCheckMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
		{
			// Checkpoint3 is forwarded without sync data; the client handler then runs
			// ConfirmCheckInternal.
			ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
		}

		[Client]
		private void ClientDestroyPickableObjectMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
		{
			DestroyPickableObjects(syncData.NetworkBehaviour, true);
		}

		[Client]
		private void ClientConfirmCheckMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
		{
			ConfirmCheckInternal();
		}
	}
}
