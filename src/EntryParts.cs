/*
 * Names each part of an entry that an UpdateDetails carries; Entry.DetailsForUndo and
 * FilterEntry.DetailsForUndo switch on it to capture that part's present value.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The part of an entry that an update (UpdateDetails) changes.
	/// </summary>
	public enum EntryParts
	{
		Unknown,
		Name,
		Text,
		Instruct,
		AnswerType,
		Sizes,
		DecimalPlaces,
		EntryValidRange,
		Settings,
		InputFlags,
		DataLocation,
		DataLocationPlacement,
		AdditionalText,
		Picture,
		CodeTo,
		PreSelect,
		Routing,
		Execute,
		SyntaxAndText,
		ArithmeticAndText,
		ArithmeticDefinition,
		FilterEntryType,
		FilterDefinition,
		FiltersAppliedBlock,
		FiltersAppliedText,
		ResponseList,
		/// <summary>
		/// The eight parts from here to the end are the ones for which Entry.EntryPartIsResponseOne
		/// returns true.
		/// </summary>
		ResponseOneText,
		ResponseOneSyntaxAndText,
		ResponseOneDefinition,
		ResponseOneFilter,
		ResponseOneLocation,
		ResponseOneRouting,
		ResponseOneSettings,
		ResponseOneScore
	}
}
