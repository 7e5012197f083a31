// Stand-in for Android: the platform's own resources (Android.Resource), of which the app uses
// the one-text-view list row.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Layout
        {
            /// <summary>A list row that is one TextView.</summary>
            public const int SimpleListItem1 = 17367043;
        }
    }
}
