namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Whether data locations are allocated automatically or set by hand.
	/// </summary>
	public enum DataLocationTreatments
	{
		Automatic,
		Manual
	}
}
