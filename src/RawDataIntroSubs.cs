namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The second value of an MRDATA record intro: whether the record is text or column binary.
	/// </summary>
	public enum RawDataIntroSubs
	{
		RawLineUnicode = 101,
		RawLineBinary = 102
	}
}
