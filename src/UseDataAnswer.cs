namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Whether data held can be used now.
	/// </summary>
	public enum UseDataAnswer
	{
		YesUse
	}
}
