/*
 * Bit flags recording the outcomes of data edit checks, with None as 0; results combine by OR, so
 * Hold with ResponseInvalid gives 1026.
 */
using System;

namespace VeldaTro.Britenix.Portable.Library
{
	[Flags]
	public enum DataEditChecks
	{
		None = 0,
		Clean = 1,
		Hold = 2,
		Empty = 16,
		EmptyWithReject = 32,
		NotEmpty = 64,
		ResponseOutOfRange = 512,
		ResponseInvalid = 1024,
		ResponseFiltered = 2048,
		ResponseRefused = 4096,
		ResponseUnallocated = 8192,
		ResponseSingleOnly = 32768,
		ResponseRefusedAsInvalid = 65536,
		ResponseUnallocatedAsInvalid = 131072,
		ValueOutOfRange = 1048576
	}
}
