namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Severity of a data log: DataLog keeps the highest level added, so the members run from the
	/// least to the most severe.
	/// </summary>
	public enum DataLogLevels
	{
		None,
		Information,
		Warning,
		Error,
		Abort
	}
}
