/*
 * Card kinds, Fixed or Optional, with Unknown as the zero default.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum CardTypes
	{
		Unknown,
		Fixed,
		Optional
	}
}
