/*
 * Status of a CATI sample record, with Unknown as the zero default.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum CatiSampleStatus
	{
		Unknown,
		Live,
		Contacted,
		Failed
	}
}
