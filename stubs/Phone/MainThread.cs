// Stand-in for the phone's main (UI) thread: one thread that runs what is posted to it, in order,
// and counts the work still under way (posted callbacks, async void handlers, HTTP requests), so
// that the phone can wait for the app to settle before it shows the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zalmezo.Mobile.Phone
{
    public class MainThread : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private int pending;
        private int operations;
        private static int requests;
        private static IDisposable subscription;

        public MainThread()
        {
            subscription ??= DiagnosticListener.AllListeners.Subscribe(this);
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
        /// Waits until nothing is queued, no async void handler is running and no HTTP request is
        /// in flight, and that has held for a short while.
        /// </summary>
        public void WaitIdle(int timeoutMilliseconds = 30000)
        {
            Stopwatch total = Stopwatch.StartNew();
            Stopwatch quiet = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 150 && total.ElapsedMilliseconds < timeoutMilliseconds)
            {
                Thread.Sleep(10);
                if (Volatile.Read(ref pending) > 0 || Volatile.Read(ref operations) > 0 || Volatile.Read(ref requests) > 0)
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

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this);
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.Request")
            {
                Interlocked.Increment(ref requests);
            }
            else if (value.Key == "System.Net.Http.Response")
            {
                Interlocked.Decrement(ref requests);
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
