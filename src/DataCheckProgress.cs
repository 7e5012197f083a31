/*
 * Stages of a data check, from NoData at zero up to Ready at five.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum DataCheckProgress
	{
		NoData,
		Empty,
		Preparing,
		Checking,
		Partial,
		Ready
	}
}
