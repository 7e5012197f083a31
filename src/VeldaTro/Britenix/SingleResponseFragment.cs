/*
 * Shows a single-choice question as a radio group and turns the checked button into the entry's
 * new value. NewInstance hands over the entry and project, and OnCreate seeds the new value from
 * the old one. OnCreateView builds one button per shown response, and Validate stores and checks
 * the choice through GetValueNow and IsValueOK. Checked states are kept in the arguments bundle,
 * keyed by button text: OnPause and OnSaveInstanceState write them and OnResume reads them back.
 * The layout height goes to the host activity through FragmentHeightListener, once after the first
 * layout and again on GetHeightNow.
 */
using System;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Graphics;
using System.Collections.Generic;
using VeldaTro.Britenix.Portable.Library;

namespace VeldaTro.Britenix
{
	public class SingleResponseFragment : Fragment
	{
		//For height calculation need to recognise RadioButtons
		private List<RadioButton> rbs;
		private RadioGroup rg;
		private View v;
		/// <summary>
		/// The arguments bundle, reused to remember which button text was checked across pause and
		/// resume.
		/// </summary>
		private Bundle b;
		private InputWindowEntry iwe;
		private ProjectDetailsPortable pdp;
		/// <summary>
		/// The host activity, cast in OnAttach; it stays null if the host does not implement
		/// FragmentHeightListener.
		/// </summary>
		private FragmentHeightListener mCallback;

