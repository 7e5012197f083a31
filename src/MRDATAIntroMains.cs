namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The first value of an MRDATA record intro, after its length: a raw data line.
	/// </summary>
	public enum MRDATAIntroMains
	{
		RawLine = 3001
	}
}
