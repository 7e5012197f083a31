/*
 * Kind of data a column holds: a value, text or date-time.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum ColumnDataType
	{
		Unknown,
		Value,
		Text,
		DateTime
	}
}
