namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Why the raw data is being gathered in the background: a fresh read, a collate of the lines
	/// already read, or a read again with another treatment of the file.
	/// </summary>
	public enum DataRefreshReason
	{
		None,
		Read,
		Collate,
		Treatment
	}
}