		public int Height { get; set; }
		int selection; //If >= 0 then the radio button number selected
		/// <summary>
		/// Number of checked buttons counted by Validate; GetValueNow stores a response only when
		/// it is above 0.
		/// </summary>
		int selected;
		/// <summary>
		/// Last error text shown, so IsValueOK refreshes the status view only when the text
		/// changes.
		/// </summary>
		string strErrorShowing;
		public static SingleResponseFragment NewInstance(InputWindowEntry iweIn, ProjectDetailsPortable pdpIn)
		{
			var SRF = new SingleResponseFragment();
			var args = new Bundle();
			SRF.pdp = pdpIn;
			SRF.iwe = iweIn;
			SRF.Arguments = args;
			return SRF;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			b = Arguments;
			// A locked answer keeps its lock status and anything else starts as Untouched; both
			// carry over the old value.
			if (iwe.IevOld.Ies == InputEntryStatus.AnswerLock)
			{
				iwe.IevNew = new InputEntryValue(0, InputEntryStatus.AnswerLock, iwe.IevOld.ObjectValue);
			}
			else
			{
				iwe.IevNew = new InputEntryValue(0, InputEntryStatus.Untouched, iwe.IevOld.ObjectValue);
			}
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			v = inflater.Inflate(Resource.Layout.TwoCueLayout, container, false);
			var tv1 = v.FindViewById<TextView>(Resource.Id.SingleCueView1);
			var tv2 = v.FindViewById<TextView>(Resource.Id.SingleCueView2);
			rg = v.FindViewById<RadioGroup>(Resource.Id.SingleCuePossibles);
			tv1.Text = iwe.StrQuestion;
			tv2.Text = iwe.StrInstruct;
			rbs = new List<RadioButton>();
			//Check for Arabic text and right-align if so
			string strToShow = iwe.StrQuestion + " " + iwe.StrInstruct;
			var chars = strToShow.ToCharArray();
			bool IsArabic = false;
			foreach (char c in chars)
			{
				if (c >= 0x600 && c <= 0x6ff)
				{
					tv1.Gravity = GravityFlags.Right;
					tv2.Gravity = GravityFlags.Right;
					IsArabic = true;
					break;
				}
			}
			for (int i = 0; i < iwe.RcToShow.Count; i++)
			{
				Response rc = iwe.RcToShow[i];
				bool blSelected = false;
				// Only the first entry of SelectedResps is compared with this response number.
				if (iwe.SelectedResps.Count > 0 && iwe.SelectedResps[0] == rc.ResponseNumber)
				{
					blSelected = true;
				}
				string strText = rc.Text;
				//Strip out square brackets and carry forward if any
				if (strText != null && strText.Contains('['))
				{
					// Text with square brackets is rebuilt by CarryForwardText, which is passed
					// IndexEntry + 1.
					strText = iwe.Irb.CarryForwardText(iwe.Irc.iri, iwe.IndexEntry + 1, strText);
				}
				// The button Id is the index into RcToShow and rbs, not the response number;
				// rg.Check, Validate and GetValueNow all rely on this.
				RadioButton rb = new RadioButton(Context) { Text = strText, Id = i };
				if (IsArabic)
				{
					rb.Gravity = GravityFlags.Right;
					rb.LayoutDirection = LayoutDirection.Rtl;
					rb.SetPadding(10, 0, 50, 0);
				}
				if (blSelected)
				{
					rb.Checked = true;
					rg.Check(i);
				}
				rg.AddView(rb);
				rbs.Add(rb);
			}
			// Called directly so that a state saved in the bundle overrides the preselection just
			// made.
			OnResume();
			return v;
		}
		public override void OnPause()
		{
			base.OnPause();
			//This only for rotation not for error tracing into the IDE
			if (rbs != null && rbs.Count > 0)
			{
				foreach (RadioButton rb in rbs)
				{
					// Keys are the button texts, so two responses with the same text share one
					// key.
					b.PutBoolean("" + ((TextView)rb).Text, rb.Checked);
				}
			}
		}
		public override void OnResume()
		{
			base.OnResume();
			if (rbs != null && rbs.Count > 0)
			{
				int iPos = 0;
				// Example: with buttons "Yes" and "No" and "No" saved as true, the loop stops at 1
				// and checks Id 1; with nothing saved, iPos reaches the count and the current
				// check is left alone.
				foreach (RadioButton rb in rbs)
				{
					if (b.GetBoolean("" + ((TextView)rb).Text))
					{
						break;
					}
					iPos++;
				}
				if (iPos < rbs.Count)
				{
					rg.Check(iPos);
				}
			}
		}
		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			try
			{
				// If the host does not implement FragmentHeightListener, the cast fails and only a
				// toast is shown.
				mCallback = (FragmentHeightListener)context;
			}
			catch (Exception ex)
			{
				Toast.MakeText(context, "Single fragment, " + ex.Message, ToastLength.Long).Show();
			}
		}
		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			// Writes to the arguments bundle b rather than outState, which is where OnResume reads
			// from.
			foreach (RadioButton rb in rbs)
			{
				b.PutBoolean("" + ((TextView)rb).Text, rb.Checked);
			}
		}

		public bool Validate()
		{
			TextView tvStatus = v.FindViewById<TextView>(Resource.Id.SingleCueStatus);
			selected = 0;
			selection = -1;
			// selection ends as the Id of the last checked button, or -1 when no button is
			// checked.
			foreach (RadioButton rb in rbs)
			{
				if (rb.Checked)
				{
					selected++;
					selection = rb.Id;
				}
			}
			QuestionEntry qe = (QuestionEntry)iwe.Entry;
			// An unanswered optional question, or one with no responses, passes without changing
			// IevNew, so the value set in OnCreate stands.
			if (qe.BlankAllowed || rbs.Count == 0)
			{
				if (selected <= 0)
				{
					return true;
				}
			}
			if (GetValueNow())
			{
				v.SetBackgroundColor(Color.White);
				return true;
			}
			// On failure the whole view turns red and the status text set by IsValueOK turns bold.
			v.SetBackgroundColor(Color.IndianRed);
			tvStatus.SetTypeface(tvStatus.Typeface, TypefaceStyle.Bold);

			return false;
		}
		private bool GetValueNow()
		{
			try
			{
				// selection is the button Id, which equals the index into RcToShow.
				if (iwe.RcToShow.Count > 0 && selected > 0)
				{
					int iWhichButton = selection;
					Response rc = iwe.RcToShow[iWhichButton];
					int iResponse = rc.ResponseNumber;
					iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, iResponse);
					//A response may route to closing the interview
					var qr = (QuestionResponse)rc;
					if (qr.RoutingAfter != null)
					{
						if (qr.RoutingAfter.RoutingType == RoutingTypes.Close)
						{
							// Close and Ineligible routings ask the project to end the interview
							// as soon as the value is stored, before IsValueOK runs.
							pdp.DoInputCloseInterview(this, new EventArgsInt((int)InputWhyZZZEND.Finished));
						}
						else if (qr.RoutingAfter.RoutingType == RoutingTypes.Ineligible)
						{
							pdp.DoInputCloseInterview(this, new EventArgsInt((int)InputWhyZZZEND.Ineligible));
						}
					}
				}
				else
				{
					// With no selection, a ManualValue with no value is stored for the checks
					// below to judge.
					iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue);
				}
				if (IsValueOK(InputWhenChecking.Changed))
				{

					return true;
				}
			}
			catch (Exception ex)
			{
				// Any exception keeps the old value, marks it ManualFaulty, sets Dlit to
				// ErrorFaulty and leads to false.
				iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualFaulty, iwe.IevOld.ObjectValue);
				iwe.Dlit = DataLogItemTypes.ErrorFaulty;
			}
			return false;
		}

		internal bool IsValueOK(InputWhenChecking iwc)
		{
			// A faulty value is not rechecked, so Dlit keeps the error already set.
			if (iwe.IevNew.Ies != InputEntryStatus.ManualFaulty)
			{
				iwe.CheckNewValue(iwc);
			}
			//Put this message on the screen if it's changed.
			string strErrorNow = iwe.GetItemTypeText();
			// Example: the same error text twice in a row raises DoInputShowError only once.
			if (strErrorShowing != strErrorNow)
			{
				strErrorShowing = strErrorNow;
				pdp.DoInputShowError(this, new EventArgsString(strErrorNow));
				TextView tvStatus = v.FindViewById<TextView>(Resource.Id.SingleCueStatus);
				tvStatus.Text = strErrorShowing;
			}
			if (iwe.Dlit == DataLogItemTypes.NoError)
			{
				// Only a changed value scrolls the entry into view.
				if (iwc == InputWhenChecking.Changed)
				{
					//Scroll the active entry to where it can be seen by the user
					pdp.DoInputNewValue(this, new EventArgsInt(iwe.PositionOnScreen));
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// selection is set in Validate, and is -1 when no button is checked, so that nothing
		/// routes.
		/// </summary>
		public InputWhyZZZEND IsRoutingToEnd()
		{
			//If the response routes to Close or Ineligible then finish here after storing this response.
			if (selection >= 0 && selection < iwe.RcToShow.Count)
			{
				// An item that is not a QuestionResponse gives Unknown.
				if (iwe.RcToShow[selection] is QuestionResponse)
				{
					QuestionResponse qr = (QuestionResponse)iwe.RcToShow[selection];
					if (qr.RoutingAfter != null)
					{
						if (qr.RoutingAfter.RoutingType == RoutingTypes.Close)
							return InputWhyZZZEND.Finished;
						if (qr.RoutingAfter.RoutingType == RoutingTypes.Ineligible)
							return InputWhyZZZEND.Ineligible;
					}
				}
			}
			return InputWhyZZZEND.Unknown;
		}
		/// <summary>
		/// The host activity implements this to receive a fragment's height and tag; the tag passed
		/// is the entry name.
		/// </summary>
		public interface FragmentHeightListener
		{
			void FragmentHeight(int FragHeight, string FragTag);
		}
		/// <summary>
		/// Counts reports from the layout listener, which sends only the first one.
		/// </summary>
		int times;

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			// GlobalLayout fires on every layout pass; the times guard limits the report to the
			// first pass after creation.
			view.ViewTreeObserver.GlobalLayout += (s, e) =>
			{
				if (times < 1)
				{
					//The smallest layout
					Height = v.Height;
					//This required to sort out anything bigger than one screen.
					iwe.Height = Height;
					mCallback.FragmentHeight(Height, iwe.Entry.Name);
					times++;
				}
			};
		}
		/// <summary>
		/// Reports the current height on request without the times guard, so later size changes can
		/// be sent.
		/// </summary>
		public void GetHeightNow()
		{
			Height = v.Height;
			//This required to sort out anything bigger than one screen.
			iwe.Height = Height;
			mCallback.FragmentHeight(Height, iwe.Entry.Name);
		}
	}

}
