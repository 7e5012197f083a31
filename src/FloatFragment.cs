/*
 * Shows one numeric question from an InputWindowEntry, with its question and instruction text, and
 * turns what is typed into a new value on the entry. OnCreate seeds IevNew from IevOld; Validate
 * parses and checks the input through GetValueNow and IsValueOK, colours the view and reports
 * changed error text to ProjectDetailsPortable. The hosting context must implement
 * IFragmentHeightListener, which gets the view height after the first layout pass. Instances come
 * from NewInstance, which sets iwe and pdp; OnCreate dereferences iwe at once.
 */
namespace VeldaTro.Britenix.Portable.Library
{
    using System;

    public class FloatFragment : Android.App.Fragment
    {
        /// <summary>
        /// Implemented by the hosting context; receives the fragment's measured height and the
        /// entry name as tag.
        /// </summary>
        public interface IFragmentHeightListener
        {
            void FragmentHeight(int FragHeight, string FragTag);
        }

        private IFragmentHeightListener mCallback;
        public int Height { get; set; }
        private Android.Views.View v;
        private Android.Widget.EditText floatInput;
        private Android.OS.Bundle b;
        private InputWindowEntry iwe;
        private ProjectDetailsPortable pdp;
        private string strErrorShowing;

        #region Beware large pieces of code, in your face individual formatting
        public static FloatFragment NewInstance(InputWindowEntry iweIn, ProjectDetailsPortable pdpIn)
        {
            // iwe and pdp are kept in fields; the Arguments Bundle stays empty.
            var floatFragment = new FloatFragment { pdp = pdpIn, iwe = iweIn };
            var args = new Android.OS.Bundle();
            floatFragment.Arguments = args;
            return floatFragment;
        }
        #endregion Beware large pieces of code, in your face individual formatting
        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            b = Arguments;
            // IevNew starts from the old value: a locked answer stays AnswerLock, anything else
            // becomes Untouched until the input is checked.
            if (iwe.IevOld.Ies == InputEntryStatus.AnswerLock)
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.AnswerLock, iwe.IevOld.ObjectValue);
            else
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.Untouched, iwe.IevOld.ObjectValue);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            v = inflater.Inflate(Resource.Layout.floatfrag, container, false);
            var tvQText = v.FindViewById<Android.Widget.TextView>(Resource.Id.txtFloatQuestionText);
            var tvQInstruct = v.FindViewById<Android.Widget.TextView>(Resource.Id.txtFloatQuestionInstruction);
            floatInput = v.FindViewById<Android.Widget.EditText>(Resource.Id.inputFloat);

            var strDualCaption = iwe.StrQuestion + " " + iwe.StrInstruct;
            var chars = strDualCaption.ToCharArray();
            // Any character in the Unicode Arabic block U+0600 to U+06FF right-aligns both
            // captions.
            foreach (var ch in chars)
            {
                if (ch >= '\u0600' && ch <= '\u06ff')
                {
                    tvQText.Gravity = Android.Views.GravityFlags.Right;
                    tvQInstruct.Gravity = Android.Views.GravityFlags.Right;
                }
            }
            tvQText.Text = iwe.StrQuestion;
            tvQInstruct.Text = iwe.StrInstruct;
            if (iwe.IevOld.ObjectValue != null)
            {
                floatInput.Text = iwe.IevOld.ObjectValue.ToString();
            }
            return v;
        }


        public bool Validate()
        {
            var qe = (QuestionEntry)iwe.Entry;
            // An empty input on an entry that allows blanks is accepted at once as a ManualValue
            // with no value; no range check runs and the error text is not updated.
            if (qe.BlankAllowed && string.IsNullOrEmpty(floatInput.Text))
            {
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);
                return true;
            }

            bool boolValid = GetValueNow();

            var tvFloatError = v.FindViewById<Android.Widget.TextView>(Resource.Id.txtFloatError);
            // White background marks success; on failure the view turns IndianRed and the error
            // line goes bold.
            if (boolValid)
            {
                v.SetBackgroundColor(Android.Graphics.Color.White);
                return true;
            }
            else
            {
                v.SetBackgroundColor(Android.Graphics.Color.IndianRed);
                tvFloatError.SetTypeface(tvFloatError.Typeface, Android.Graphics.TypefaceStyle.Bold);
                return false;
            }
        }
        /// <summary>
        /// Turns the input into iwe.IevNew and iwe.Dlit, then judges the result with IsValueOK.
        /// Blank or whitespace text gives an empty ManualValue, text that Qve.IsValidValue rejects
        /// gives ManualFaulty, and a parse failure keeps the old value, marks it faulty and sets
        /// ErrorFaulty.
        /// </summary>
        private bool GetValueNow()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(floatInput.Text))
                {
                    iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);
                    iwe.Dlit = DataLogItemTypes.None;
                }
                else
                {
                    iwe.Dlit = iwe.Qve.IsValidValue(floatInput.Text);

                    if (iwe.Dlit == DataLogItemTypes.None)
                    {
                        double dblValue;
                        dblValue = double.Parse(floatInput.Text);

                        string strValue;
                        // The parsed number goes through the RawDataConvert fixed-width text form
                        // and is parsed back, so the stored value is what that text holds for
                        // DataWidth and, when above zero, DecimalPlaces.
                        if (iwe.Qve.DecimalPlaces > 0)
                            RawDataConvert.PutValueToString(dblValue, iwe.Qve.DataWidth, iwe.Qve.DecimalPlaces, out strValue);
                        else
                            RawDataConvert.PutValueToString(dblValue, iwe.Qve.DataWidth, out strValue);
                        var dblFinalValue = double.Parse(strValue);
                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, dblFinalValue);
                    }
                    else
                        iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty);
                }
            }
            catch (Exception)
            {
                iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty, iwe.IevOld.ObjectValue);
                iwe.Dlit = DataLogItemTypes.ErrorFaulty;
            }
            return IsValueOK(InputWhenChecking.Changed);
        }
        /// <summary>
        /// CheckNewValue is skipped for a faulty value, so the error type already set is kept. The
        /// message is the item type text, plus the valid range on any error; it goes to pdp and the
        /// error TextView only when it differs from the one last shown, so repeated checks raise no
        /// repeated events.
        /// </summary>
        internal bool IsValueOK(InputWhenChecking iwc)
        {
            if (iwe.IevNew.Ies != InputEntryStatus.ManualFaulty)
                iwe.CheckNewValue(iwc);

            var msg = iwe.GetItemTypeText();
            if (iwe.Dlit != DataLogItemTypes.None)
                msg += " " + iwe.Entry.ShowValidRange();

            if (strErrorShowing != msg)
            {
                strErrorShowing = msg;
                pdp.DoInputShowError(this, new EventArgsString(msg));

                var tvFloatError = v.FindViewById<Android.Widget.TextView>(Resource.Id.txtFloatError);
                tvFloatError.Text = strErrorShowing;
            }
            return iwe.Dlit == DataLogItemTypes.None ? true : false;
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
            try
            {
                // If the host does not implement IFragmentHeightListener, the cast throws, a toast
                // shows the error and mCallback stays null.
                mCallback = (IFragmentHeightListener)context;
            }
            catch (Exception ex)
            {
                Android.Widget.Toast.MakeText(context, "Float fragment, " + ex.Message, Android.Widget.ToastLength.Long).Show();
            }
        }
        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            view.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
        }
        int times = 0;
        private void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
        {
            // times limits this to the first layout pass; later passes leave Height and iwe.Height
            // unchanged.
            if (times < 1)
            {
                Height = this.View.Height;
                iwe.Height = this.Height;
                mCallback.FragmentHeight(Height, iwe.Entry.Name);
                times += 1;
            }
        }
    }

}
