namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// What a data log item reports. DataLog.GetLevel takes the level from the start of the name
	/// (Abort, Error, Warning, otherwise Information), so a new member must start with its level.
	/// NoError, NoIssue and ChecksOK are other names for None: a check that found nothing.
	/// </summary>
	public enum DataLogItemTypes
	{
		None = 0,
		NoError = None,
		NoIssue = None,
		ChecksOK = None,
		Debug,
		InformationRowUnused,
		InformationRowUsedTwicePlus,
		WarningFileIsUnicode,
		WarningRecordLocked,
		ErrorUserCancelled,
		ErrorRawException,
		ErrorRawRead,
		ErrorRawWrite,
		ErrorEntryNotFound,
		ErrorEntryNotValid,
		ErrorNotReferenced,
		ErrorFaulty,
		ErrorHold,
		ErrorEmpty,
		ErrorNotEmpty,
		ErrorTooManyDigits,
		ErrorTooManyCharacters,
		ErrorResponseOutOfRange,
		ErrorResponseInvalid,
		ErrorResponseFiltered,
		ErrorResponseRefused,
		ErrorResponseUnallocated,
		ErrorResponseMulti,
		ErrorResponseSingleOnly,
		ErrorResponseTooMany,
		ErrorValueOutOfRange,
		ErrorDuplicateSerial,
		ErrorDuplicateMatch,
		AbortProjectChanged
	}
}
