/*
 * Presents a multiple-choice question as a scrolling list of checkboxes, one per entry of
 * iwe.RcToShow and in the same order, so a box's position is its response's index. OnCreate seeds
 * iwe.IevNew from the previous value, and OnCreateView builds and pre-ticks the boxes. Validate
 * collects ticked indices into selections, which GetValueNow turns into response numbers stored in
 * iwe.IevNew before IsValueOK checks them and raises events on pdp. IsRoutingToEnd reads the
 * selections left by the last Validate, and the laid-out height is reported once to the host
 * through FragmentHeightListener.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace VeldaTro.Britenix.Portable.Library
{
    public class MultiResponseFragment : Fragment
    {
        private List<CheckBox> cbs;
        private View v;
        private Bundle b;
        private InputWindowEntry iwe;
        List<int> selections = new List<int>();
        private ProjectDetailsPortable pdp;
        private String strErrorShowing;

        private int times = 0;

        public int Height { get; set; }

        /// <summary>
        /// iwe and pdp are set as fields, not bundle values. The empty Bundle assigned as Arguments
        /// later stores checkbox states in OnPause and OnResume.
        /// </summary>
        public static MultiResponseFragment NewInstance( 
            InputWindowEntry iweIn, ProjectDetailsPortable pdpIn)
        {
            var frag1 = new MultiResponseFragment() { pdp = pdpIn, iwe = iweIn };
            var b = new Bundle();
            frag1.Arguments = b;

            return frag1;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            b = Arguments;

            // Carries the old object value into IevNew, keeping AnswerLock if set and otherwise
            // marking it Untouched, so a screen left alone keeps its previous answer.
            if(iwe.IevOld.Ies == InputEntryStatus.AnswerLock)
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
        public override void OnStart()
        {
            base.OnStart();
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
       Bundle savedInstanceState)
        {
            v = inflater.Inflate(2130968587, container, false);

            TextView textMQ = v.FindViewById<TextView>(2130903084);
            TextView textMI = v.FindViewById<TextView>(2130903081);
            ScrollView scroller = v.FindViewById<ScrollView>(2130903080);

            LinearLayout llChecks = new LinearLayout(Context);
            llChecks.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            llChecks.Orientation = Orientation.Vertical;


            cbs = new List<CheckBox>();

            // If any character of question plus instruction falls in 0x0600–0x06FF, both texts are
            // right-aligned. RTLf then also makes each checkbox right-aligned, with right-to-left
            // layout and extra right padding.
            String strIC = iwe.StrQuestion + " " + iwe.StrInstruct;
            char[] arChars = strIC.ToCharArray();
            bool RTLf = false;
            foreach (char c in arChars)
            {
                if (c >= 0x0600 && c <= 0x06FF)
                {
                    textMQ.Gravity = GravityFlags.Right;
                    textMI.Gravity = GravityFlags.Right;
                    RTLf = true;
                }
            }
            for (int i = 0; i < iwe.RcToShow.Count; i++)
            {
                Response rc = iwe.RcToShow[i];
                String strText = rc.Text;

                // Response text containing '[' is rewritten by iwe.Irb.CarryForwardText, given
                // iwe.Irc.iri and IndexEntry + 1, before it is displayed.
                if (strText != null && strText.Contains('['))
                {
                    strText = iwe.Irb.CarryForwardText(
                        iwe.Irc.iri, iwe.IndexEntry + 1, strText);
                }

                // A box is pre-ticked when its ResponseNumber is already in iwe.SelectedResps. The
                // box Id is the list index, not the response number.
                bool wasSelected = iwe.SelectedResps.Contains(rc.ResponseNumber);

                CheckBox cb = new CheckBox(Context) { Text = strText };
                cb.Id = i;
                if (RTLf)
                {
                    cb.Gravity = GravityFlags.Right;
                    cb.LayoutDirection = Android.Views.LayoutDirection.Rtl;
                    cb.SetPadding(10, 0, 50, 0);
                }
                if (wasSelected)
                {
                    cb.Checked = true;
                }

                llChecks.AddView(cb);
                cbs.Add(cb);
            }
            scroller.AddView(llChecks);
            textMQ.Text = iwe.StrQuestion;
            textMI.Text = iwe.StrInstruct;

            // Calling OnResume here reapplies states saved in the bundle by an earlier OnPause,
            // ticking each box whose saved value is true.
            OnResume();

            return v;

        }

        /// <summary>
        /// Saves each box's checked state with the box text as key. Boxes with the same text share
        /// one key, so the last one written wins.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            if (cbs != null && cbs.Count > 0)
            {
                foreach (CheckBox cb in cbs)
                {
                    b.PutBoolean(cb.Text, cb.Checked);
                }
            }
        }
        /// <summary>
        /// This only ever ticks boxes. A box saved as unchecked, or absent from the bundle
        /// (GetBoolean then gives false), keeps the state set in OnCreateView.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (cbs != null && cbs.Count > 0)
            {
                foreach (CheckBox cb in cbs)
                {

                    if (b.GetBoolean(cb.Text))
                    {
                        cb.Checked = true;
                    }
                }                
            }

        }
        /// <summary>
        /// Rebuilds selections as the indices of ticked boxes, e.g. boxes 0 and 2 ticked gives [0,
        /// 2]. With BlankAllowed or no boxes, an empty selection returns true at once and leaves
        /// iwe.IevNew untouched. Otherwise GetValueNow decides: success colours the view white,
        /// failure colours it IndianRed and makes the error text bold.
        /// </summary>
        public bool Validate()
        {
            int i = 0;
            TextView textMI = v.FindViewById<TextView>(2130903082);

            selections = new List<int>();
            foreach (CheckBox cb in cbs)
            {
                if (cb.Checked)
                {
                    Response rc = iwe.RcToShow[i];
                    selections.Add(i);
                }
                i++;
            }

            QuestionEntry qe = (QuestionEntry)iwe.Entry;

            if (qe.BlankAllowed ||
                (cbs.Count == 0))
            {
                if (selections.Count <= 0)
                {
                    return true;
                }
            }

            if (GetValueNow())
            {
                v.SetBackgroundColor(Android.Graphics.Color.White);
                
                return true;
            }
            
            v.SetBackgroundColor(Android.Graphics.Color.IndianRed);
            textMI.SetTypeface(textMI.Typeface, Android.Graphics.TypefaceStyle.Bold);
            return false;
        }

        /// <summary>
        /// Walks selections in order and returns at the first valid index whose QuestionResponse
        /// routes to Close (Finished) or Ineligible, otherwise Unknown. It reflects only the last
        /// Validate call.
        /// </summary>
        public InputWhyZZZEND IsRoutingToEnd()
        {
            foreach(int select in selections)
            {
                if(select >= 0 && select < iwe.RcToShow.Count)
                {
                    QuestionResponse qr = iwe.RcToShow[select] as QuestionResponse;
                    if(qr != null && qr.RoutingAfter != null)
                    {
                        if(qr.RoutingAfter.RoutingType == RoutingTypes.Close)
                        {
                            return InputWhyZZZEND.Finished;
                        }
                        else if(qr.RoutingAfter.RoutingType == RoutingTypes.Ineligible)
                        {
                            return InputWhyZZZEND.Ineligible;
                        }
                    }
                }
            }
            return InputWhyZZZEND.Unknown;
        }

        /// <summary>
        /// Builds the new value from selections. A SingleOnly response chosen with others is
        /// dropped. For example, [0, 2] with item 2 SingleOnly stores only item 0's ResponseNumber,
        /// unticks box 2 and leaves selections as [0]. If several SingleOnly items are chosen, none
        /// is stored and only the last is unticked.
        /// </summary>
        private bool GetValueNow()
        {
            try {
                if (iwe.RcToShow.Count == 0)
                {
                    iwe.IevNew = new InputEntryValue(0,
                        InputEntryStatus.ManualValue);
                }
                InputWhyZZZEND routeEnd = InputWhyZZZEND.Unknown;
                int singleResponse = -1;
                List<int> addToObject = new List<int>();
                foreach (int select in selections)
                {
                    if (select >= 0)
                    {
                        Response rc = iwe.RcToShow[select];
                        if (rc.SingleOnly && selections.Count > 1)
                        {
                            singleResponse = select;
                        }
                        else
                        {
                            addToObject.Add(rc.ResponseNumber);
                            // The cast throws if a response is not a QuestionResponse, and the
                            // catch below then records a faulty value.
                            QuestionResponse qr = (QuestionResponse)rc;
                            if (qr.RoutingAfter != null)
                            {
                                if (qr.RoutingAfter.RoutingType == RoutingTypes.Close)
                                {
                                    routeEnd = InputWhyZZZEND.Finished;
                                }
                                else if (qr.RoutingAfter.RoutingType == RoutingTypes.Ineligible)
                                {
                                    routeEnd = InputWhyZZZEND.Ineligible;
                                }
                            }

                        }
                    }
                }
                if (singleResponse >= 0)
                {
                    cbs[singleResponse].Checked = false;
                    if(selections.Contains(singleResponse))
                    {
                        selections.Remove(singleResponse);
                    }
                }
                // When no response is kept, a ManualValue with no object is stored, the same as
                // when RcToShow is empty.
                if (addToObject.Count == 0)
                {
                    iwe.IevNew = new InputEntryValue(0,
                        InputEntryStatus.ManualValue);
                }
                else
                {
                    int[] arrInts = addToObject.ToArray();
                        iwe.IevNew = new InputEntryValue(0,
                            InputEntryStatus.ManualValue, arrInts);
                }

                // Any kept response routing to Close or Ineligible asks pdp to close the interview
                // at once.
                if (routeEnd != InputWhyZZZEND.Unknown)
                {
                    pdp.DoInputCloseInterview(this, new EventArgsInt(3));
                }
            }catch(Exception eX)
            {
                // On failure the old value is kept but marked ManualFaulty, with Dlit set to
                // ErrorFaulty. IsValueOK then skips CheckNewValue, so Dlit stays ErrorFaulty and
                // the call returns false.
                iwe.IevNew = new InputEntryValue(0,
                    InputEntryStatus.ManualFaulty, iwe.IevOld.ObjectValue);
                iwe.Dlit = DataLogItemTypes.ErrorFaulty;
            }
            return IsValueOK(InputWhenChecking.Changed);
        }

        /// <summary>
        /// Runs iwe.CheckNewValue unless the value is faulty, then builds the error text from
        /// GetItemTypeText, adding the DataRepeats maximum when too many responses were chosen. The
        /// text view and DoInputShowError are updated only when this text differs from the one last
        /// shown. The method returns true only when Dlit is ChecksOK, and then also raises
        /// DoInputNewValue with the screen position unless iwc is NeverChanging.
        /// </summary>
        internal bool IsValueOK(InputWhenChecking iwc)
        {
            if (iwe.IevNew.Ies != InputEntryStatus.ManualFaulty)
            {
                iwe.CheckNewValue(iwc);
            }

            String strError = iwe.GetItemTypeText();
            if (iwe.Dlit == DataLogItemTypes.ErrorResponseTooMany)
            {
                strError += " " + AllTexts.INF_Settings_Max + "=" + 
                    ((QuestionEntry)iwe.Entry).DataRepeats.ToString();
            }
            if (strErrorShowing != strError)
            {
                strErrorShowing = strError;

                pdp.DoInputShowError(this, new EventArgsString(strError));
                TextView textMI = v.FindViewById<TextView>(2130903082);
                textMI.Text = strErrorShowing; ;
            }
            if (iwe.Dlit == DataLogItemTypes.ChecksOK)
            {
                if (iwc != InputWhenChecking.NeverChanging)
                {
                    pdp.DoInputNewValue(this, new EventArgsInt(iwe.PositionOnScreen));
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        //-----------------------------------------------
        // Resizing
        public interface FragmentHeightListener
        {
            void FragmentHeight(int FragHeight, string FragTag);
        }

        /// <summary>
        /// If the hosting context does not implement FragmentHeightListener, the cast throws, a
        /// toast shows the message, and mCallback stays null.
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
                Toast.MakeText(context, "Multi fragment, " + ex.Message, ToastLength.Long).Show();
            }

        }

        FragmentHeightListener mCallback;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            view.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
        }

        /// <summary>
        /// times lets the height be reported only on the first global layout pass, and later passes
        /// are ignored. This needs mCallback to have been set in OnAttach.
        /// </summary>
        void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
        {
            if (times < 1)
            {
                Height = View.Height;
                iwe.Height = Height;
                mCallback.FragmentHeight(Height, iwe.Entry.Name);
                times++;
            }
        }

        /// <summary>
        /// Reports the current height again on demand, bypassing the once-only guard in the layout
        /// handler.
        /// </summary>
        public void GetHeightNow()
        {
            Height = v.Height;
            iwe.Height = Height;
            mCallback.FragmentHeight(Height, iwe.Entry.Name);
        }
    }
}
