namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// How far reading a raw data file has got.
	/// </summary>
	public enum RawDataProgress
	{
		NoData,
		CheckingType,
		ScanningFile,
		SortingLines,
		Collating,
		Partial
	}
}
