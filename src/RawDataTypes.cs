namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Raw data file forms: ASC text in the local code page, UNI text in UTF-8, the column binary
	/// forms CBA, CBE and CSI, and MRDATA for the records held in memory.
	/// </summary>
	public enum RawDataTypes
	{
		Unknown,
		ASC,
		UNI,
		CBA,
		CBE,
		CSI,
		MRDATA
	}
}
