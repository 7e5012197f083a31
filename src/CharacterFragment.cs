/*
 * An Android fragment that edits one free-text answer and checks it as it changes. NewInstance
 * stores the entry and project, OnCreate seeds the working value from the old one, and
 * OnCreateView fills the titles and text box. A caller then runs Validate, which goes through
 * GetValueNow and IsValueOK. These set the entry's status and log item type, ask the project to
 * show errors or move on, and colour the view. The host activity must implement
 * FragmentHeightListener, because the first layout pass reports the fragment height to it.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;

namespace VeldaTro.Britenix.Portable.Library
{
    public class CharacterFragment : Fragment
    {
        //######################################################################################
        #region Initialise

        EditText Input;
        View v;
        Bundle b;
        /// <summary>
        /// The entry being edited, set only through NewInstance; a fragment built any other way has
        /// a null iwe, and OnCreate and OnCreateView then skip their setup.
        /// </summary>
        InputWindowEntry iwe;
        ProjectDetailsPortable pdp;
        /// <summary>
        /// Last error text shown, so IsValueOK raises the error event and relabels the view only
        /// when the text differs; it starts null.
        /// </summary>
        String strErrorShowing;
        /// <summary>
        /// Counts height reports so the layout handler passes the height on once.
        /// </summary>
        Int32 times = 0;

        // define the fragment activity in WindowInput ready to set the height
        public interface FragmentHeightListener
        {
            void FragmentHeight(Int32 FragHeight, String FragTag);
        }

        /// <summary>
        /// Set in OnAttach from the host context; stays null when the host does not implement the
        /// interface.
        /// </summary>
        FragmentHeightListener mCallback;

        public Int32 Height { set; get; }

        #endregion
        //######################################################################################
        #region Initialise Fragment

        public static CharacterFragment NewInstance(InputWindowEntry iweIn, ProjectDetailsPortable pdpIn)
        {
            // data structure
            CharacterFragment frag1 = new CharacterFragment();

            frag1.iwe = iweIn;
            frag1.pdp = pdpIn;
            // The bundle is left empty; the entry and project travel in fields, not in the
            // arguments.
            Bundle b = new Bundle();
            frag1.Arguments = b;
            return frag1;
        } 

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            b = this.Arguments;

            if (iwe == null)
            {
                return;
            }

            // A locked answer keeps AnswerLock in the working value; both branches carry the old
            // object value forward unchanged.
            if (iwe.IevOld.Ies == InputEntryStatus.AnswerLock)
            {
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.AnswerLock, iwe.IevOld.ObjectValue);
            }
            else
            {
                // dont alter row status unless changes are made
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.Untouched, iwe.IevOld.ObjectValue);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // With attachToRoot false, the container only supplies layout parameters and the
            // caller adds the view.
            v = inflater.Inflate(Resource.Layout.FragmentCharacter, container, false);

            if (iwe != null)
            {
                TextView tv1 = v.FindViewById<TextView>(Resource.Id.title1);
                TextView tv2 = v.FindViewById<TextView>(Resource.Id.title2);
                Input = v.FindViewById<EditText>(Resource.Id.CharacterInput);

                tv1.Text = iwe.StrQuestion;
                tv2.Text = iwe.StrInstruct;

                // character case
                if (iwe.Entry.EntryType == EntryTypes.Question)
                {
                    QuestionEntry qe = (QuestionEntry)iwe.Entry;
                    // CaseUpper takes priority when both flags are set; the all-caps filter
                    // converts typed letters, while the lower-case branch only turns off all-caps
                    // display.
                    if (qe.CaseUpper)
                    {
                        Input.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterAllCaps() });
                    }
                    else if (qe.CaseLower)
                    {
                        Input.SetAllCaps(false);
                    }
                }
                    
                // Prefills the box with the previous answer so an unchanged entry shows its stored
                // value.
                if (iwe.IevOld.ObjectValue != null)
                {
                    Input.Text = iwe.IevOld.ObjectValue.ToString();
                }
            }

            return v;
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        #endregion
        //######################################################################################
        #region Calculate value and icon when data changes (return true when mandatory and OK) 

        public Boolean Validate()
        {
            // Assumes the entry is a QuestionEntry; any other entry type makes this cast throw.
            QuestionEntry qe = (QuestionEntry)iwe.Entry;

            // if blank allowed, skip checking this item

            if (qe.BlankAllowed)
            {
                // An empty box with blanks allowed is accepted at once, skipping GetValueNow; an
                // edited entry is reset to a blank value with no log item.
                if (string.IsNullOrEmpty(Input.Text) == true)
                {
                    // Untouched and locked rows keep their status, so a blank that was never
                    // edited is not recorded as a manual change.
                    if (iwe.IevNew.Ies != InputEntryStatus.Untouched && iwe.IevNew.Ies != InputEntryStatus.AnswerLock)
                    {
                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);
                        iwe.Dlit = DataLogItemTypes.None;
                    }
                    return true;
                }
            }

            // big checking 

            if (GetValueNow() == true)
            {
                // White marks a passing value and IndianRed a failing one, so the whole fragment
                // shows the result.
                v.SetBackgroundColor(Color.White);
                return true;
            }
            else
            {
                v.SetBackgroundColor(Color.IndianRed);
                return false;
            }
        }

        // check input value, set Ies and OR validity as necessary
        private Boolean GetValueNow()
        {
            // Any exception while checking marks the entry faulty with ErrorFaulty, keeping the
            // old object value rather than the typed text.
            try
            {
                // blank is valid but not mandatory

                if (string.IsNullOrWhiteSpace(Input.Text) == true)
                {
                    // Whitespace-only text counts as blank here, while Validate's blank shortcut
                    // uses IsNullOrEmpty; so "  " with blanks allowed skips the shortcut but still
                    // lands here as an empty manual value.
                    iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);
                    iwe.Dlit = DataLogItemTypes.None;
                }
                else
                {
                    // trailing spaces are messy

                    string strText = Input.Text.TrimEnd();

                    // The returned log item type is None when the trimmed text passes; any other
                    // value sends the entry to ManualFaulty below.
                    iwe.Dlit = iwe.Qve.IsValidValue(strText);

                    if (iwe.Dlit == DataLogItemTypes.None)
                    {
                        // check if value is what we want
                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, strText);

                        // run check when user finishes typing - skip blank entries
                        if (iwe.Qve != null && iwe.Qve.MoveOnFull && strText.Length == iwe.Qve.DataWidth)
                        {
                            if (IsValueOK(InputWhenChecking.Changed))
                            {
                                // need to move on - make sure user wasn't on last entry
                                pdp.DoInputCompletedEntry(this, new EventArgsComplete(false, true));
                            }
                        }
                    }
                    else
                    {
                        // int fail, ded/log fail
                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty);
                    }
                }

                // don't set value label until later
            }
            catch
            {
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty, iwe.IevOld.ObjectValue);
                iwe.Dlit = DataLogItemTypes.ErrorFaulty;
            }
            // The result always comes from IsValueOK, so on the move-on path the check runs a
            // second time with the same Changed reason.
            return IsValueOK(InputWhenChecking.Changed);
        }
        #endregion
        //######################################################################################
        #region Display icon and text depending on validity

        internal Boolean IsValueOK(InputWhenChecking iwc)
        {
            // A faulty value skips CheckNewValue, so the log item type set while parsing stays in
            // place.
            if (iwe.IevNew.Ies != InputEntryStatus.ManualFaulty)
            {
                iwe.CheckNewValue(iwc);
            }

            // pop up error window but only when needed
            String strNew = iwe.GetItemTypeText();
            if (strErrorShowing != strNew)
            {
                strErrorShowing = strNew;
                // The error event and the title3 label change together, only when the text differs
                // from the last one shown.
                pdp.DoInputShowError(this, new EventArgsString(strNew));

                // label the fragment
                TextView tv3 = v.FindViewById<TextView>(Resource.Id.title3);
                tv3.Text = strErrorShowing;
            }

            // Only an entry with no log item counts as OK; any recorded issue returns false.
            if (iwe.Dlit == DataLogItemTypes.None)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        //######################################################################################
        #region Initialise the fragment - get the height of the container
        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            // catch the fragment height
            try
            {
                // The cast throws when the host does not implement FragmentHeightListener; the
                // catch shows the message as a toast and leaves mCallback null.
                mCallback = (FragmentHeightListener)context;
            }
            catch (Exception e)
            {
                Toast.MakeText(context, "Character fragment, " + e.Message, ToastLength.Long).Show();
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // this is the only way found to get the height when the fragment is called
            view.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
        }

        void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
        {
            // Only the first pass reports, storing the height on the entry and passing it with the
            // entry name as the tag.
            if (times < 1)
            {
                Height = View.Height;
                iwe.Height = Height;

                // this is where the value is passed to the ffriendly version of WindowManager, where in the master code I used the WindowManager object directly
                mCallback.FragmentHeight(Height, iwe.Entry.Name);
                times++;
            }
        }

        #endregion
        //######################################################################################
    }
}
