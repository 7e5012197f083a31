namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The text encoding of an interview data file.
	/// </summary>
	public enum InputDataFileEncoding
	{
		UTF8,
		UTF8BOM,
		Locale
	}
}
