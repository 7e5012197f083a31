/*
 * Each member after None has its own bit, from 1 << 0 up to 1 << 27, so switches combine with |
 * into one value and are tested with &.
 */
using System;

namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// Project-wide switches, held together as bit flags.
	/// </summary>
	[Flags]
	public enum GlobalFlags
	{
		None = 0,
		RejectUnallocated = 1,
		UseAllDigits = 1 << 1,
		MeansAsQuestion = 1 << 2,
		QuestionNames = 1 << 3,
		AllowEmptyTexts = 1 << 4,
		IgnoreCarryForward = 1 << 5,
		IgnoreAmbiguous = 1 << 6,
		BlankAsZero = 1 << 7,
		StartAsZero = 1 << 8,
		FarEast = 1 << 9,
		NamesUpper = 1 << 10,
		NoExportUnallocated = 1 << 11,
		NoExportEmpty = 1 << 12,
		NoScanBeforeSave = 1 << 13,
		IndividualForNew = 1 << 14,
		ZeroFillResponses = 1 << 15,
		ClassicInput = 1 << 16,
		MultiFixedResponses = 1 << 17,
		PasteAsMulti = 1 << 18,
		PhoneNumbersHide = 1 << 19,
		HideButtonNotTried = 1 << 20,
		BackupEveryRecord = 1 << 21,
		HideButtonAddSerial = 1 << 22,
		HideButtonPDS = 1 << 23,
		HideButtonSample = 1 << 24,
		BinaryDataFormat = 1 << 25,
		CardDataFormat = 1 << 26,
		/// <summary>
		/// 1 &lt;&lt; 27 is 134217728, the highest bit used, which stays below the sign bit of the
		/// int under the enum.
		/// </summary>
		LocationsInInput = 1 << 27
	}
}
