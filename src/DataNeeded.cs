namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Which forms of a raw record are wanted: the column binary, the string, or both.
	/// </summary>
	public enum DataNeeded
	{
		BinaryOnly,
		StringOnly,
		Both
	}
}
