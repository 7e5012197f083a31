namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// How far loading a data file into the record block has got.
	/// </summary>
	public enum DataReadProgress
	{
		NoData,
		Preparing,
		Extracting,
		CSVColumns,
		CSVData,
		Partial
	}
}
