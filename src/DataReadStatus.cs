namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Whether a loaded data file is still usable: New when loaded, Dying once it needs reloading,
	/// Dead once released.
	/// </summary>
	public enum DataReadStatus
	{
		New,
		Dying,
		Dead
	}
}
