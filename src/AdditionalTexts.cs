/*
 * Names the kinds of additional text, with Unknown as the zero default.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum AdditionalTexts
	{
		Unknown,
		DataEntry,
		PaperAfter,
		PaperBefore
	}
}
