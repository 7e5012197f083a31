namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The result of reading a field from a raw record: a good value, an empty field, or a field
	/// that holds something other than a value.
	/// </summary>
	public enum DataValueTypes
	{
		Good,
		Blank,
		Faulty
	}
}
