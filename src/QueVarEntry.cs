using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// What questions and variables share: the response list, the filters applied, the sizes in
    /// the data, decimal places and the input settings.
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    public abstract class QueVarEntry : Entry
    {
        // ********************************  INDIVIDUAL VARIABLES

        /// <summary>
        /// The responses to choose from (Single and Multi), or the special codes allowed beside a
        /// number; null when there is none.
        /// </summary>
        [XmlArray("Responses")]
        public ResponseCollection ResponseList { get; set; }

        [XmlElement("Filters")]
        public FiltersAppliedBlock FiltersApplied { get; set; }

        [XmlElement("Sizes")]
        public EntrySizesBlock EntrySizes { get; set; }

        [XmlAttribute(AttributeName = "Decimals")]
        public int DecimalPlaces { get; set; }

        [XmlElement("InputFlags")]
        public InputFlags FlagsInputQV { get; set; }

        /// <summary>
        /// Input moves on to the next entry as soon as the typed answer fills the data width.
        /// </summary>
        [XmlAttribute(AttributeName = "MoveOnFull")]
        public bool MoveOnFull { get; set; }

        /// <summary>
        /// Texts are compared with this entry's answer without regard to case.
        /// </summary>
        [XmlAttribute(AttributeName = "IgnoreCase")]
        public bool IgnoreCase { get; set; }

        /// <summary>
        /// In arithmetic, a value that is not defined counts as 0.
        /// </summary>
        [XmlAttribute(AttributeName = "UndefinedAsZero")]
        public bool UndefinedAsZero { get; set; }

        /// <summary>
        /// More than 0 when a Multi entry became Single; its one response then stands for a missing
        /// answer too.
        /// </summary>
        [XmlAttribute(AttributeName = "FromMultiSingle")]
        public int FromMultiSingle { get; set; }

        /// <summary>
        /// The response being edited, whose details a ResponseOne... undo part holds.
        /// </summary>
        [XmlIgnore]
        public Response ResponseThatChanged { get; set; }

        // ********************************  CONSTRUCTORS

        protected QueVarEntry() : base()
        {
            EntrySizes = new EntrySizesBlock();
        }

        // ********************************  METHODS COMMON TO ALL ENTRYTYPES - COPYING

        protected override void CloneParts()
        {
            if (ResponseList != null)
            {
                ResponseList = ResponseList.Clone();
            }
            if (FiltersApplied != null)
            {
                FiltersApplied = FiltersApplied.Clone();
            }
            if (EntrySizes != null)
            {
                EntrySizes = EntrySizes.Clone();
            }
            ResponseThatChanged = null;
        }

        public override UpdateDetails DetailsForUndo(EntryParts ep)
        {
            if (EntryPartIsResponseOne(ep))
            {
                if (ResponseThatChanged == null)
                {
                    return new UpdateDetails(ep, null);
                }
                return new UpdateDetails(ep, new ResponseOne(ResponseThatChanged));
            }
            switch (ep)
            {
                case EntryParts.DecimalPlaces:
                    return new UpdateDetails(ep, DecimalPlaces);
                case EntryParts.FiltersAppliedBlock:
                    return new UpdateDetails(ep, FiltersApplied == null ? null : FiltersApplied.Clone());
                case EntryParts.FiltersAppliedText:
                    return new UpdateDetails(ep, FiltersApplied == null ? null : FiltersApplied.BaseText);
                case EntryParts.InputFlags:
                    return new UpdateDetails(ep, FlagsInputQV);
                case EntryParts.ResponseList:
                    return new UpdateDetails(ep, ResponseList == null ? null : ResponseList.Clone());
                case EntryParts.Sizes:
                    return new UpdateDetails(ep, EntrySizes == null ? null : EntrySizes.Clone());
            }
            return base.DetailsForUndo(ep);
        }

        // ********************************  RESPONSES

        /// <summary>
        /// Starts an empty response list.
        /// </summary>
        public void ResponseListMake()
        {
            ResponseList = new ResponseCollection();
        }

        /// <summary>
        /// Gives each response that has no number yet (0 or less) the next number above the highest
        /// in use, in list order; numbers already given stay, as the data refers to them. A new list
        /// is numbered 1, 2, 3 ...
        /// </summary>
        public void AllocateResponseNumbers()
        {
            if (ResponseList == null)
            {
                return;
            }
            int iNext = ResponseList.HighestResponseNumber;
            foreach (Response rWork in ResponseList)
            {
                if (rWork.ResponseNumber <= 0)
                {
                    rWork.ResponseNumber = ++iNext;
                }
            }
        }

        /// <summary>
        /// The text of the response with that number; the number itself when there is no such
        /// response or it has no text.
        /// </summary>
        public string GetResponseText(int responseNumber)
        {
            Response rWork = null;
            if (ResponseList != null)
            {
                rWork = ResponseList.GetResponseNumber(responseNumber);
            }
            if (rWork == null || string.IsNullOrEmpty(rWork.Text))
            {
                return responseNumber.ToString();
            }
            return rWork.Text;
        }

        /// <summary>
        /// The response with that number is only printed, never chosen.
        /// </summary>
        public bool IsResponsePrintOnly(int responseNumber)
        {
            if (ResponseList == null)
            {
                return false;
            }
            Response rWork = ResponseList.GetResponseNumber(responseNumber);
            return rWork != null && rWork.PrintOnly;
        }

        /// <summary>
        /// The response with that number is a supplemental reject.
        /// </summary>
        public bool IsResponseSupplemental(int responseNumber)
        {
            if (ResponseList == null)
            {
                return false;
            }
            Response rWork = ResponseList.GetResponseNumber(responseNumber);
            return rWork != null && rWork.RejectSupplemental;
        }

        // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION

        [XmlIgnore]
        public int DataWidth
        {
            get { return EntrySizes == null ? 0 : EntrySizes.DataWidth; }
            set
            {
                if (EntrySizes == null)
                {
                    EntrySizes = new EntrySizesBlock();
                }
                EntrySizes.DataWidth = value;
            }
        }

        /// <summary>
        /// How many answers of DataWidth a Multi keeps in the data.
        /// </summary>
        [XmlIgnore]
        public int DataRepeats
        {
            get { return EntrySizes == null ? 0 : EntrySizes.DataRepeats; }
            set
            {
                if (EntrySizes == null)
                {
                    EntrySizes = new EntrySizesBlock();
                }
                EntrySizes.DataRepeats = value;
            }
        }

        /// <summary>
        /// Format string for showing a Float with its decimal places, e.g. "F2".
        /// </summary>
        [XmlIgnore]
        public string FormatForDisplay
        {
            get { return "F" + DecimalPlaces.ToString(CultureInfo.InvariantCulture); }
        }

        [XmlIgnore]
        public bool HasFiltersApplied
        {
            get { return FiltersApplied != null && FiltersApplied.BaseCount > 0; }
        }

        [XmlIgnore]
        public bool HasOnePlusResponses
        {
            get { return ResponseList != null && ResponseList.Count > 0; }
        }

        /// <summary>
        /// Answered by a text (Character or Verbatim).
        /// </summary>
        [XmlIgnore]
        public bool HasResponseAsText
        {
            get { return AnswerType == AnswerType.Character || AnswerType == AnswerType.Verbatim; }
        }

        [XmlIgnore]
        public bool HasSupplementalReject
        {
            get
            {
                if (ResponseList != null)
                {
                    foreach (Response rWork in ResponseList)
                    {
                        if (rWork.RejectSupplemental)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        // ********************************  CHECKING INPUT

        /// <summary>
        /// Checks a typed answer (Date as yyyymmdd, Time as hhmmss): it must read as the answer
        /// type, lie within the valid range and fit the data width. Gives None when it does, else
        /// the error found; an empty text is left to the callers.
        /// </summary>
        public DataLogItemTypes IsValidValue(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return DataLogItemTypes.None;
            }

            long lValue;
            switch (AnswerType)
            {
                case AnswerType.Character:
                case AnswerType.Verbatim:
                    if (DataWidth > 0 && strValue.Length > DataWidth)
                    {
                        return DataLogItemTypes.ErrorTooManyCharacters;
                    }
                    break;

                case AnswerType.Integer:
                    if (!long.TryParse(strValue, NumberStyles.Integer, NumberFormatInfo.CurrentInfo, out lValue))
                    {
                        return DataLogItemTypes.ErrorFaulty;
                    }
                    if (!IsValueInRange(lValue))
                    {
                        return DataLogItemTypes.ErrorValueOutOfRange;
                    }
                    if (DataWidth > 0 && lValue.ToString(CultureInfo.InvariantCulture).Length > DataWidth)
                    {
                        return DataLogItemTypes.ErrorTooManyDigits;
                    }
                    break;

                case AnswerType.Float:
                    double dValue;
                    if (!double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.CurrentInfo, out dValue))
                    {
                        return DataLogItemTypes.ErrorFaulty;
                    }
                    if (!IsValueInRange(dValue))
                    {
                        return DataLogItemTypes.ErrorValueOutOfRange;
                    }
                    if (DataWidth > 0 && dValue.ToString(FormatForDisplay, NumberFormatInfo.InvariantInfo).Length > DataWidth)
                    {
                        return DataLogItemTypes.ErrorTooManyDigits;
                    }
                    break;

                case AnswerType.Date:
                case AnswerType.Time:
                    if (!long.TryParse(strValue, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out lValue))
                    {
                        return DataLogItemTypes.ErrorFaulty;
                    }
                    // Not a real date or time, like 20230231, is out of range, as in the data check.
                    bool bReal = AnswerType == AnswerType.Date
                        ? DataConvertDT.YYYYMMDDToDateTime(lValue, out _)
                        : DataConvertDT.HHMMSSToDateTime(lValue, out _);
                    if (!bReal || !IsValueInRange(lValue))
                    {
                        return DataLogItemTypes.ErrorValueOutOfRange;
                    }
                    if (DataWidth > 0 && lValue.ToString(CultureInfo.InvariantCulture).Length > DataWidth)
                    {
                        return DataLogItemTypes.ErrorTooManyDigits;
                    }
                    break;
            }
            return DataLogItemTypes.None;
        }

        /// <summary>
        /// The value lies within the entry's valid range; true here, as only questions have one.
        /// </summary>
        protected virtual bool IsValueInRange(double dValue)
        {
            return true;
        }
    }
}
