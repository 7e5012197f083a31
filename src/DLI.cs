/*
 * Records which data location each answer occupies: an entry's main answer, one coded response of
 * an entry, or a special job, serial or card number field. It also keeps a list of card numbers,
 * each marked fixed or optional. DataLocInfoCollection holds the location records, reports the
 * highest location in use, and raises EhDataLocsChanged only when a caller invokes
 * DataLocsChanged. DataLocInfo can change only through Dlis and its duplicate and faulty flags,
 * and it sorts by location and then by response code. Both collections clone item by item through
 * each item's memberwise Clone, and CardNumberCollection answers membership and type lookups by
 * linear scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// //////////////////////////////////////////////////////////////////////////
    /// "DLI" = "Data Location Info", May have DataLocationInfo passed to Decode
    /// </summary>

    [DataContract]
    [XmlSerializerFormat]
    public class DataLocInfoCollection : List<DataLocInfo>
    {
        /// <summary>
        /// EhDataLocsChanged
        /// </summary>
        public event EventHandler EhDataLocsChanged;

        /// <summary>
        /// DataLocInfoCollection
        /// </summary>
        public DataLocInfoCollection()
            : base()
        {
        }

        /// <summary>
        /// DataLocsChanged
        /// </summary>
        public void DataLocsChanged()
        {
            // Raises EhDataLocsChanged with empty EventArgs. Adding to or removing from the list
            // does not call this, so callers must invoke it after a change before subscribers hear
            // of it.
            EhDataLocsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// LocationLastUsed
        /// </summary>
        /// <returns></returns>
        public int LocationLastUsed()
        {
            // Starts at zero, so an empty collection, or one holding only zero or negative
            // locations, reports 0. Example: locations 4, 9 and 2 give 9.
            int lastLocUsedBase0 = 0;

            foreach (DataLocInfo dataLocCheck in this)
            {
                if (dataLocCheck.DataLocation > lastLocUsedBase0)
                {
                    lastLocUsedBase0 = dataLocCheck.DataLocation;
                }
            }
            return lastLocUsedBase0;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public DataLocInfoCollection Clone()
        {
            // Builds a new list of item clones. Handlers attached to EhDataLocsChanged are not
            // attached to the copy.
            DataLocInfoCollection c = new DataLocInfoCollection();

            foreach (DataLocInfo d in this)
            {
                // Each DataLocInfo.Clone is memberwise, so the copied record shares the same Entry
                // object as the original.
                c.Add(d.Clone());
            }

            return c;
        }
    }

    /// <summary>
    /// //////////////////////////////////////////////////////////////////////////
    /// "DLI" = "Data Location Info", May have DataLocationInfo passed to Decode
    /// </summary>

    [DataContract]
    [XmlSerializerFormat]
    public class DataLocInfo : IComparable
    {
        // Record holding location on NAV/Data where an answer should be, and contains data
        private readonly Entry entry;
        /// <summary>
        /// Answer type for entry records; the special-field constructor sets it to Unknown.
        /// </summary>
        private readonly AnswerType typeOfAnswer;

        /// <summary>
        /// LocationLastUsed takes the maximum of these values, and CompareTo sorts on this value
        /// first.
        /// </summary>
        private readonly int dataLocation;      // Location on NAV
        /// <summary>
        /// A value above zero names a 1-based response. The six-argument constructor requires such
        /// a value, and EntryNameDisplay appends it after " /".
        /// </summary>
        private readonly int responseBase1;       // Zero for main data

        // If response not zero, the following two are used
        private readonly int dataCodeAsIntBase1;
        /// <summary>
        /// DataLocationDisplay shows this letter for a coded response. A space means unset, and the
        /// six-argument constructor rejects it.
        /// </summary>
        private readonly char dataCodeAsChar;          // as in Alpha

        /// <summary>
        /// Dlis
        /// </summary>
        public DataLocInfoSpecials Dlis { get; set; }   // For special answers

        /// <summary>
        /// duplicateLoc
        /// </summary>
        private bool duplicateLoc { get; set; }   // To highlight any issues - May generalise to warning flag

        /// <summary>
        /// faultyLoc
        /// </summary>
        private bool faultyLoc { get; set; }      // To highlight any issues - May generalise to warning flag

        /// <summary>
        /// DataLocInfo
        /// </summary>
        public DataLocInfo()
        {

        }

        /// <summary>
        /// DataLocInfo
        /// </summary>
        /// <param name="dlisNew"></param>
        /// <param name="dlNew"></param>
        public DataLocInfo(DataLocInfoSpecials dlisNew, int dlNew)
        {
            Dlis = dlisNew;

            // Special-field records carry no entry, response or code, so all of these get neutral
            // values.
            typeOfAnswer = AnswerType.Unknown;
            responseBase1 = 0;
            duplicateLoc = false;
            faultyLoc = false;
            entry = null;
            dataCodeAsIntBase1 = 0;
            dataCodeAsChar = ' ';

            // Should not be Entry
            if (dlisNew == DataLocInfoSpecials.JobNumber | dlisNew == DataLocInfoSpecials.SerialNumber | dlisNew == DataLocInfoSpecials.CardNumber)
            {
                // Only job, serial and card number specials reach this assignment; any other
                // value, Entry included, falls to the throw below.
                dataLocation = dlNew;
            }
            else
            {
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - DataLocInfo 1");
            }
        }

        /// <summary>
        /// DataLocInfo
        /// </summary>
        /// <param name="entryIn"></param>
        /// <param name="responseTypeIn"></param>
        /// <param name="dlNew"></param>
        public DataLocInfo(Entry entryIn, AnswerType responseTypeIn, int dlNew)
        {
            // Main-answer record for an entry. Response and code stay zero, so the displays show
            // the bare location and name.
            Dlis = DataLocInfoSpecials.Entry;

            responseBase1 = 0;
            duplicateLoc = false;
            faultyLoc = false;
            dataCodeAsIntBase1 = 0;
            dataCodeAsChar = ' ';

            entry = entryIn;
            typeOfAnswer = responseTypeIn;
            dataLocation = dlNew;
        }

        /// <summary>
        /// DataLocInfo
        /// </summary>
        /// <param name="entryIn"></param>
        /// <param name="responseTypeIn"></param>
        /// <param name="rInBase1"></param>
        /// <param name="dlNew"></param>
        /// <param name="dcNew"></param>
        /// <param name="dcacNew"></param>
        public DataLocInfo(Entry entryIn, AnswerType responseTypeIn, int rInBase1, int dlNew, int dcNew, char dcacNew)
        {
            Dlis = DataLocInfoSpecials.Entry;

            duplicateLoc = false;
            faultyLoc = false;

            entry = entryIn;
            typeOfAnswer = responseTypeIn;
            dataLocation = dlNew;

            responseBase1 = rInBase1;
            dataCodeAsIntBase1 = dcNew;
            dataCodeAsChar = dcacNew;

            // Checks run after assignment, so bad input throws before the object can be used.
            // Response 2 with code 3 and char 'C' passes; code 0, code 13, response 0 or char ' '
            // throws.
            if (responseBase1 <= 0 || dataCodeAsChar == ' ' || dataCodeAsIntBase1 <= 0 || dataCodeAsIntBase1 > 12)
            {
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - DataLocInfo 3");
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public DataLocInfo Clone()
        {
            // Value fields and flags are copied, but the Entry reference is shared with the
            // original.
            return (DataLocInfo)this.MemberwiseClone();
        }

        /// <summary>
        /// CompareTo
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // obj must be a non-null DataLocInfo; anything else throws from the cast or from the
            // field access.
            DataLocInfo dli = (DataLocInfo)obj;

            if (dataLocation > dli.dataLocation)
            {
                return 1;
            }
            if (dataLocation < dli.dataLocation)
            {
                return -1;
            }
            // At the same location the response code decides, so a main answer (code 0) sorts
            // before its coded responses. Example: (5,0) < (5,3) < (6,1).
            if (dataCodeAsIntBase1 > dli.dataCodeAsIntBase1)
            {
                return 1;
            }
            if (dataCodeAsIntBase1 < dli.dataCodeAsIntBase1)
            {
                return -1;
            }

            // Records that match on both keys compare equal even if their entries differ.
            return 0;
        }

        /// <summary>
        /// DataLocInfoSpecial
        /// </summary>
        public DataLocInfoSpecials DataLocInfoSpecial
        {
            get
            {
                return Dlis;
            }
        }

        /// <summary>
        /// EntryNameDisplay
        /// </summary>
        public string EntryNameDisplay
        {
            get
            {
                // Only entry records with a nonzero response get the suffix. Example: entry Q7
                // with response 2 shows "Q7 /2".
                if (Dlis == DataLocInfoSpecials.Entry && responseBase1 != 0)
                {
                    return entry.Name + " /" + responseBase1.ToString();
                }
                else
                {
                    return EntryName;
                }
            }
        }

        /// <summary>
        /// DataLocationDisplay
        /// </summary>
        public string DataLocationDisplay
        {
            get
            {
                if (responseBase1 == 0)
                {
                    return dataLocation.ToString();
                }
                // Example: location 14 with code char 'C' shows "14 /C".
                return dataLocation.ToString() + " /" + dataCodeAsChar;
            }
        }

        /// <summary>
        /// Entry
        /// </summary>
        public Entry Entry
        {
            get { return entry; }
        }

        /// <summary>
        /// EntryName
        /// </summary>
        public string EntryName
        {
            get
            {
                // Entry records read the entry's name, and special fields map to fixed display
                // texts. Any other Dlis value yields "?".
                if (Dlis == DataLocInfoSpecials.Entry)
                {
                    return entry.Name;
                }
                if (Dlis == DataLocInfoSpecials.JobNumber)
                {
                    return AllTexts.INF_Global_Job;
                }
                if (Dlis == DataLocInfoSpecials.SerialNumber)
                {
                    return AllTexts.INF_Global_Serial;
                }
                if (Dlis == DataLocInfoSpecials.CardNumber)
                {
                    return AllTexts.INF_Global_Card;
                }
                return "?";
            }
        }

        /// <summary>
        /// AnswerType
        /// </summary>
        public AnswerType AnswerType
        {
            get { return typeOfAnswer; }
        }

        /// <summary>
        /// ResponseBase1
        /// </summary>
        public int ResponseBase1
        {
            get { return responseBase1; }
        }

        /// <summary>
        /// DataLocation
        /// </summary>
        public int DataLocation
        {
            get { return dataLocation; }
        }

        /// <summary>
        /// DataCodeAsCharUser
        /// </summary>
        public char DataCodeAsCharUser
        {
            get { return dataCodeAsChar; }
        }

        /// <summary>
        /// DataCodeAsIntBase1
        /// </summary>
        public int DataCodeAsIntBase1
        {
            // Holds 1 to 12 when a response is set and 0 otherwise, since only the six-argument
            // constructor assigns a nonzero code.
            get { return dataCodeAsIntBase1; }
        }

        /// <summary>
        /// Duplicate
        /// </summary>
        public bool Duplicate
        {
            get
            {
                return duplicateLoc;
            }
            set
            {
                duplicateLoc = value;
            }
        }   // May generalise into any problem flag as bit

        /// <summary>
        /// Faulty
        /// </summary>
        public bool Faulty
        {
            get
            {
                return faultyLoc;
            }
            set
            {
                faultyLoc = value;
            }
        }
    }

    /// <summary>
    /// //////////////////////////////////////////////////////////////////////////
    /// Card Collection
    /// </summary>

    [DataContract]
    [XmlSerializerFormat]
    public class CardNumberCollection : List<CardNumber>
    {
        /// <summary>
        /// CardNumberCollection
        /// </summary>
        public CardNumberCollection() : base()
        {
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public CardNumberCollection Clone()
        {
            // Copies item by item, so edits to the clone's cards leave the original's cards
            // unchanged.
            CardNumberCollection buf = new CardNumberCollection();
            foreach (CardNumber item in this)
            {
                buf.Add(item.Clone());
            }
            return buf;
        }

        /// <summary>
        /// IsThisCardValid - Check if argument contained in collection
        /// </summary>
        /// <param name="cardNumberCheck"></param>
        /// <returns></returns>
        public bool IsThisCardValid(short cardNumberCheck)
        {
            // Zero or negative numbers always give false, even if such a card is in the list.
            // Otherwise the first card with that number gives true.
            if (cardNumberCheck > 0)
            {
                foreach (CardNumber card in this)
                {
                    if (card.CardNumberValue == cardNumberCheck)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// FindCardTypeOf
        /// </summary>
        /// <param name="cardNumberCheck"></param>
        /// <returns></returns>
        public CardTypes FindCardTypeOf(short cardNumberCheck)
        {
            // There is no positivity check here. The first card with the number decides the type,
            // and no match gives Unknown.
            foreach (CardNumber card in this)
            {
                if (card.CardNumberValue == cardNumberCheck)
                {
                    return card.CardType;
                }
            }
            return CardTypes.Unknown;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Each card's text is followed by a space, and Trim drops the last space. Example: 3
            // Fixed and 7 Optional give "3 7 O", and an empty list gives "".
            foreach (CardNumber cardNumber in this)
            {
                sb.Append(cardNumber.ToString());
                sb.Append(' ');
            }
            return sb.ToString().Trim();
        }
    }

    /// <summary>
    /// //////////////////////////////////////////////////////////////////////////
    /// CardNumber
    /// </summary>

    [DataContract]
    [XmlSerializerFormat]
    public class CardNumber : IComparable
    {
        /// <summary>
        /// CardNumber
        /// </summary>
        private short cardNumber { get; set; }

        /// <summary>
        /// ctType
        /// </summary>
        private CardTypes ctType { get; set; }

        /// <summary>
        /// CardNumber
        /// </summary>
        public CardNumber() : base()
        {
        }

        /// <summary>
        /// CardNumber
        /// </summary>
        /// <param name="cardNumberNew"></param>
        public CardNumber(short cardNumberNew, CardTypes ctNew)
        {
            // The type is checked before the number, so a bad type throws even when the number is
            // valid. Only Fixed and Optional are accepted.
            if (ctNew != CardTypes.Fixed && ctNew != CardTypes.Optional)
            {
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - CardNumber Type");
            }
            ctType = ctNew;

            // Card numbers must be at least 1; zero or negative throws.
            if (cardNumberNew > 0)
            {
                cardNumber = cardNumberNew;
            }
            else
            {
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - CardNumber");
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public CardNumber Clone()
        {
            // The fields are a short and an enum, so the memberwise copy is fully independent of
            // the original.
            return (CardNumber)this.MemberwiseClone();
        }

        /// <summary>
        /// Properties for general access to data
        /// </summary>
        public short CardNumberValue
        {
            get { return cardNumber; }
            set { cardNumber = value; }
        }

        public CardTypes CardType
        {
            get { return ctType; }
            set { ctType = value; }
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Fixed shows the bare number and Optional adds " O". Any other type appends "?" with
            // no space; example: 5 with Unknown gives "5?".
            switch (ctType)
            {
                case CardTypes.Fixed:
                    return cardNumber.ToString();
                case CardTypes.Optional:
                    return cardNumber.ToString() + " O";
                default:
                    return cardNumber.ToString() + "?";
            }
        }

        /// <summary>
        /// CompareTo
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Orders by card number only and ignores the type. obj must be a non-null CardNumber.
            CardNumber cn = (CardNumber)obj;

            if (cardNumber > cn.cardNumber)
            {
                return 1;
            }
            if (cardNumber < cn.cardNumber)
            {
                return -1;
            }
            return 0;
        }
    }
}
