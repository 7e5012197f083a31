namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The kind of file a project was read from.
	/// </summary>
	public enum FileTypeInUse
	{
		UnicodeQDF,
		QPSMRinput
	}
}
