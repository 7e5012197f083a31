namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The direction of a sort.
	/// </summary>
	public enum SortOrderPortable
	{
		Ascending,
		Descending
	}
}
