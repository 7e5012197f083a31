/*
 * Records microphone audio for one question entry while it shows that entry's question and
 * instruction text. OnAttach configures a MediaRecorder and its output file. OnCreate, which the
 * fragment lifecycle runs after OnAttach, prepares and starts the recorder, and Validate stops and
 * releases it. The recorder field is the shared state, and null means setup failed or recording
 * has ended.
 */
using System;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Media;
using VeldaTro.Britenix.Portable.Library;

namespace VeldaTro.Britenix
{
	public class RecordingFragment : Fragment
	{
		private View v;
		private InputWindowEntry iwe;
		private ProjectDetailsPortable pdp;
		private MediaRecorder recorder;

		/// <summary>
		/// The entry and project go into fields, not into the empty arguments bundle.
		/// </summary>
		public static RecordingFragment NewInstance(InputWindowEntry iweIn, ProjectDetailsPortable pdpIn)
		{
			var SRF = new RecordingFragment();
			var args = new Bundle();
			SRF.Arguments = args;
			SRF.iwe = iweIn;
			SRF.pdp = pdpIn;
			return SRF;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Null here means OnAttach could not set up the recorder, so nothing is recorded.
			if (recorder == null)
			{
				return;
			}
			try
			{
				recorder.Prepare();
			}
			catch (Exception ex)
			{
				throw ex;
			}

			recorder.Start();
		}
		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			try
			{
				recorder = new MediaRecorder(context);
				recorder.SetAudioSource(AudioSource.Mic);
				recorder.SetOutputFormat(OutputFormat.ThreeGpp);
				recorder.SetAudioEncoder(AudioEncoder.AmrNb);
				string output;
				// Example: project "P" and entry text "Q1" give "<app data folder>/P Q1.3gpp"; a
				// null Entry leaves "P .3gpp".
				output = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/" + pdp.ProjectName + " " + iwe.Entry?.ToString() + ".3gpp";
				recorder.SetOutputFile(output);
			}
			catch (Exception E)
			{
				// Any setup failure, including a null pdp or iwe while the path is built, frees
				// the recorder, so OnCreate skips recording.
				recorder?.Release();
				recorder = null;
				Toast.MakeText(context, "Recording fragment, " + E.Message, ToastLength.Long).Show();
			}

		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			v = inflater.Inflate(Resource.Layout.RecordingLayout, container, false);
			if (iwe != null)
			{
				var tvQuestion = v.FindViewById<TextView>(Resource.Id.RecordQuestionView);
				var tvInstruction = v.FindViewById<TextView>(Resource.Id.RecordInstructionView);
				//Check for Arabic text and right-align if so
				string strToShow = iwe.StrQuestion + " " + iwe.StrInstruct;
				var chars = strToShow.ToCharArray();
				foreach (char c in chars)
				{
					// 0x600 to 0x6FF is the Unicode Arabic block, and a single such character
					// right-aligns both views.
					if (c >= 0x600 && c <= 0x6ff)
					{
						tvQuestion.Gravity = GravityFlags.Right;
						tvInstruction.Gravity = GravityFlags.Right;
						break;
					}
				}
				tvQuestion.Text = iwe.StrQuestion;
				tvInstruction.Text = iwe.StrInstruct;
			}
			return v;
		}
		/// <summary>
		/// The recorder is set to null afterwards, so a second call, or one after a failed setup,
		/// stops nothing.
		/// </summary>
		public bool Validate()
		{
			recorder?.Stop();
			recorder?.Release();
			recorder = null;
			// Always true, so a recording never blocks validation.
			return true;
		}
	}
}
