/*
 * Shows a modal alert with a title and a message on Android, and falls back to toasts when
 * building or showing the dialog throws. Show forwards to AndroidShow using the app-wide current
 * context held by GlobalHome.
 */
using System;
using Android.Content;
using Android.Widget;
using Java.Interop;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Graphics;
using Android.OS;

namespace VeldaTro.Britenix.Portable.Library
{
    public class MessageBox
    {
        public static void Show(string strMessage,
            string strType,
            MessageBoxButton mbb,
            MessageBoxImage mbi)
        {
            // GlobalHome.currentContext must already hold a live context when this is called.
            AndroidShow(GlobalHome.currentContext, strMessage, strType, mbb, mbi);
        }

        public static void AndroidShow(Context context, string strMessage,
            string strType,
            MessageBoxButton mbb,
            MessageBoxImage mbi)
        {

            try
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(context);
                Context mContext = alert.Context;
                LayoutInflater mInflater = LayoutInflater.From(mContext);
                // The inflated view becomes the custom title, and its text view receives strType
                // so the title text appears inside that layout.
                View v = mInflater.Inflate(2130968586, null);
                TextView tv = (TextView)v.FindViewById(2130903104);
                tv.SetText(strType.ToArray(), 0, strType.Length);

                alert.SetCustomTitle(v);
                alert.SetTitle(strType);
                AlertDialog TestDialog = alert.Create();
                TestDialog.SetTitle(strType);
                TestDialog.SetMessage(strMessage);
                // The handler is empty, so tapping OK just closes the dialog.
                TestDialog.SetButton("OK", (c, ev) =>
                {
                });
                TestDialog.Show();
            }
            catch (Exception ex0)
            {
                // Any exception from building or showing the dialog lands here. It shows one toast
                // with the exception text, then one with "type | message", e.g. "Error | Save
                // failed". Any exception from the toasts themselves is swallowed.
                try
                {
                Toast.MakeText(context, ex0.Message, ToastLength.Long).Show();
                string strTT = strType + " | " + strMessage;

                    Toast.MakeText(context, strTT, ToastLength.Long).Show();
                }catch
                { }

            }
        }
    }
}
