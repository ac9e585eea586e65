// Stand-in for Unity's UnitySynchronizationContext, the main thread's context: what is posted to it (an async method's
// continuation, an exception escaping an async void method) runs in the frame loop, and an exception is logged.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    sealed class UnitySynchronizationContext : SynchronizationContext
    {
        static readonly ConcurrentQueue<(SendOrPostCallback work, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        /// <summary>Makes it the calling thread's context (the engine's thread).</summary>
        internal static void Install()
        {
            if (!(Current is UnitySynchronizationContext)) SetSynchronizationContext(new UnitySynchronizationContext());
        }

        internal static void Run()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try { item.work(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
