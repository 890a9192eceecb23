using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Host
{
    /// <summary>
    /// The phone's main thread: one thread that runs posted work in order. Async continuations of
    /// the app, Device.BeginInvokeOnMainThread and the phone's input all come through it.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue =
            new BlockingCollection<(SendOrPostCallback, object)>();

        public Thread Thread { get; private set; }

        public bool IsMainThread => Thread.CurrentThread == Thread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public void Post(Action action) => Post(_ => action(), null);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs the loop on the calling thread until the program ends. An exception that reaches
        /// the loop ends the app, as an unhandled exception on a phone's main thread does.
        /// </summary>
        public void Run()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("crash: " + e);
                    Console.Out.Flush();
                    Environment.Exit(1);
                }
            }
        }
    }
}
