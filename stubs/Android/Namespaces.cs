// Stand-in for Android: namespaces that the app's files import (with "using") but call nothing
// from. A namespace exists only through a type in it, so each gets one internal marker type.

namespace Android.Content.Res
{
    internal static class NamespaceMarker { }
}

namespace Android.Database
{
    internal static class NamespaceMarker { }
}

namespace Android.Provider
{
    internal static class NamespaceMarker { }
}

namespace Android.Security.Keystore
{
    internal static class NamespaceMarker { }
}

namespace Android.Speech
{
    internal static class NamespaceMarker { }
}

namespace Android.Views.Animations
{
    internal static class NamespaceMarker { }
}

namespace Java.Interop
{
    internal static class NamespaceMarker { }
}

namespace Java.Util
{
    internal static class NamespaceMarker { }
}
