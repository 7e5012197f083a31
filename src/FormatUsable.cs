namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Where a format setting may be used: Unknown and Obsolete are not usable, the CL kinds are.
	/// </summary>
	public enum FormatUsable
	{
		Unknown,
		Obsolete,
		CLPrint,
		CLCompile,
		CLExecute
	}
}
