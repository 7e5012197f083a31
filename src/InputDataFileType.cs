namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The kind of data file an interview reads from or writes to.
	/// </summary>
	public enum InputDataFileType
	{
		Unknown,
		UTF8_CSV,
		MBCS_ASC,
		UTF8_UNI,
		Binary,
		Spreadsheet,
		Reflect
	}
}
