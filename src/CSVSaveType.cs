/*
 * Destinations for saving CSV data; Unknown is zero and NoSave is five.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum CSVSaveType
	{
		Unknown,
		OriginalFile,
		NewFile,
		Clipboard,
		InputStart,
		NoSave
	}
}
