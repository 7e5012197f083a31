namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The kind of a program entry. ProgramEntry accepts only RandomBegin..RandomEnd, so the types
	/// it takes stay together in that order; Unknown is the unset value.
	/// </summary>
	public enum ProgramEntryTypes
	{
		Unknown,
		RandomBegin,
		RandomEnd
	}
}
