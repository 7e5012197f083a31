/*
 * Source formats for CSV data, with Unknown as the zero default.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum CSVFileType
	{
		Unknown,
		qpsmrdaView,
		FromString,
		CSV,
		qpsmrda,
		XML,
		tripleS,
		Excel8,
		Excel12
	}
}
