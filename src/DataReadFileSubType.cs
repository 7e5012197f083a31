namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The data file's own type, named after its extension.
	/// </summary>
	public enum DataReadFileSubType
	{
		Unknown,
		asc,
		uni,
		cba,
		cbe,
		csi,
		qpsmrda,
		csv,
		txt,
		xml,
		xls,
		xlsx,
		xlsm,
		qrfx,
		qrf
	}
}
