/*
 * Displays an entry that takes no answer: the question and instruction texts, optionally followed
 * by an image or a video. OnCreate seeds iwe.IevNew from the previous value, and no new answer is
 * ever built here. After the first layout the height is reported once to the hosting activity. The
 * three NewInstance overloads choose between text only, text with a bitmap, and text with a video
 * of a given height.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Net;

namespace VeldaTro.Britenix.Portable.Library
{
    public class NoneFragment : Fragment
    {
        private View v;
        private Bundle b;
        private InputWindowEntry iwe;
        private Bitmap bitmapImage;
        private String videoPath;
        private int VideoSpace;
        private int times = 0;


        private ProjectDetailsPortable pdp;

        public int Height { get; set; }

        /// <summary>
        /// Only this overload assigns an empty Bundle as Arguments. The image and video overloads
        /// leave Arguments unset.
        /// </summary>
        public static NoneFragment NewInstance(InputWindowEntry iweIn, 
            ProjectDetailsPortable pdpIn)
        {
            var frag1 = new NoneFragment();
            var b = new Bundle();
            frag1.Arguments = b;
            frag1.iwe = iweIn;
            frag1.pdp = pdpIn;

            return frag1;
        }
        public static NoneFragment NewInstance(
            InputWindowEntry iweIn,
            ProjectDetailsPortable pdpIn,
            Bitmap bitmapIn)
        {
            var frag = new NoneFragment() { pdp = pdpIn, iwe = iweIn, bitmapImage = bitmapIn };

            return frag;
        }
        public static NoneFragment NewInstance(
            InputWindowEntry iweIn,
            ProjectDetailsPortable pdpIn,
            String videoIn,
            int VideoSpaceIn)
        {
            // VideoSpace later becomes the height given in the video view's layout parameters.
            var frag = new NoneFragment() { pdp = pdpIn, iwe = iweIn, videoPath = videoIn, VideoSpace = VideoSpaceIn };

            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            b = Arguments;
            // Without an entry nothing is seeded, and OnCreateView and the layout handler also
            // skip their entry-dependent work.
            if (iwe == null)
            {
                return;
            }

            // Same seeding rule as the multi-response fragment: AnswerLock is carried over,
            // otherwise Untouched, and the old object value is kept in both cases.
            if (iwe.IevOld.Ies == InputEntryStatus.AnswerLock)
            {
                iwe.IevNew = new InputEntryValue(0,
                    InputEntryStatus.AnswerLock, iwe.IevOld.ObjectValue);
            }
            else
            {
                iwe.IevNew = new InputEntryValue(0,
                     InputEntryStatus.Untouched, iwe.IevOld.ObjectValue);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
        Bundle savedInstanceState)
        {

            v = inflater.Inflate(2130968588, container, false);
            if(iwe != null)
            {
                TextView textMI = v.FindViewById<TextView>(2130903086);
                TextView textMQ = v.FindViewById<TextView>(2130903085);
                String strIC = iwe.StrQuestion + " " + iwe.StrInstruct;
                char[] arChars = strIC.ToCharArray();
                // Any character in 0x0600–0x06FF right-aligns both text views.
                foreach (char c in arChars)
                {
                    if (c >= 0x0600 && c <= 0x06FF)
                    {
                        textMI.Gravity = GravityFlags.Right;
                        textMQ.Gravity = GravityFlags.Right;
                    }
                }

                textMI.Text = iwe.StrQuestion;
                textMQ.Text = iwe.StrInstruct;
            }
            // The image branch is checked first. Either the image or the video goes into the same
            // container, which gets 15 px bottom padding.
            if (bitmapImage != null)
            {
                LinearLayout ll = v.FindViewById<LinearLayout>(2130903040);
                ImageView iv = new ImageView(Context);
                iv.SetImageBitmap(bitmapImage);
                ll.SetPadding(0, 0, 0, 15);
                ll.AddView(iv);
            }
            else if (videoPath != null)
            {
                LinearLayout ll = v.FindViewById<LinearLayout>(2130903040);
                ll.SetPadding(0, 0, 0, 15);
                RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, VideoSpace);
                VideoView vv = new VideoView(Context);
                vv.Visibility = ViewStates.Visible;
                lp.AddRule(LayoutRules.AlignParentLeft);
                lp.AddRule(LayoutRules.AlignParentTop);
                vv.LayoutParameters = lp;
                // Paths starting with "http" (which also matches "https") are parsed as a URI, and
                // anything else is used as a local file path. Playback starts as soon as the view
                // is built.
                if (videoPath.StartsWith("http"))
                {
                    Android.Net.Uri u = Android.Net.Uri.Parse(videoPath);
                    vv.SetVideoURI(u);
                }
                else
                {
                    vv.SetVideoPath(videoPath);
                }
                ll.AddView(vv);
                vv.Start();
            }
            return v;
        }

        /// <summary>
        /// A host that does not implement FragmentHeightListener leaves mCallback null after a
        /// toast showing the error.
        /// </summary>
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            try
            {
                mCallback = (FragmentHeightListener)context;
            }
            catch (Exception ex)
            {
                Toast.MakeText(context, "None fragment, " + ex.Message, ToastLength.Long).Show();
            }

        }

        FragmentHeightListener mCallback;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            view.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
        }

        /// <summary>
        /// Returns early if the view or the entry is missing. Otherwise it reports the height once,
        /// guarded by times.
        /// </summary>
        void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
        {
            if (View == null || iwe == null)
            {
                return;
            }
            if (times < 1)
            { 

                Height = View.Height;
                iwe.Height = Height;
                mCallback.FragmentHeight(Height, iwe.Entry.Name);
                times++;

            }
        }



        /// <summary>
        /// The hosting activity implements this to receive a fragment's laid-out height, with the
        /// entry name as the tag.
        /// </summary>
        public interface FragmentHeightListener
        {
            void FragmentHeight(int FragHeight, string FragTag);
        }
    }
}
