using System;

namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Switches of one response, held together as bit flags (stored in the "RF" attribute).
	/// </summary>
	[Flags]
	public enum ResponseFlags
	{
		RefuseInput = 1,
		SuspendInput = 1 << 1,
		RejectEmbedded = 1 << 2,
		RejectSupplemental = 1 << 3,
		SingleOnly = 1 << 4,
		Suppress = 1 << 5,
		ZeroSuppress = 1 << 6,
		IgnoreFilter = 1 << 7,
		FixedPosition = 1 << 8,
		RankBegin = 1 << 9,
		RankEnd = 1 << 10,
		PageThrow = 1 << 11,
		BaseForFollowing = 1 << 12,
		NoFigures = 1 << 13,
		Sum = 1 << 14,
		Ignore = 1 << 15,
		PrintOnly = 1 << 16,
		LayoutBlank = 1 << 17,
		LayoutDash = 1 << 18,
		LayoutUnderline = 1 << 19
	}
}
