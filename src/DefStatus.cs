namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// How far a definition has been checked. The order matters: each check stage of
	/// CheckFilterClass goes on only from the level the stage before it sets (SyntaxOK, RefsOK,
	/// AllOK), definitions are rebuilt from their parts from AllOK up, and formats from NameError up.
	/// </summary>
	public enum DefStatus : short
	{
		NotChecked,
		Faulty,
		NameError,
		SyntaxOK,
		RefsOK,
		AllOK
	}
}
