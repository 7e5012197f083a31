namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// What a column of a sample data file holds, as SampleDataColumns divides them: the serial,
	/// the record key, a telephone number, or any other data.
	/// </summary>
	public enum SampleColumnType
	{
		Other,
		Serial,
		Key,
		Number
	}
}
