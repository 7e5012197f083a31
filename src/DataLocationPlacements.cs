namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Which pass of data location allocation places an entry: Beginning, Normal or End. Normal is
	/// the default.
	/// </summary>
	public enum DataLocationPlacements
	{
		Normal,
		Beginning,
		End
	}
}
