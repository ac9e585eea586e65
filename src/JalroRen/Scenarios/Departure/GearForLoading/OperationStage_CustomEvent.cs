/*
 * Runs a caller-supplied action on the operation's plane one frame after the stage starts, then
 * completes the stage; it has no flight task.
 */
using System;
using System.Collections;
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_CustomEvent : OperationStage
    {
        private Action<Plane> toDo;

        public OperationStage_CustomEvent(string name, Operation operation, Action<Plane> toDo) : base(name, operation)
        {
            this.toDo = toDo;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            CoroutineCaller.Instance.StartNewCoroutine(CompleteAfterFrame());
        }

        IEnumerator CompleteAfterFrame()
        {
            yield return null;
            toDo(Operation.Plane);
            Complete();
        }
    }
}
