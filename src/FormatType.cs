namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The kind of value a format setting holds.
	/// </summary>
	public enum FormatType
	{
		Logical,
		Long,
		Character
	}
}
