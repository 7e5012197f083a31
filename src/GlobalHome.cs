/*
 * Holds mutable static state that any code can read or change, so a value set in one place stays
 * visible everywhere until it is overwritten. Nothing here synchronizes access or resets itself.
 */
using System.Collections.Generic;
using Android.App;
using Android.Media;
using Android.Animation;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Speech;
using Android.Graphics;
using Java.Interop;
using Android.Content.Res;
using Android.OS;
using Java.Util;

namespace VeldaTro.Britenix.Portable.Library
{
    public class GlobalHome
    {
        public static bool busy = false;
        public static bool downloaded = false;
        public static string accountXMLString; // Embedded file is saved in memory as string 

        public static string strFullFileFTP;
        /// <summary>
        /// Both lists start null, so readers must check them or assign a list before use.
        /// </summary>
        public static List<string> filesToUpload = null, filesToDownload = null;
        public static UploadLocations uploadToUse;        

        public const int selectFTP = 99001;

        public static ListPurpose listPurpose = ListPurpose.None;

        public static bool firsttime = true;
        public static Context currentContext;
        public static ProgressBar progressBar;
        public static ObjectAnimator animation;
    }
}
