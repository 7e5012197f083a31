namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Whether an MRlong or MRdouble holds a value.
	/// </summary>
	public enum GeneralTypes
	{
		Unset,
		ValidValue
	}
}
