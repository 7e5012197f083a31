/*
 * Bit flags for analysis options; setting both together gives the value 3.
 */
using System;

namespace VeldaTro.Britenix.Portable.Library
{
	[Flags]
	public enum AnalysisFlags
	{
		ZeroSuppress = 1,
		PercentCumulative = 2
	}
}
