namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The kind of an entry in the questionnaire.
	/// </summary>
	public enum EntryTypes
	{
		Question,
		Variable,
		Filter,
		Program,
		GridIn,
		Syntax,
		Table
	}
}
