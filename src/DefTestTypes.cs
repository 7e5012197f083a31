namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The kind of one token of a filter (test) definition.
	/// The order matters: DefTestEntry takes Empty..NotValid, DefTestValue takes OneValue..LessThan
	/// (Range has its own constructor and sits after that span), DefTestValueCompare takes
	/// CompareEqualTo..CompareLessThan, and GetLevels keeps the value of ControlAnd or ControlOr with
	/// zero meaning "none", so neither may be zero.
	/// DefTest reports an entry test by the names CharacterIsOneOf .. RangeNot and a compare by
	/// CompareValues .. CompareSurname; the names the parser and the tests use (Empty, GreaterThan,
	/// CompareEqualTo ...) are the same values under those names, so every entry test counts as
	/// one.
	/// </summary>
	public enum DefTestTypes
	{
		Unknown,

		// Controls
		ControlOpen,
		ControlNotOpen,
		ControlClose,
		ControlNotClose,
		ControlAnd,
		ControlOr,
		ControlSpecialFalse,
		ControlSpecialReject,
		ControlSpecialTrue,

		// Entry tests without a value: Empty, SingleCoded, MultiCoded, NotValid
		CharacterIsOneOf,
		CharacterIsNoneOf,
		CharacterEqualsEntry,
		CharacterNotEqualsEntry,

		// Entry tests with a value: OneValue, GreaterThan, LessThan, then Range
		OneValue,
		OneValueNot,
		RangeNot,
		Range,

		// Tests of one entry against another: CompareEqualTo, CompareGreaterThan, CompareLessThan
		CompareValues,
		CompareLocation,
		CompareSurname,

		// The same values under the names the parser, the test classes and the data checks use
		Empty = CharacterIsOneOf,
		SingleCoded = CharacterIsNoneOf,
		MultiCoded = CharacterEqualsEntry,
		NotValid = CharacterNotEqualsEntry,
		GreaterThan = OneValueNot,
		LessThan = RangeNot,
		EqualTo = OneValue,
		CompareEqualTo = CompareValues,
		CompareGreaterThan = CompareLocation,
		CompareLessThan = CompareSurname,

		/// <summary>
		/// "=0" on an entry answered from a list: no response is chosen, the same test as Empty.
		/// </summary>
		ItemValue = Empty
	}
}
