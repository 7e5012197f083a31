namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// What a filter entry is for: a plain filter, or a hold filter that holds back the records
	/// for which it is true.
	/// </summary>
	public enum FilterEntryTypes
	{
		Normal,
		Hold
	}
}
