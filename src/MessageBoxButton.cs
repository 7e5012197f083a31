namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The buttons a message box shows.
	/// </summary>
	public enum MessageBoxButton
	{
		OK
	}
}
