// Stand-in for the phone's main (UI) thread: one thread that runs what is posted to it, in order,
// and counts the work still under way (posted callbacks, async void handlers, HTTP requests, tasks
// queued to the thread pool), so that the phone can wait for the app to settle before it shows the
// screen.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Zalmezo.Mobile.Phone
{
    public class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private int pending;
        private int operations;
        private static readonly HandedOffWork handedOff = new HandedOffWork();

        public MainThread()
        {
            using (ExecutionContext.SuppressFlow())
            {
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("main thread: " + exception);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        public void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        /// <summary>
        /// Runs the action on this thread and waits for it, then for the app to settle.
        /// </summary>
        public T Run<T>(Func<T> function)
        {
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = function(); }
                    catch (Exception exception) { error = exception; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new InvalidOperationException(error.Message, error);
            }
            WaitIdle();
            return result;
        }

        public void Run(Action action) => Run(() => { action(); return 0; });

        /// <summary>
        /// Waits until nothing is queued, no async void handler is running and no work handed off
        /// the main thread is under way, and that has held for a short while.
        /// </summary>
        public void WaitIdle(int timeoutMilliseconds = 30000)
        {
            Stopwatch total = Stopwatch.StartNew();
            Stopwatch quiet = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 150 && total.ElapsedMilliseconds < timeoutMilliseconds)
            {
                Thread.Sleep(10);
                if (Volatile.Read(ref pending) > 0 || Volatile.Read(ref operations) > 0 || handedOff.Count > 0)
                {
                    quiet.Restart();
                }
            }
        }

        public void Stop() => queue.CompleteAdding();

        public override void Post(SendOrPostCallback callback, object state) => Post(() => callback(state));

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (IsCurrent)
            {
                callback(state);
            }
            else
            {
                Run(() => callback(state));
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Counts the work that the app hands off the main thread and that is not done yet: the
        /// HTTP requests, from the app's call to HttpClient.SendAsync, on the calling thread, until
        /// the response and its content are in (the handler's own diagnostic events come only once
        /// a new client's handler is set up on the thread pool), and the tasks that the main thread
        /// queues to the thread pool, such as the local database's calls, until they have run.
        /// </summary>
        private class HandedOffWork : EventListener
        {
            private readonly ConcurrentDictionary<int, bool> tasks = new ConcurrentDictionary<int, bool>();
            private int requests;

            public int Count => Volatile.Read(ref requests) + tasks.Count;

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http")
                {
                    EnableEvents(source, EventLevel.Informational);
                }
                else if (source.Name == "System.Threading.Tasks.TplEventSource")
                {
                    // TaskTransfer | Tasks | TaskStops: a task queued to a scheduler, and done.
                    EnableEvents(source, EventLevel.Informational, (EventKeywords)0x43);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs data)
            {
                switch (data.EventName)
                {
                    case "RequestStart":
                        Interlocked.Increment(ref requests);
                        break;
                    case "RequestStop":
                        Interlocked.Decrement(ref requests);
                        break;
                    case "TaskScheduled":
                        if (SynchronizationContext.Current is MainThread)
                        {
                            tasks.TryAdd(TaskId(data), true);
                        }
                        break;
                    case "TaskCompleted":
                        tasks.TryRemove(TaskId(data), out _);
                        break;
                }
            }

            private static int TaskId(EventWrittenEventArgs data) => (int)data.Payload[data.PayloadNames.IndexOf("TaskID")];
        }
    }
}
