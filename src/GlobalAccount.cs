using Android.Animation;
using Android.App;
using Android.Widget;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// State of the account screen shared between its handlers: the account being worked on,
    /// whether storing it failed, the account dialog and the progress bar with its animation.
    /// </summary>
    public class GlobalAccount
    {
        /// <summary>
        /// The account being selected, added or edited.
        /// </summary>
        public static FTPAccount account;

        /// <summary>
        /// Whether the last attempt to store an account failed, so the dialog opens again filled in.
        /// </summary>
        public static bool storeFailed;

        /// <summary>
        /// The dialog for adding or editing an account.
        /// </summary>
        public static AlertDialog urlAd;

        /// <summary>
        /// Progress bar shown while an account is checked.
        /// </summary>
        public static ProgressBar progressBar;

        /// <summary>
        /// Animation of the progress bar.
        /// </summary>
        public static ObjectAnimator animation;
    }
}
