namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Which rows to take, by the selected column (column 3) of the data table.
	/// </summary>
	public enum DataSelected
	{
		All,
		ColumnSelectedOnly,
		NotColumnSelectedOnly
	}
}
