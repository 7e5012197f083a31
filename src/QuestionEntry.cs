using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace VeldaTro.Britenix.Portable.Library
{
    // QUESTION ENTRY   *****************************************************

    /// <summary>
    /// A question asked in the interview, with its instruction, valid range, routing, picture and
    /// input settings.
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("QE")]
    public class QuestionEntry : QueVarEntry
    {
        // ********************************  INDIVIDUAL VARIABLES

        [XmlElement("Instruct")]
        public TextColourBlock Instruct { get; set; }

        [XmlElement("ValidRange")]
        public EntryValidRangeBlock EntryValidRange { get; set; }

        /// <summary>
        /// Where the interview goes after this question whatever the answer.
        /// </summary>
        [XmlElement("Routing")]
        public RoutingAfterBlock RoutingAfter { get; set; }

        /// <summary>
        /// Where the answer is taken from before the question is shown.
        /// </summary>
        [XmlElement("PreSelect")]
        public EntryPreSelectBlock EntryPreSelect { get; set; }

        [XmlArray("QAdditions")]
        [XmlArrayItem("QAddition")]
        public AdditionalTextCollection AdditionalTextList { get; set; }

        /// <summary>
        /// The entry that a verbatim answer of this question is coded to; null for itself.
        /// </summary>
        [XmlAttribute(AttributeName = "CodeTo")]
        public string strCodeToEntryName { get; set; }

        /// <summary>
        /// Picture, video or sound shown with the question, by its path in the package.
        /// </summary>
        [XmlElement("Picture")]
        public string strPictureFullPath { get; set; }

        /// <summary>
        /// Program or batch file to run on the record.
        /// </summary>
        [XmlElement("Execute")]
        public string strProcessRecord { get; set; }

        /// <summary>
        /// Name of the random seed (ZZZRAN...) that orders the responses; the record's seed when
        /// empty.
        /// </summary>
        [XmlAttribute(AttributeName = "RandomName")]
        public string StrRandomName { get; set; }

        /// <summary>
        /// The question may be left without an answer.
        /// </summary>
        [XmlAttribute(AttributeName = "Blank")]
        public bool BlankAllowed { get; set; }

        [XmlAttribute(AttributeName = "CaseUpper")]
        public bool CaseUpper { get; set; }

        [XmlAttribute(AttributeName = "CaseLower")]
        public bool CaseLower { get; set; }

        /// <summary>
        /// An answer already in the data cannot be changed.
        /// </summary>
        [XmlAttribute(AttributeName = "AnswerLock")]
        public bool AnswerLock { get; set; }

        /// <summary>
        /// The question is not asked.
        /// </summary>
        [XmlAttribute(AttributeName = "Suspend")]
        public bool SuspendInput { get; set; }

        /// <summary>
        /// The responses not in a fixed position are shown in random order.
        /// </summary>
        [XmlAttribute(AttributeName = "Randomize")]
        public bool RandomizeResponses { get; set; }

        /// <summary>
        /// Lower-case response text to response number, for reading answers given as texts; made
        /// by GetValidResponseTexts.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, int> DictResponseTexts { get; set; }

        /// <summary>
        /// Position (from 1) in the response list of the reject response, the first flagged as a
        /// supplemental or embedded reject; 0 when there is none. Set by GetSpecialResponseNumbers.
        /// </summary>
        [XmlIgnore]
        public int RejectResponseBase1 { get; set; }

        /// <summary>
        /// Position (from 0) in the response list of the supplemental reject response; -1 when
        /// there is none. Set by GetSpecialResponseNumbers.
        /// </summary>
        [XmlIgnore]
        public int SupplementalRejectNumber { get; set; }

        /// <summary>
        /// Positions (from 0) in the response list of the responses that route to Ineligible. Set
        /// by GetSpecialResponseNumbers.
        /// </summary>
        [XmlIgnore]
        public List<int> IneligibleResponseIndices { get; set; }

        /// <summary>
        /// Positions (from 0) in the response list of the responses that route to Close. Set by
        /// GetSpecialResponseNumbers.
        /// </summary>
        [XmlIgnore]
        public List<int> CloseResponseIndices { get; set; }

        // ********************************  CONSTRUCTORS

        public QuestionEntry() : base()
        {
            typeOfEntry = EntryTypes.Question;
            SupplementalRejectNumber = -1;
        }

        // ********************************  METHODS COMMON TO ALL ENTRYTYPES - COPYING

        protected override void CloneParts()
        {
            base.CloneParts();
            if (Instruct != null)
            {
                Instruct = Instruct.Clone();
            }
            if (EntryValidRange != null)
            {
                EntryValidRange = EntryValidRange.Clone();
            }
            if (RoutingAfter != null)
            {
                RoutingAfter = RoutingAfter.Clone();
            }
            if (EntryPreSelect != null)
            {
                EntryPreSelect = EntryPreSelect.Clone();
            }
            if (AdditionalTextList != null)
            {
                AdditionalTextList = AdditionalTextList.Clone();
            }
            if (IneligibleResponseIndices != null)
            {
                IneligibleResponseIndices = new List<int>(IneligibleResponseIndices);
            }
            if (CloseResponseIndices != null)
            {
                CloseResponseIndices = new List<int>(CloseResponseIndices);
            }
            DictResponseTexts = null;
        }

        public override UpdateDetails DetailsForUndo(EntryParts ep)
        {
            switch (ep)
            {
                case EntryParts.AdditionalText:
                    return new UpdateDetails(ep, AdditionalTextList == null ? null : AdditionalTextList.Clone());
                case EntryParts.EntryValidRange:
                    return new UpdateDetails(ep, EntryValidRange == null ? null : EntryValidRange.Clone());
                case EntryParts.Execute:
                    return new UpdateDetails(ep, strProcessRecord);
                case EntryParts.Instruct:
                    return new UpdateDetails(ep, Instruct == null ? null : Instruct.Clone());
                case EntryParts.Picture:
                    return new UpdateDetails(ep, strPictureFullPath);
                case EntryParts.CodeTo:
                    return new UpdateDetails(ep, strCodeToEntryName);
                case EntryParts.PreSelect:
                    return new UpdateDetails(ep, EntryPreSelect == null ? null : EntryPreSelect.Clone());
                case EntryParts.Routing:
                    return new UpdateDetails(ep, RoutingAfter == null ? null : RoutingAfter.Clone());
            }
            return base.DetailsForUndo(ep);
        }

        // ********************************  RESPONSES

        /// <summary>
        /// Finds the special responses: the reject response, the supplemental reject and those
        /// that route to Ineligible or Close.
        /// </summary>
        public void GetSpecialResponseNumbers()
        {
            RejectResponseBase1 = 0;
            SupplementalRejectNumber = -1;
            IneligibleResponseIndices = new List<int>();
            CloseResponseIndices = new List<int>();
            if (ResponseList == null)
            {
                return;
            }
            for (int i = 0; i < ResponseList.Count; i++)
            {
                Response rWork = ResponseList[i];
                if (RejectResponseBase1 == 0 && (rWork.RejectSupplemental || rWork.RejectEmbedded))
                {
                    RejectResponseBase1 = i + 1;
                }
                if (SupplementalRejectNumber < 0 && rWork.RejectSupplemental)
                {
                    SupplementalRejectNumber = i;
                }
                QuestionResponse qrWork = rWork as QuestionResponse;
                if (qrWork != null && qrWork.RoutingAfter != null)
                {
                    if (qrWork.RoutingAfter.RoutingType == RoutingTypes.Ineligible)
                    {
                        IneligibleResponseIndices.Add(i);
                    }
                    else if (qrWork.RoutingAfter.RoutingType == RoutingTypes.Close)
                    {
                        CloseResponseIndices.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Fills DictResponseTexts with the text of each response that can be chosen, trimmed and in
        /// lower case, to its number; the first of two equal texts wins.
        /// </summary>
        public Dictionary<string, int> GetValidResponseTexts()
        {
            DictResponseTexts = new Dictionary<string, int>();
            if (ResponseList != null)
            {
                foreach (Response rWork in ResponseList)
                {
                    if (rWork.PrintOnly || string.IsNullOrWhiteSpace(rWork.Text))
                    {
                        continue;
                    }
                    string strKey = rWork.Text.Trim().ToLower();
                    if (!DictResponseTexts.ContainsKey(strKey))
                    {
                        DictResponseTexts.Add(strKey, rWork.ResponseNumber);
                    }
                }
            }
            return DictResponseTexts;
        }

        /// <summary>
        /// Gives the responses of a Single or Multi question their input keys, 1, 2, 3 ... in list
        /// order, all as wide as the widest and padded with zeros ("01" ... "12"). Responses that
        /// cannot be chosen (print only, refused, supplemental reject) get none. With
        /// UseAllDigits the key after the nines is the zero of the same width, so ten responses
        /// take keys 1 to 9 and 0. The keys of other questions are special codes and stay.
        /// </summary>
        public void AllocateResponseKeys(bool UseAllDigits)
        {
            if (!HasResponseFromList || ResponseList == null)
            {
                return;
            }

            int iKeys = 0;
            foreach (Response rWork in ResponseList)
            {
                if (IsKeyed(rWork))
                {
                    iKeys++;
                }
            }

            int iWidth = iKeys.ToString(CultureInfo.InvariantCulture).Length;
            long lAllDigits = General.GetMaxLong(iWidth - 1) + 1;   // 10, 100 ... keys that fit one digit less with a zero
            if (UseAllDigits && iWidth > 1 && iKeys == lAllDigits)
            {
                iWidth--;
            }

            int iKey = 0;
            foreach (Response rWork in ResponseList)
            {
                QuestionResponse qrWork = rWork as QuestionResponse;
                if (qrWork == null)
                {
                    continue;
                }
                if (!IsKeyed(rWork))
                {
                    qrWork.InputKey = null;
                    continue;
                }
                iKey++;
                long lKey = iKey;
                if (iKey > General.GetMaxLong(iWidth))
                {
                    lKey = 0;   // Only reached with UseAllDigits: the last key is the zero
                }
                qrWork.InputKey = lKey.ToString(CultureInfo.InvariantCulture).PadLeft(iWidth, '0');
            }
        }

        private static bool IsKeyed(Response rWork)
        {
            return !rWork.PrintOnly && !rWork.RefuseInput && !rWork.RejectSupplemental;
        }

        // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION

        /// <summary>
        /// Whether data records keep an answer: every question with an answer to give.
        /// </summary>
        [XmlIgnore]
        public override bool HasAnswerInData
        {
            get { return AnswerType != AnswerType.None && AnswerType != AnswerType.Unknown; }
        }

        /// <summary>
        /// Each response in data has its own location and data code.
        /// </summary>
        [XmlIgnore]
        public bool IndividualLocations
        {
            get { return EntrySizes != null && EntrySizes.IndividualLocations; }
            set
            {
                if (EntrySizes == null)
                {
                    EntrySizes = new EntrySizesBlock();
                }
                EntrySizes.IndividualLocations = value;
            }
        }

        /// <summary>
        /// Lowest valid value as text; null for no limit.
        /// </summary>
        [XmlIgnore]
        public string ValidRangeLow
        {
            get { return EntryValidRange == null ? null : EntryValidRange.ValidRangeLow; }
            set
            {
                if (EntryValidRange == null)
                {
                    EntryValidRange = new EntryValidRangeBlock();
                }
                EntryValidRange.ValidRangeLow = value;
            }
        }

        /// <summary>
        /// Highest valid value as text; null for no limit.
        /// </summary>
        [XmlIgnore]
        public string ValidRangeHigh
        {
            get { return EntryValidRange == null ? null : EntryValidRange.ValidRangeHigh; }
            set
            {
                if (EntryValidRange == null)
                {
                    EntryValidRange = new EntryValidRangeBlock();
                }
                EntryValidRange.ValidRangeHigh = value;
            }
        }

        /// <summary>
        /// Characters typed for a response: the width of the widest input key, or of the highest
        /// response number when no keys are set.
        /// </summary>
        [XmlIgnore]
        public int ResponseKeyWidth
        {
            get
            {
                int iWidth = 0;
                if (ResponseList == null)
                {
                    return iWidth;
                }
                foreach (Response rWork in ResponseList)
                {
                    QuestionResponse qrWork = rWork as QuestionResponse;
                    if (qrWork != null && qrWork.InputKey != null && qrWork.InputKey.Length > iWidth)
                    {
                        iWidth = qrWork.InputKey.Length;
                    }
                }
                if (iWidth == 0)
                {
                    iWidth = ResponseList.HighestResponseNumber.ToString(CultureInfo.InvariantCulture).Length;
                }
                return iWidth;
            }
        }

        /// <summary>
        /// The valid range in words, e.g. "(1 to 10)", "(not less than 5)"; empty when there is no
        /// range.
        /// </summary>
        public override string ShowValidRange()
        {
            string strLow = ValidRangeLow;
            string strHigh = ValidRangeHigh;
            if (strLow != null && strHigh != null)
            {
                return AllTexts.CON_Filter_Open + strLow + AllTexts.CON_Filter_Range + strHigh + AllTexts.CON_Filter_Close;
            }
            if (strLow != null)
            {
                return AllTexts.CON_Filter_Open + AllTexts.CON_Filter_Not + AllTexts.CON_Filter_LessThan + strLow + AllTexts.CON_Filter_Close;
            }
            if (strHigh != null)
            {
                return AllTexts.CON_Filter_Open + AllTexts.CON_Filter_Not + AllTexts.CON_Filter_GreaterThan + strHigh + AllTexts.CON_Filter_Close;
            }
            return "";
        }

        /// <summary>
        /// Within ValidRangeLow and ValidRangeHigh, or equal to the input key of a response (a
        /// special code such as 99 for "don't know"), as in the data check.
        /// </summary>
        protected override bool IsValueInRange(double dValue)
        {
            double dLimit;
            bool bInRange = true;
            if (ValidRangeLow != null && double.TryParse(ValidRangeLow, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out dLimit) && dValue < dLimit)
            {
                bInRange = false;
            }
            if (ValidRangeHigh != null && double.TryParse(ValidRangeHigh, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out dLimit) && dValue > dLimit)
            {
                bInRange = false;
            }
            if (!bInRange && ResponseList != null)
            {
                foreach (Response rWork in ResponseList)
                {
                    QuestionResponse qrWork = rWork as QuestionResponse;
                    double dKey;
                    if (qrWork != null && qrWork.InputKey != null
                        && double.TryParse(qrWork.InputKey, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out dKey) && dKey == dValue)
                    {
                        return true;
                    }
                }
            }
            return bInRange;
        }
    }
}
