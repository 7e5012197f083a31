/*
 * Three enums for data input: the mode, the paper or CAPI type, and the destination; each defaults
 * to Unknown.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum DataInputMode
	{
		Unknown,
		Input,
		Verify,
		Update,
		Managed
	}
	public enum DataInputType
	{
		Unknown,
		Paper,
		CAPI
	}

	public enum DataInputWhereTo
	{
		Unknown,
		Central,
		Local,
		FTP,
		FromView
	}
}
