namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Session columns filled in by the record block when empty. None (zero) is an ordinary column.
	/// </summary>
	public enum DataSessionType
	{
		None = 0,
		ZZZSEQ,
		ZZZRAN,
		ZZZUNS,
		ZZZDTS,
		ZZZTMS,
		ZZZCNS
	}
}
