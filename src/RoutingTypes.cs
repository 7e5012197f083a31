namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Where the interview goes after an answer: on to a named question, or it ends as ineligible
	/// or closed.
	/// </summary>
	public enum RoutingTypes
	{
		Question,
		Ineligible,
		Close
	}
}
