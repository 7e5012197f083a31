// Stand-in for Android: Android.OS (Bundle, the main Looper and its Handler, Build.VERSION).
using System;
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>A key/value store handed to fragments and lifecycle methods.</summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutBoolean(string key, bool value)
        {
            values[key ?? ""] = value;
        }

        public bool GetBoolean(string key)
        {
            return values.TryGetValue(key ?? "", out object value) && value is bool b && b;
        }
    }

    /// <summary>
    /// The main thread's message queue. Posted work waits here until the device runs the queue
    /// (after each command); work posted at the front of the queue runs first.
    /// </summary>
    public class Looper : Java.Lang.Object
    {
        private readonly LinkedList<Action> queue = new LinkedList<Action>();

        internal void Enqueue(Action action)
        {
            lock (queue)
                queue.AddLast(action);
        }

        internal void EnqueueAtFront(Action action)
        {
            lock (queue)
                queue.AddFirst(action);
        }

        internal bool TryDequeue(out Action action)
        {
            lock (queue)
            {
                if (queue.Count == 0)
                {
                    action = null;
                    return false;
                }
                action = queue.First.Value;
                queue.RemoveFirst();
                return true;
            }
        }

        internal int Count
        {
            get
            {
                lock (queue)
                    return queue.Count;
            }
        }
    }

    /// <summary>Posts work to a looper.</summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        public bool Post(Java.Lang.IRunnable r)
        {
            looper.Enqueue(r.Run);
            return true;
        }

        public bool PostAtFrontOfQueue(Java.Lang.IRunnable r)
        {
            looper.EnqueueAtFront(r.Run);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device runs API level 34.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}
