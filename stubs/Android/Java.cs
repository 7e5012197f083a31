// Stand-in for Android: the Java.Lang and Java.IO types that the app calls
// (the base object of adapters and listeners, runnables, files).
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of every platform object. A boxed value (an adapter item such as a string or a
    /// position) is kept as it is and given back by ToString.
    /// </summary>
    public class Object : IDisposable
    {
        private readonly object value;

        public Object()
        {
        }

        private Object(object value)
        {
            this.value = value;
        }

        /// <summary>The boxed .NET value, or null for an ordinary platform object.</summary>
        internal object BoxedValue => value;

        public static implicit operator Object(string value) => value == null ? null : new Object(value);

        public static implicit operator Object(int value) => new Object(value);

        public override string ToString() => value != null ? value.ToString() : base.ToString();

        public virtual void Dispose()
        {
        }
    }

    public interface IRunnable
    {
        void Run();
    }

    /// <summary>Wraps an action so that it can be posted to a looper.</summary>
    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action handler)
        {
            action = handler;
        }

        public virtual void Run()
        {
            action?.Invoke();
        }
    }
}

namespace Java.IO
{
    /// <summary>A path on the device's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        internal string Path { get; }

        internal string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }
}
