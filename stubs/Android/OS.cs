// Stand-in for Mono.Android (no Android here): Android.OS. The main looper is the phone's main
// thread: it runs posted and delayed messages in order of their uptime and sets the thread's
// SynchronizationContext, as Android's does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { P = 28, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always API 33 here; on a device it is the release the phone runs.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public sealed class Looper
    {
        [ThreadStatic] static Looper current;
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        long offset, seq;
        bool quit, running;

        public static Looper MainLooper { get; private set; }
        public Thread Thread { get; private set; }

        public static Looper MyLooper() => current;

        public static void PrepareMainLooper()
        {
            current = MainLooper = new Looper { Thread = Thread.CurrentThread };
            SynchronizationContext.SetSynchronizationContext(new LooperContext(MainLooper));
        }

        public static void Loop()
        {
            var looper = current;
            while (true)
            {
                Action next = null;
                lock (looper.queue)
                {
                    looper.running = false;
                    Monitor.PulseAll(looper.queue);
                    while (!looper.quit && next == null)
                    {
                        var now = looper.clock.ElapsedMilliseconds + looper.offset;
                        if (looper.queue.Count > 0 && looper.queue[0].due <= now)
                        {
                            next = looper.queue[0].action;
                            looper.queue.RemoveAt(0);
                            looper.running = true;
                        }
                        else
                            Monitor.Wait(looper.queue, looper.queue.Count > 0 ? (int)Math.Min(looper.queue[0].due - now, 50) : 50);
                    }
                    if (looper.quit) return;
                }
                // An exception from a message is logged and the loop goes on; on Android an
                // uncaught exception in a message ends the app.
                try { next(); }
                catch (Exception ex) { Console.Error.WriteLine("E/AndroidRuntime: " + ex); }
            }
        }

        public void Quit() { lock (queue) { quit = true; Monitor.PulseAll(queue); } }

        internal void Enqueue(Action action, long delay)
        {
            lock (queue)
            {
                var due = clock.ElapsedMilliseconds + offset + Math.Max(0, delay);
                var i = queue.FindIndex(q => q.due > due);
                queue.Insert(i < 0 ? queue.Count : i, (due, seq++, action));
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>True when no message is running and none is due within 50 ms, as animation frames are.</summary>
        public bool IsIdle
        {
            get { lock (queue) return !running && (queue.Count == 0 || queue[0].due > clock.ElapsedMilliseconds + offset + 50); }
        }

        /// <summary>
        /// Moves the uptime on by span from another thread, running every delayed message that
        /// falls due on the way at its own time, so repeating timers tick as often as they would.
        /// </summary>
        public void Advance(TimeSpan span)
        {
            lock (queue)
            {
                var target = clock.ElapsedMilliseconds + offset + (long)span.TotalMilliseconds;
                while (!quit)
                {
                    while (running || (queue.Count > 0 && queue[0].due <= clock.ElapsedMilliseconds + offset)) Monitor.Wait(queue, 50);
                    var now = clock.ElapsedMilliseconds + offset;
                    if (queue.Count == 0 || queue[0].due > target) { offset += Math.Max(0, target - now); Monitor.PulseAll(queue); return; }
                    offset += Math.Max(0, queue[0].due - now);
                    Monitor.PulseAll(queue);
                }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;
            public LooperContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state), 0);
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == looper.Thread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    looper.Enqueue(() => { try { d(state); } finally { done.Set(); } }, 0);
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler
    {
        readonly Looper looper;
        public Handler(Looper looper) { this.looper = looper; }
        /// <summary>
        /// Returns true even after Quit; Android's Post returns false once the looper is quitting.
        /// </summary>
        public bool Post(Action action) { looper.Enqueue(action, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { looper.Enqueue(action, delayMillis); return true; }
    }
}
