namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// How a base filter applies; BaseFilter sorts by this value after the entry position.
	/// </summary>
	public enum FilterTypes
	{
		WholeEntry,
		NotWholeEntry,
		Responses,
		NotResponses,
		OneResponse
	}
}
