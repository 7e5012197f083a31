namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Levels of DefStatus under names for what a definition holds: from Detailed up it is held in
	/// its parts, so its text can be rebuilt from them.
	/// </summary>
	public enum DefinitionStatus : short
	{
		Detailed = (short)DefStatus.AllOK
	}
}
