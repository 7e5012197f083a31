// Stand-in for Android: Android.Runtime's GeneratedEnumAttribute and JavaCast, and Android.Util's Log.
using System;

namespace Android.Runtime
{
    /// <summary>Marks a parameter or return value that the binding generator turned into an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        /// <summary>Casts a platform object to the type the caller knows it to be.</summary>
        public static TResult JavaCast<TResult>(this Java.Lang.Object instance) where TResult : class
        {
            return (TResult)(object)instance;
        }
    }
}

namespace Android.Util
{
    /// <summary>The device log (logcat): lines go to the trace listeners, not to the screen.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Trace.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}
