namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Whether a kind of warning is shown: NoSet (not decided yet, treated as NotAsked), NotAsked
	/// (shown, the user has not been asked) or NoShow (not shown).
	/// </summary>
	public enum WarningsToShow
	{
		NoSet,
		NotAsked,
		NoShow
	}
}
