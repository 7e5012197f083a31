// Stand-in for Android: Android.Text input filters (IInputFilter, InputFilterAllCaps).
namespace Android.Text
{
    /// <summary>Changes text as it is put into an edit box.</summary>
    public interface IInputFilter
    {
        string Filter(string source);
    }

    /// <summary>Turns letters to capitals.</summary>
    public class InputFilterAllCaps : Java.Lang.Object, IInputFilter
    {
        public string Filter(string source)
        {
            return source.ToUpperInvariant();
        }
    }
}
