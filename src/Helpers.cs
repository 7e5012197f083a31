/*
 * Adds extension helpers that get a LayoutInflater from a Context and classify a FileSystemInfo as
 * a directory, a file or visible. It also adds a dialog fragment that shows a data-entry hold
 * message. The fragment is built through NewInstance and shows either the filter text or a
 * carried-forward version of it. It then stores the user's choice in ihr and hides itself.
 */
using System;
using System.IO;

using Android.Content;
using Android.Views;
using Android.App;
using Android.Provider;
using Android.Runtime;

using Android.OS;
using Android.Widget;

namespace VeldaTro.Britenix.Portable.Library
{
    public static class Helpers
    {
        public static LayoutInflater GetLayoutInflater(this Context context)
        {
            // GetSystemService returns a Java object, so JavaCast converts it to the
            // LayoutInflater wrapper.
            return context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
        }

        public static bool IsDirectory(this FileSystemInfo fsi)
        {
            // A null or nonexistent entry counts as neither a directory, nor a file, nor visible.
            if (fsi == null || !fsi.Exists)
                return false;

            // The mask tests only the Directory bit, so other attributes such as Hidden or
            // ReadOnly do not affect the result.
            return (fsi.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }

        public static bool IsFile(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists) return false;
            // Any existing entry that is not a directory counts as a file.
            return !IsDirectory(fsi);
        }

        public static bool IsVisible(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists) return false;

            bool isHidden = (fsi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;

            return (!isHidden);
        }
    }

    public class HoldFragment : DialogFragment
    {
        View v;
        Button btnToQuestion, btnIgnore;
        InputWindowEntryInfo iwei;
        InputWindowInfo iwi;
        InputRecordBlock irb;
        FilterEntry fe;

        /// <summary>
        /// Stays Cancel, the enum's first value, until a button sets it.
        /// </summary>
        public InputHoldResult ihr { get; set; }
        public enum InputHoldResult { Cancel, MoveToEntry, Ignore, }

        /// <summary>
        /// The fields are set here rather than by a constructor. OnCreateView dereferences all
        /// four, so the fragment needs this factory with non-null arguments.
        /// </summary>
        public static HoldFragment NewInstance(InputWindowEntryInfo iweiIn, InputWindowInfo iwiIn, InputRecordBlock irbIn, FilterEntry feIn)
        {
            HoldFragment frag = new HoldFragment {
                iwei = iweiIn,
                iwi = iwiIn,
                irb = irbIn,
                fe = feIn,
            };

            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            v = inflater.Inflate(Resource.Layout.DataEntryErrorHolddialog, container, false);
            TextView tvMessage = v.FindViewById<TextView>(Resource.Id.textViewMessageHold);
            btnIgnore = v.FindViewById<Button>(Resource.Id.buttonIgnoreHoldErrorDialog);
            btnToQuestion = v.FindViewById<Button>(Resource.Id.buttonRedoQuestionError);
            btnToQuestion.Click += BtnToQuestion_Click;
            btnIgnore.Click += BtnIgnore_Click;

            // Text with a bracket goes through CarryForwardText, with the current record and the
            // entry index plus one. Otherwise the text is shown unchanged.
            if (fe.Text.Contains("["))
            {
                tvMessage.Text = irb.CarryForwardText(iwi.IriCurrent, iwei.IndexEntry + 1, fe.Text);
            }
            else
            {
                tvMessage.Text = fe.Text;
            }

            return v;
        }

        void BtnIgnore_Click(object sender, EventArgs e)
        {
            ihr = InputHoldResult.Ignore;
            // Hide only hides the dialog and does not dismiss it.
            Dialog.Hide();
        }

        void BtnToQuestion_Click(object sender, EventArgs e)
        {
            ihr = InputHoldResult.MoveToEntry;
            Dialog.Hide();
        }
    }
}
