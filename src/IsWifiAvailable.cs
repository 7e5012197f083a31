using Android.Content;
using Android.Net;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Determines whether we have a wifi or ethernet connection or not.
    /// Used to decide whether to upload data immediately.
    /// </summary>
    internal class IsWifiAvailable
    {
        /// <summary>
        /// Checks if it is good to upload, which means the active network uses wifi or ethernet.
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>True is good to upload.</returns>
        public static bool isUploadAvailable(Context context)
        {
            // No context means no way to query connectivity, so uploading is refused.
            if (context == null)
            {
                return false;
            }

            ConnectivityManager cm = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);

#pragma warning disable CA1422
            if (cm != null)
            {
                // ActiveNetwork is null when offline, and capabilities then come back null, giving
                // false.
                NetworkCapabilities nc = cm.GetNetworkCapabilities(cm.ActiveNetwork);

                if (nc != null)
                {
                    // Wi-Fi or Ethernet qualify; mobile data and other transports return false so
                    // uploads wait for those.
                    if (nc.HasTransport(TransportType.Wifi))
                    {
                        return true;
                    }

                    if (nc.HasTransport(TransportType.Ethernet))
                    {
                        return true;
                    }
                }
            }
#pragma warning restore CA1422

            return false;
        }
    }
}
