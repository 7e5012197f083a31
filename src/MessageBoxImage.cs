namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The kind of message a message box shows.
	/// </summary>
	public enum MessageBoxImage
	{
		Information,
		Error
	}
}
