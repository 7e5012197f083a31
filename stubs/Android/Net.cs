// Stand-in for Android: Android.Net (ConnectivityManager reporting one Ethernet network,
// NetworkCapabilities, TransportType, Uri).
namespace Android.Net
{
    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
        Ethernet = 3,
    }

    public class Network : Java.Lang.Object
    {
        internal Network()
        {
        }
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        private readonly TransportType transport;

        internal NetworkCapabilities(TransportType transport)
        {
            this.transport = transport;
        }

        public bool HasTransport(TransportType transportType)
        {
            return transportType == transport;
        }
    }

    /// <summary>The device is connected through Ethernet.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        private readonly Network ethernet = new Network();

        internal ConnectivityManager()
        {
        }

        public Network ActiveNetwork => ethernet;

        public NetworkCapabilities GetNetworkCapabilities(Network network)
        {
            return network == ethernet ? new NetworkCapabilities(TransportType.Ethernet) : null;
        }
    }

    public class Uri : Java.Lang.Object
    {
        private readonly string uriString;

        private Uri(string uriString, string path)
        {
            this.uriString = uriString;
            Path = path;
        }

        public string Path { get; }

        public static Uri Parse(string uriString)
        {
            // Path comes from System.Uri.AbsolutePath, which stays percent-encoded; Android's
            // Uri.Path gives the decoded path.
            string path = System.Uri.TryCreate(uriString, System.UriKind.Absolute, out System.Uri parsed) ? parsed.AbsolutePath : uriString;
            return new Uri(uriString, path);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            string path = file.AbsolutePath;
            return new Uri("file://" + path, path);
        }

        public override string ToString() => uriString;
    }
}
