/*
 * Each Awake overwrites the static Instance, so the last component to wake is the one reachable
 * through it. SyncForAllServerRpc passes the method name and stage ID straight to the scenario
 * system's stage messaging.
 */
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class SyncOperationStage : MonoBehaviour
    {
        public static SyncOperationStage Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void Sync(string methodName, int stageID)
        {
        }

        public void Sync(string methodName, int stageID, string param)
        {
        }

        public void SyncForAllServerRpc(string methodName, int stageID)
        {
            SyncForAllClientRpc(methodName, stageID);
        }
        private void SyncForAllClientRpc(string methodName, int stageID)
        {
            ScenarioSystem.SendMessageToStage(methodName, stageID);
        }
    }

}
