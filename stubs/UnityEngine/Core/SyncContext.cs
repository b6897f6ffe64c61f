// Stand-in of the Unity engine (UnityEngine): the main thread's synchronization context, so that
// an `await` in a script resumes on the main thread inside a later frame, as in Unity.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        readonly int mainThread = Thread.CurrentThread.ManagedThreadId;

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs what was posted before this call; what those post runs next frame.
        internal void RunPending()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try { item.callback(item.state); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}
