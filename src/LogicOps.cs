namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Logical operators waiting on the stack while a filter definition is worked out.
	/// </summary>
	public enum LogicOps
	{
		Nothing,
		And,
		Or,
		Not
	}
}
