/*
 * Stages of loading CSV data, from NoData at zero up to Ready.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum CSVDataProgress
	{
		NoData,
		Preparing,
		LoadFile,
		Partial,
		Ready
	}
}
