namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The order raw lines are sorted in.
	/// </summary>
	public enum RawLinePositionOrders
	{
		Position,
		Serial,
		SerialAndCard
	}
}
