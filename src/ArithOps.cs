/*
 * Arithmetic operators stored as short values, with Nothing as the zero default.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum ArithOps : short
	{
		Nothing,
		Plus,
		Minus,
		Times,
		Divide
	}
}
