namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The outcome of checking one response number against its entry.
	/// </summary>
	public enum ResponseValids
	{
		Faulty,
		Valid,
		OutOfRange,
		Invalid,
		Refused,
		Unallocated,
		Filtered
	}
}
