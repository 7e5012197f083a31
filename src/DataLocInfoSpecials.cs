/*
 * Special data location items such as job or serial number; Unknown is zero.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum DataLocInfoSpecials
	{
		Unknown,
		JobNumber,
		SerialNumber,
		CardNumber,
		Entry
	}
}
