// Stand-in for Android: Android.Locations. The device has no location provider.
using Android.OS;

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2,
    }

    public enum Power
    {
        Low = 1,
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }

        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    /// <summary>No provider exists, so none is enabled and no fix ever arrives.</summary>
    public class LocationManager : Java.Lang.Object
    {
        internal LocationManager()
        {
        }

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            return null;
        }

        public bool IsProviderEnabled(string provider)
        {
            return false;
        }

        /// <summary>
        /// Takes any provider, null included, and never calls the listener; Android throws
        /// IllegalArgumentException for a null or unknown provider.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
        }

        public void RemoveUpdates(ILocationListener listener)
        {
        }
    }
}
