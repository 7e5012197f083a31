/*
 * NotUsed is -1 and ColumnFile to ColumnInput are 0 to 4, so ReservedDataColumns is 5.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum DataConstants
	{
		NotUsed = -1,
		ColumnFile,
		ColumnSerial,
		ColumnSequence,
		ColumnSelected,
		ColumnInput,
		ReservedDataColumns
	}
}
