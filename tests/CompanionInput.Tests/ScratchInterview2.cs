using System;
using System.IO;
using System.Reflection;
using Android.StandIn;
using VeldaTro.Britenix.Portable.Library;
using Xunit;
using Xunit.Abstractions;

namespace CompanionInput.Tests
{
    [Collection("Device")]
    public class ScratchInterview2
    {
        private readonly ITestOutputHelper o;
        public ScratchInterview2(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Drive()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", "/tmp/interview/home");
            GlobalHome.firsttime = false;
            using Device d = Device.Start<HomeScreen>();
            d.Tap("Start Interview");
            d.Pick("lstFilesToUse", 0);
            d.Tap("Start");
            var ma = d.CurrentActivity;
            var t = ma.GetType();
            o.WriteLine("Avail " + t.GetProperty("AvailableHeight").GetValue(ma));
            var iwi = (InputWindowInfo)t.GetField("iwi", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(ma);
            foreach (var iwe in iwi.IweAll) o.WriteLine(iwe.Entry.Name + " h=" + iwe.Height);
            var qp = (Android.Views.View)t.GetField("QP", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(ma);
            o.WriteLine("QP " + qp.Height);
            o.WriteLine(d.Screen());
        }
    }
}
