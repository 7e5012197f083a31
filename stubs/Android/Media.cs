// Stand-in for Android: Android.Media's MediaRecorder, which records nothing.
using Android.Content;

namespace Android.Media
{
    public enum AudioSource
    {
        Mic = 1,
    }

    public enum OutputFormat
    {
        ThreeGpp = 1,
    }

    public enum AudioEncoder
    {
        AmrNb = 1,
    }

    /// <summary>Accepts its settings and its start and stop; no sound is recorded and no file written.</summary>
    public class MediaRecorder : Java.Lang.Object
    {
        public MediaRecorder(Context context)
        {
        }

        public void SetAudioSource(AudioSource audioSource)
        {
        }

        public void SetOutputFormat(OutputFormat outputFormat)
        {
        }

        public void SetAudioEncoder(AudioEncoder audioEncoder)
        {
        }

        public void SetOutputFile(string path)
        {
        }

        public void Prepare()
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Release()
        {
        }
    }
}
