/*
 * Chooses whether to count responses only or texts only; Unknown is zero.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum DataCountType
	{
		Unknown,
		ResponsesOnly,
		TextsOnly
	}
}
