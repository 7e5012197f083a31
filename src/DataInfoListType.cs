/*
 * Element type held by a data info list, with None as zero.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum DataInfoListType
	{
		None,
		ResponseNumbers,
		Integers,
		Doubles,
		Strings,
		DateTimes
	}
}
