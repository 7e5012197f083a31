/*
 * Kinds of data file, with Unknown as the zero default.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum DataFileType
	{
		Unknown,
		RawData,
		CSV,
		Spreadsheet,
		Reflect
	}
}
