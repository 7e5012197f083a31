namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// What to do with raw data positions no entry uses: ignore them, count them, or count and list
	/// each one in the data log.
	/// </summary>
	public enum DataNotReferenced
	{
		Ignore,
		CountOnly,
		CountAndList
	}
}
