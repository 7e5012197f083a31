/*
 * Outcome codes for paste and reference changes, with Unknown as zero.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum ChangeInfoTypes
	{
		Unknown,
		PasteOK,
		PasteProgram,
		PasteDuplicate,
		ReferenceOK,
		ReferenceFaulty,
		ReferenceRemove
	}
}
