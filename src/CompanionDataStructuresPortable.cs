using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

/* Data structures to support .qdf files for output transfer
 */

using System.Runtime.Serialization;
using System.ServiceModel;

namespace VeldaTro.Britenix.Portable.Library
{
    #region Filters Applied

    /// <summary>
    /// Per-Program & Per-Online Service settings for Filters Applied Text Output
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    public class FiltersAppliedBlock
    {
        #region Definitions

        /// <summary>
        /// We can be bloody pedantic and enforce user-supplied text into data structures, but it doesn't
        /// half make your life difficult internally
        /// </summary>
        private string sBaseText { set; get; }

        /// <summary>
        /// List of the Base Filters applied
        /// </summary>
        private BaseFilterCollection bfc { set; get; }

        #endregion

        #region Properties

        /// <summary>
        /// Allows direct dynamic changes to the Base Filter List between executions
        /// </summary>
        [XmlArray("BaseFilters")]
        [XmlArrayItem("BaseFilter")]
        public BaseFilterCollection BaseList
        {
            get
            {
                return bfc;
            }

            set
            {
                bfc = value;
            }
        }

        /// <summary>
        /// Allows direct dynamic changes to the base text
        /// May not exist - null value quite reasonable
        /// </summary>
        [XmlElement("Text")]
        public string BaseText
        {
            get
            {
                return sBaseText;
            }

            // Whitespace-only or null text is stored as null, never as an empty string.
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    sBaseText = value.Trim();
                }
                else
                {
                    sBaseText = null;
                }
            }
        }

        #endregion

        #region Generation

        /// <summary>
        /// Default Constructor
        /// </summary>
        public FiltersAppliedBlock()
        {
            // Instantiate imbedded classes
            bfc = new BaseFilterCollection();
        }

        /// <summary>
        /// Copy Constructor - Needed for Program Options to work properly
        /// </summary>
        /// <returns></returns>
        public FiltersAppliedBlock Clone()
        {
            FiltersAppliedBlock bURet;

            // The memberwise copy shares strings, which are immutable; the list is replaced by a
            // deep copy so edits do not reach the original.
            bURet = (FiltersAppliedBlock)this.MemberwiseClone();

            bURet.bfc = bfc.Clone();

            return bURet;
        }

        /// <summary>
        /// Copy Constructor - Removes any Response refering to Filtering
        /// </summary>
        /// <returns></returns>
        public FiltersAppliedBlock CloneExcludeResponseFilters()
        {
            FiltersAppliedBlock bURet;

            bURet = (FiltersAppliedBlock)this.MemberwiseClone();

            bURet.bfc = bfc.CloneExcludeResponseFilters();

            // A null collection makes the whole clone null, so a block left with no filters is
            // dropped.
            if (bURet.bfc == null)
            {
                return null;
            }
            else
            {
                return bURet;
            }
        }
        #endregion

        /// <summary>
        /// Add a Filter to the List
        /// </summary>
        /// <param name="bfNew"></param>
        public void AddBase(BaseFilter bfNew)
        {
            bfc.Add(bfNew);
        }

        /// <summary>
        /// Return how many Base Filters are present
        /// </summary>
        public int BaseCount
        {
            get
            {
                // The setter accepts null, so the count guards against it.
                if (bfc != null)
                {
                    return bfc.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Return Basic Syntax of the Collection for Section Heading Output
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return bfc.ToString();
        }
    }
    #endregion
    /******************************************************************************************/
    #region BaseFilterCollection
    /// <summary>
    /// List of the Base Filters, Along with Routines to Handle Them
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    public class BaseFilterCollection : List<BaseFilter>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BaseFilterCollection() : base()
        {
        }

        /// <summary>
        /// Copy Routine - Needed for Program Options to Work Properly
        /// </summary>
        /// <returns></returns>
        public BaseFilterCollection Clone()
        {
            BaseFilterCollection bfDest = new BaseFilterCollection();

            foreach (BaseFilter bfOne in this)
            {
                bfDest.Add(bfOne.Clone());
            }

            return bfDest;
        }

        /// <summary>
        /// Copy Routine - Needed for Program Options to Work Properly
        /// Filters out any Filters refering to Response Words
        /// </summary>
        /// <returns></returns>
        public BaseFilterCollection CloneExcludeResponseFilters()
        {
            BaseFilterCollection bfDest = new BaseFilterCollection();

            foreach (BaseFilter bfOne in this)
            {
                // Response and not-response filters are left out; all other types are copied.
                if ((bfOne.FilterType != FilterTypes.Responses) && (bfOne.FilterType != FilterTypes.NotResponses))
                {
                    bfDest.Add(bfOne.Clone());
                }
            }

            // Returns null rather than an empty list when nothing remains, which callers have to
            // check.
            if (bfDest.Count == 0)
            {
                return null;
            }
            else
            {
                return bfDest;
            }
        }

        /// <summary>
        /// Return Basic Syntax of the Collection for Section Heading Output
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sbRet = new StringBuilder();

            foreach (BaseFilter bfOne in this)
            {
                sbRet.Append(bfOne.ToString());
                sbRet.Append(' ');
            }

            return sbRet.ToString().Trim();
        }

        /// <summary>
        /// Remove Duplicate Base Words
        /// </summary>
        /// <param name="allowBoth">If TRUE allows Words to be both positive and negative</param>
        public void BasesTidy(bool allowBoth)
        {
            try
            {
                bool Match;
                // After each removal the scan restarts, since indices after the removed item have
                // moved.
                do
                {
                    Match = false;
                    if (Count > 1)
                    {
                        // Compare each entry with all those below it
                        for (int i = 0; i < Count; i++)
                        {
                            BaseFilter bTop = this[i];
                            for (int j = i + 1; j < Count; j++)
                            {
                                BaseFilter bBelow = this[j];
                                // Names are compared case-insensitively with the current culture,
                                // so "Age" and "age" count as duplicates.
                                if (string.Compare(bTop.BaseName, bBelow.BaseName, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    if (allowBoth)
                                    {
                                        // With allowBoth, the same name may appear once per filter
                                        // type, such as whole entry and not whole entry.
                                        if ((bTop.FilterType == bBelow.FilterType))
                                        {
                                            Match = true; break;
                                        }
                                    }
                                    else
                                    {
                                        Match = true; break;
                                    }
                                }
                            }
                            if (Match)
                            {
                                // The earlier of the two duplicates is removed and the later one
                                // kept.
                                RemoveAt(i); break;
                            }
                        }
                    }
                } while (Match);

                // Sort Words
                Sort();
            }
            catch { }
        }
    }
    #endregion

    #region BaseFilter
    /// <summary>
    /// One Entry in the base filter list
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    public class BaseFilter : IComparable
    {
        /* Public Methods */
        /// <summary>
        /// Base name
        /// </summary>
        [XmlAttribute(AttributeName = "BFName")]
        public string BaseName { get; set; }

        /// <summary>
        /// Filter Type, on construction it is checked that only five are allowed
        /// </summary>
        [XmlAttribute(AttributeName = "BFType")]
        public FilterTypes FilterType { get; set; }

        /// <summary>
        /// Last used Base. Used for sorting
        /// </summary>
        [XmlIgnore]
        public int LastBase1 { get; set; }

        /// <summary>
        /// Default Constructor - when read from external source
        /// </summary>
        public BaseFilter()
        {
        }

        /// <summary>
        /// Constructor with data
        /// </summary>
        /// <param name="ftNew"></param>
        /// <param name="NameNew">Supplementary text, can be null</param>
        public BaseFilter(FilterTypes ftNew, string NameNew)
        {
            // Only the five listed filter types are accepted; any other enum value throws.
            if ((ftNew != FilterTypes.WholeEntry) &&
                (ftNew != FilterTypes.NotWholeEntry) &&
                (ftNew != FilterTypes.Responses) &&
                (ftNew != FilterTypes.NotResponses) &&
                (ftNew != FilterTypes.OneResponse)
                )
            {
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - BaseFilter");
            }

            this.FilterType = ftNew;
            // Blank names are stored as null; others are trimmed.
            if (!string.IsNullOrWhiteSpace(NameNew))
            {
                this.BaseName = NameNew.Trim();
            }
            else
            {
                this.BaseName = null;
            }
        }

        /// <summary>
        /// Clones a base filter
        /// </summary>
        /// <returns></returns>
        public BaseFilter Clone()
        {
            return (BaseFilter)this.MemberwiseClone();
        }

        /// <summary>
        /// IComparable
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            BaseFilter bfOther = (BaseFilter)obj;
            int iReturn;

            // Ordered by LastBase1 first, then by filter type.
            iReturn = this.LastBase1.CompareTo((bfOther.LastBase1));
            if (iReturn != 0) return iReturn;

            return ((int)(this.FilterType)).CompareTo((int)(bfOther.FilterType));
        }

        /// <summary>
        /// To Text for Previews
        /// </summary>
        /// <returns>Base</returns>
        public override string ToString()
        {
            switch (this.FilterType)
            {
                case FilterTypes.WholeEntry:
                    return this.BaseName;

                case FilterTypes.NotWholeEntry:
                    return AllTexts.INF_Logic_Not + " " + this.BaseName;

                case FilterTypes.Responses:
                    return "{" + this.BaseName + "}";

                case FilterTypes.NotResponses:
                    return AllTexts.INF_Logic_Not + " {" + this.BaseName + "}";

                case FilterTypes.OneResponse:
                    return this.BaseName + AllTexts.INF_Response_Base;

                default:
                    return AllTexts.INF_Logic_Unknown + " " + this.BaseName;
            }
        }
    }
    #endregion

    #region Additional Text Collection
    /// <summary>
    /// List of Additional Texts associated with Processing
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    public class AdditionalTextCollection : List<AdditionalText>
    {
        public AdditionalTextCollection() : base()
        {
        }

        /// <summary>
        /// Copy Routine - Needed for Program Options to Work Properly
        /// </summary>
        /// <returns></returns>
        public AdditionalTextCollection Clone()
        {
            AdditionalTextCollection atDest = new AdditionalTextCollection();

            foreach (AdditionalText atOne in this)
            {
                atDest.Add(atOne.Clone());
            }

            return atDest;
        }

        /// <summary>
        /// Return Basic Syntax of the Collection for Section Heading Output
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sbRet = new StringBuilder();

            foreach (AdditionalText atOne in this)
            {
                sbRet.Append(atOne.ToString());
                sbRet.Append(' ');
            }

            return sbRet.ToString().Trim();
        }
    }
    #endregion

    #region AdditionalText
    /// <summary>
    /// One Additional Text
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    public class AdditionalText
    {
        /* Public Methods */
        /// <summary>
        /// Type of Additional Text to be Displayed
        /// </summary>
        [XmlAttribute(AttributeName = "ATType")]
        public AdditionalTexts AddType { get; set; }

        /// <summary>
        /// Text to Display
        /// </summary>
        [XmlElement(ElementName = "ATText")]
        public string AddText { get; set; }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public AdditionalText()
        {
        }

        /// <summary>
        /// Constructor with data
        /// </summary>
        /// <param name="AdditionalTypeNew"></param>
        /// <param name="TextNew"></param>
        public AdditionalText(AdditionalTexts AdditionalTypeNew, string TextNew)
        {
            // Only the three listed text types are accepted; any other enum value throws.
            if ((AdditionalTypeNew != AdditionalTexts.DataEntry) &&
                (AdditionalTypeNew != AdditionalTexts.PaperAfter) &&
                (AdditionalTypeNew != AdditionalTexts.PaperBefore)
                )
            {
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - AdditionalText");
            }

            this.AddType = AdditionalTypeNew;
            if (!string.IsNullOrWhiteSpace(TextNew))
            {
                this.AddText = TextNew.Trim();
            }
            else
            {
                this.AddText = null;
            }
        }

        /// <summary>
        /// Clones an additional text
        /// </summary>
        /// <returns></returns>
        public AdditionalText Clone()
        {
            return (AdditionalText)this.MemberwiseClone();
        }

        /// <summary>
        /// To Text for Previews
        /// </summary>
        /// <returns>Base</returns>
        public override string ToString()
        {
            switch (this.AddType)
            {
                case AdditionalTexts.DataEntry:
                    return AllTexts.INF_Additional_Data + " " + this.AddText;

                case AdditionalTexts.PaperAfter:
                    return AllTexts.INF_Additional_After + " " + this.AddText;

                case AdditionalTexts.PaperBefore:
                    return AllTexts.INF_Additional_Before + " " + this.AddText;

                default:
                    return AllTexts.INF_Additional_Unknown + " " + this.AddText;
            }
        }
    }
    #endregion

    #region Definition Test Collection
    /// <summary>
    /// List of the Definition Tests
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("DTCOLLECTION")]
    public class DefTestCollection : List<DefTest>
    {
        private string definitionSyntax { get; set; }

        private DefStatus definitionStatus { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DefTestCollection() : base()
        {
            this.definitionStatus = DefStatus.AllOK;
            this.definitionSyntax = null;
        }

        /// <summary>
        /// Constructor for Reading Buffered from File or Construction
        /// </summary>
        /// <param name="definitionNew">Empty Set Allowed</param>
        public DefTestCollection(string definitionNew)
        {
            // Text read in is not yet checked, so ToString returns it unchanged until the status
            // is raised.
            this.definitionStatus = DefStatus.NotChecked;
            if (!string.IsNullOrWhiteSpace(definitionNew))
            {
                this.definitionSyntax = definitionNew.Trim();
            }
            else
            {
                this.definitionSyntax = null;
            }
        }

        /// <summary>
        /// Constructor for internal single element setup
        /// </summary>
        /// <param name="DefTestNew"></param>
        public DefTestCollection(DefTest DefTestNew) : base()
        {
            // A collection built from one test counts as already checked, and its text comes from
            // that test.
            this.definitionStatus = DefStatus.AllOK;
            this.Add(DefTestNew);
            this.definitionSyntax = DefTestNew.ToString();
        }

        /// <summary>
        /// Copy Routine - Needed for Program Options to Work Properly
        /// </summary>
        /// <returns></returns>
        public DefTestCollection Clone()
        {
            // Builds through the string constructor, which sets the status to not checked, so the
            // status is copied back on the next line.
            DefTestCollection dtRet = new DefTestCollection(this.definitionSyntax);
            dtRet.DefinitionStatus = this.definitionStatus;

            foreach (DefTest dtOne in this)
            {
                dtRet.Add(dtOne.Clone());
            }

            return dtRet;
        }

        /// <summary>
        /// Provide read only access to the original definition, used in error checking
        /// </summary>
        public string DefinitionTestSyntax
        {
            get
            {
                return this.definitionSyntax;
            }
        }

        /// <summary>
        /// Control Access to the Debug Report
        /// </summary>
        public DefStatus DefinitionStatus
        {
            get
            {
                return this.definitionStatus;
            }

            set
            {
                this.definitionStatus = value;
            }
        }

        /// <summary>
        /// Returns either 0 if no entry based test here, or if found
        /// returns a reference to the only entry based test
        /// This is used for identification purposes, for instance
        /// location definintions which need to identify the Location Number within the "Names" list
        /// </summary>
        public DefTestValue OnlySingleEntryRef
        {
            get
            {
                // Must be only one controller
                if (this.Count == 1)
                {
                    // Which must be Values, Integer, Equals only
                    DefTestValue dtRet = this[0] as DefTestValue;
                    if (   (dtRet != null)
                        && (dtRet.IntegerTest)
                        && (!dtRet.NegativeTest)
                        && (dtRet.TestType == DefTestTypes.OneValue))
                    {
                        // return this to the requesting function
                        return dtRet;
                    }
                }

                // No
                return null;
            }
        }

        /// <summary>
        /// Used to check whether this is valid for global test types
        /// </summary>
        public bool ValidForGlobal
        {
            get
            {
                // This can determine whether to add or remove a Special Test on already validated structures
                if (this.Count == 1)
                {
                    if (this[0].TestIsSpecial)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Call Externally to Replace Text
        /// </summary>
        public void ReplaceSyntax()
        {
            // Reset if we've done a check
            if (this.definitionStatus >= DefStatus.AllOK)
            {
                definitionSyntax = ToString();
            }
        }

        /// <summary>
        /// Idiots guide controller against Definition Errors!
        /// </summary>
        /// <returns>If true we've changed things</returns>
        public bool TidyUpDefinition()
        {
            bool bRet = false;

            // Step 1: Empty or stand alone definitions
            try
            {
                // Empty definition is always All Data
                if (this.Count <= 0)
                {
                    DefTest dtDef = new DefTest(DefTestTypes.ControlSpecialTrue);
                    this.Add(dtDef);

                    return true;
                }

                // Stand Alone Entry, Compare or Special needs no tidying
                if (this.Count == 1)
                {
                    // A single entry, compare or special test is already well formed; bracket and
                    // operator lone tests fall through and get removed by the later steps.
                    if (this[0].TestRefersToEntry || this[0].TestRefersToEntryCompare || this[0].TestIsSpecial)
                    {
                        return false;
                    }
                }
            }
            catch { }

            // Step 2: Specials Should Only be there if on its own
            bRet = false;
            try
            {
                // See if any entry refering tests here
                bool bIsEntryRefering = false;
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].TestRefersToEntry || this[i].TestRefersToEntryCompare)
                    {
                        bIsEntryRefering = true;
                        break;
                    }
                }

                // If we are entry refering Remove any specials
                if (bIsEntryRefering)
                {
                    do
                    {
                        bool bRelocate = false;

                        for (int i = 0; i < this.Count; i++)
                        {
                            if (this[i].TestIsSpecial)
                            {
                                this.RemoveAt(i); bRelocate = true; break;
                            }
                        }

                        if (!bRelocate) break;
                        bRet = true;
                    } while (true);
                }
                else
                {
                    do
                    {
                        bool bRelocate = false;
                        bool bSurplus = false;

                        // Remove all but the first special
                        for (int i = 0; i < this.Count; i++)
                        {
                            // With no entry tests present, everything but the first special goes;
                            // brackets and operators count as non-specials and are removed too.
                            if (!this[i].TestIsSpecial || bSurplus)
                            {
                                this.RemoveAt(i); bRelocate = true; break;
                            }

                            if (this[i].TestIsSpecial)
                            {
                                bSurplus = true;
                            }
                        }

                        if (!bRelocate) break;
                        bRet = true;
                    } while (true);
                }
            }
            catch { }

            // Step 3: Correct Malformed Bracketing
            try
            {
                // Count Should be Zero
                int Count = 0;

                // Count Pairs
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].TestIsOpen)
                    {
                        Count++;
                    }
                    if (this[i].TestIsClose)
                    {
                        Count--;
                    }
                }

                // If Positive - must have had too many '(', so add ')' at the end
                if (Count > 0)
                {
                    // Extra opens are balanced by appending closes at the end: "((a" becomes
                    // "((a))".
                    for (int i = 0; i < Count; i++)
                    {
                        DefTest dtClose = new DefTest(DefTestTypes.ControlClose);
                        this.Add(dtClose);
                    }

                    bRet = true;
                }

                // If negative, must have had too many ')', so insert '(' at the start
                if (Count < 0)
                {
                    // Extra closes are balanced by inserting plain opens at the start: "a))"
                    // becomes "((a))".
                    for (int i = 0; i < -Count; i++)
                    {
                        DefTest dtOpen = new DefTest(DefTestTypes.ControlOpen);
                        this.Insert(0,dtOpen);
                    }

                    bRet = true;
                }
            }
            catch { }

            // Step 4: Correct Malformed Operators
            try
            {
                // Remove doubled, leading and trailing operators
                do
                {
                    bool bRelocate = false;
                    for (int i = 0; i < this.Count; i++)
                    {
                        if (this[i].TestIsOperator)
                        {
                            // Check for Doubles
                            if (i + 1 < this.Count)
                            {
                                // In a doubled operator the second one goes, so "a.+b" keeps the
                                // And.
                                if (this[i + 1].TestIsOperator)
                                {
                                    this.RemoveAt(i + 1); bRelocate = true; break;
                                }
                            }

                            // Next, check for leaders - a) This is first, b) Follows an Open, c) Follows another Operator, d) Follows a Special
                            if ((i == 0) || this[i - 1].TestIsOperator || this[i-1].TestIsOpen || this[i-1].TestIsSpecial)
                            {
                                this.RemoveAt(i); bRelocate = true; break;
                            }

                            // Next, check for Trailers - a) This is Last, b) Is Last before Close, c) Precedes a Special
                            if ((i + 1 >= this.Count) || this[i + 1].TestIsClose || this[i+1].TestIsSpecial)
                            {
                                this.RemoveAt(i); bRelocate = true; break;
                            }
                        }
                    }

                    if (!bRelocate) break;
                    bRet = true;
                } while (true);
            }
            catch { }

            // Step 5: Insert an And operator between adjacent entries
            try
            {
                do
                {
                    bool bRelocate = false;
                    for (int i = 0; i < this.Count; i++)
                    {
                        // An entry or close followed by an entry or open needs an operator
                        if (this[i].TestRefersToEntry || this[i].TestRefersToEntryCompare || this[i].TestIsClose)
                        {
                            if (i + 1 < this.Count)
                            {
                                if (this[i + 1].TestRefersToEntry || this[i + 1].TestRefersToEntryCompare || this[i + 1].TestIsOpen)
                                {
                                    DefTest dtRet = new DefTest(DefTestTypes.ControlAnd);
                                    this.Insert(i + 1, dtRet); bRelocate = true; break;
                                }
                            }
                             
                        }
                    }

                    if (!bRelocate) break;
                    bRet = true;
                } while (true);
            }
            catch { }

            // Step 6: Remove Non-Conforming Open-Close Brackets
            try
            {
                bool bRelocate;
                do
                {
                    bRelocate = false;
                    // Find An Open
                    for (int i = 0; i < this.Count; i++)
                    {
                        if (this[i].TestIsOpen)
                        {
                            bool bEntry = false;
                            bool bOperator = false;
                            int iLevel = 1;
                            int iClose = 0;

                            // Find its close
                            for (int j = i + 1; j < this.Count; j++)
                            {
                                // iClose ends at the matching close, or at the last element if no
                                // match exists; step 3 has already balanced the totals.
                                iClose = j;

                                if (this[j].TestIsOpen)
                                {
                                    iLevel++;
                                }
                                else
                                {
                                    if (this[j].TestIsClose)
                                    {
                                        iLevel--;
                                        if (iLevel <= 0)
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (this[j].TestRefersToEntry || this[j].TestRefersToEntryCompare)
                                {
                                    bEntry = true;
                                }

                                // Only operators directly inside this bracket count; operators in
                                // deeper brackets do not justify keeping this one.
                                if ((iLevel == 1) && this[j].TestIsOperator)
                                {
                                    bOperator = true;
                                }

                                // Skip to next close or end of array
                            }

                            if (!bEntry)
                            {
                                // Unecessary to have a block which doesn't refer to any entries
                                for (int j = iClose; j >= i; j--)
                                {
                                    RemoveAt(j);
                                }

                                bRelocate = true;
                                break;
                            }
                            else
                            {
                                if (bEntry && !bOperator && this[i].TestType == DefTestTypes.ControlOpen)
                                {
                                    // Unecessary to have a block with only one entry and no operators
                                    RemoveAt(iClose);
                                    RemoveAt(i);
                                    bRelocate = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (bRelocate)
                    {
                        bRet = true;
                    }
                } while (bRelocate);
            }
            catch { }

            // Step 7: End Result There Must be at least one Test
            try
            {

                // If tidying removed everything, the definition falls back to a single true
                // special, as in step 1.
                if (this.Count <= 0)
                {
                    // Empty definition is always All Data
                    DefTest dtDef = new DefTest(DefTestTypes.ControlSpecialTrue);
                    this.Add(dtDef);

                    bRet = true;
                }
            }
            catch { }

            return bRet;
        }

        /// <summary>
        /// Merge Ranges that contain numbers to reduce excessive DTCs especially with Management Files
        /// Returns true if update actually performed.
        /// </summary>
        /// <returns></returns>
        public bool TidyMergeRanges()
        {
            bool bRet = false; 
            try
            {
                // start at 0
                int iLeft = 0;

                // Do entire list until no changes
                bool bChanged;
                // Repeats whole passes until a pass makes no merge; each merge rewrites the list
                // and stops the pass, so scanning always restarts from the original index.
                do
                {
                    // Indicator
                    bChanged = false;

                    // Indicators are Start and End of the left anchored matching item string.
                    int iStart = -1;
                    int iEnd = -1;

                    // Control is done in this loop.
                    for (int i = iLeft; i < this.Count; i++)
                    {
                        DefTest dt = this[i];

                        // Skip Or operators
                        if (dt.TestIsOperator && (dt.TestType == DefTestTypes.ControlOr))
                        {
                            continue;
                        }

                        // Whatever else we must refer to an entry
                        if (dt.TestRefersToEntry)
                        {
                            // Must be either one value or range
                            if ((dt.TestType == DefTestTypes.OneValue) || (dt.TestType == DefTestTypes.Range))
                            {
                                // Must not be negative
                                if (!((DefTestEntry)dt).TestIsNegative)
                                {
                                    // Must not be a character test - only integer allowed for range merge
                                    if (dt.GetType().Name != "DefTestCharacter")
                                    {
                                        // Empty String - set start
                                        if (iStart < 0) iStart = i;

                                        // Store in End
                                        iEnd = i;

                                        // The last element of the list also ends the run here, so
                                        // a run reaching the end of the list is still merged.
                                        if (i < (this.Count - 1))
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                        // End of a run - merge if it holds more than one entry
                        if ((iStart >= 0) && (iEnd > iStart))
                        {
                            // Merge up from Start to End
                            List<DefTestValue> ReOrg = new List<DefTestValue>();
                            List<DefTestValue> MatchLine;
                            int iPointer;

                            // Load the Appropriate DTVs into ReOrg
                            for (int j = iStart; j <= iEnd; j++)
                            {
                                if (this[j].TestRefersToEntry)
                                {
                                    ReOrg.Add((DefTestValue)this[j]);
                                }
                            }

                            // Sort the locally held data, this allows merging
                            ReOrg.Sort();

                            // Add First To Merge List
                            MatchLine = new List<DefTestValue>();
                            MatchLine.Add(ReOrg[0]);

                            // Pointer In List To Last Entry
                            iPointer = 0;

                            // From 2nd through to end of List scan
                            for (int j = 1; j < ReOrg.Count; j++)
                            {
                                // If Name Match
                                if ((ReOrg[j].EntryName == MatchLine[iPointer].EntryName) &&
                                    (ReOrg[j].TestIsInteger == true) && (MatchLine[iPointer].TestIsInteger == true))
                                {
                                    // Join ONE and ONE into RANGE
                                    if ((MatchLine[iPointer].TestType == DefTestTypes.OneValue) &&
                                        (ReOrg[j].TestType == DefTestTypes.OneValue))
                                    {
                                        // Discard because is a duplicate
                                        if (ReOrg[j].TestValue == MatchLine[iPointer].TestValue)
                                        {
                                            bChanged = true;
                                            continue;
                                        }

                                        // If consecutive merge into Existing Entry, otherwise retain both entries
                                        if ((MatchLine[iPointer].TestValue + 1) == ReOrg[j].TestValue)
                                        {
                                            MatchLine[iPointer].TestType = DefTestTypes.Range;
                                            MatchLine[iPointer].TestValueHigh = ReOrg[j].TestValue;

                                            bChanged = true; continue;
                                        }
                                    }

                                    if ((MatchLine[iPointer].TestType == DefTestTypes.Range) && 
                                        (ReOrg[j].TestType == DefTestTypes.OneValue))
                                    {
                                        // We're inside or low-bound, discard onlies
                                        if ((MatchLine[iPointer].TestValue <= ReOrg[j].TestValue) &&
                                            (MatchLine[iPointer].TestValueHigh >= ReOrg[j].TestValue)
                                            )
                                        {
                                            bChanged = true; continue;
                                        }

                                        // Is Index + 1 - Preceding Continous eg Range is 1,2, Second is 3
                                        if ((MatchLine[iPointer].TestValueHigh + 1) == ReOrg[j].TestValue)
                                        {
                                            // Grow Range Upwards With ONE
                                            MatchLine[iPointer].TestValueHigh = ReOrg[j].TestValue;
                                            bChanged = true; continue;
                                        }
                                    }
                                    if ((MatchLine[iPointer].TestType == DefTestTypes.OneValue) &&
                                        (ReOrg[j].TestType == DefTestTypes.Range))
                                    {
                                        // The first is wholly within the second, so use the second's range
                                        if ((MatchLine[iPointer].TestValue >= ReOrg[j].TestValue) &&
                                            (MatchLine[iPointer].TestValueHigh <= ReOrg[j].TestValueHigh))
                                        {
                                            MatchLine[iPointer].TestType = DefTestTypes.Range;
                                            MatchLine[iPointer].TestValue = ReOrg[j].TestValue;
                                            MatchLine[iPointer].TestValueHigh = ReOrg[j].TestValueHigh;
                                            bChanged = true; continue;
                                        }

                                        // Is Index Trailing - Preceding Continuous eg Range is 1, second is 2,3
                                        if ((MatchLine[iPointer].TestValue + 1) == ReOrg[j].TestValue)
                                        {
                                            // Grow Range Upwards Entirely With OTHER RANGE
                                            MatchLine[iPointer].TestType = DefTestTypes.Range;
                                            // Don't update lower bound because One can't be greater
                                            MatchLine[iPointer].TestValueHigh = ReOrg[j].TestValueHigh;

                                            bChanged = true; continue;
                                        }
                                    }
                                    if ((MatchLine[iPointer].TestType == DefTestTypes.Range) &&
                                        (ReOrg[j].TestType == DefTestTypes.Range))
                                    {
                                        // Is Index Trailing - Preceding Continuous Or Overlapping Eg, Preceding Range is 1,2 and this is 3,4 or 2,3
                                        if (MatchLine[iPointer].TestValue <= ReOrg[j].TestValue)
                                        {
                                            if ((MatchLine[iPointer].TestValueHigh + 1) >= ReOrg[j].TestValue)
                                            {
                                                // Only if This High is greater than Preceding High
                                                if (ReOrg[j].TestValueHigh > MatchLine[iPointer].TestValueHigh)
                                                {
                                                    // Grow Range Upwards With New High
                                                    MatchLine[iPointer].TestValueHigh = ReOrg[j].TestValueHigh;

                                                    bChanged = true; continue;
                                                }
                                            }
                                        }
                                        
                                    }
                                }

                                // Not Merged - Add New And Continue
                                MatchLine.Add(ReOrg[j]);
                                iPointer++;
                            }

                            // If a merge was performed
                            if (bChanged)
                            {
                                bRet = true;

                                // Merge and Delete
                                int iMatch = 0;
                                int iKeepEnd = iEnd;                    // For RemoveRange

                                // Replace 
                                for (int j = iStart; j <= iEnd; j++)
                                {
                                    // Run out because less went in
                                    if (iMatch >= MatchLine.Count)
                                    {
                                        break;
                                    }

                                    // Don't Use Non Entry
                                    if (this[j].TestRefersToEntry)
                                    {
                                        this[j] = MatchLine[iMatch++];
                                    }
                                    iKeepEnd = j;
                                }

                                // Too Many Unused's Spare
                                if (iKeepEnd > iEnd) break;

                                // Delete Unusued
                                this.RemoveRange(iKeepEnd + 1, iEnd - iKeepEnd);
                                // The list has changed size, so the pass restarts rather than
                                // continuing with stale indices.
                                break;
                            }
                        }

                        // Reset for next pass
                        iStart = -1;
                        iEnd = -1;
                        // The next run can only start after the element that ended this one.
                        iLeft = i + 1;
                    }
                } while (bChanged);
            }
            catch { }

            return bRet;
        }

        /// <summary>
        /// Calculates the nesting level of each test and returns the highest level
        /// </summary>
        public int GetLevels()
        {
            int iMaxLevel = 0;
            int iLevel = 0;

            // Create List of Level-Segregated Members
            for (int i = 0; i < this.Count; i++)
            {
                DefTest dt = this[i];

                // Each test gets the depth it sits at; an open is counted one deeper below, so an
                // open and its close end up at the same level.
                dt.OrderLevel = iLevel;

                switch (dt.TestType)
                {
                    case DefTestTypes.ControlClose:
                    case DefTestTypes.ControlNotClose:
                        iLevel--;

                        // Walks back to the matching open at the close's own level and copies its
                        // kind, so a close after "n(" becomes a not-close and the brackets stay
                        // paired.
                        for (int j = i - 1; j >= 0; j--)
                        {
                            DefTest dtFind = this[j];
                            if (dtFind.OrderLevel == dt.OrderLevel)
                            {
                                if (dtFind.TestType == DefTestTypes.ControlNotOpen)
                                {
                                    dt.TestType = DefTestTypes.ControlNotClose;
                                    break;
                                }
                                if (dtFind.TestType == DefTestTypes.ControlOpen)
                                {
                                    dt.TestType = DefTestTypes.ControlClose;
                                    break;
                                }
                            }
                        }

                        break;
                    case DefTestTypes.ControlOpen:
                    case DefTestTypes.ControlNotOpen:
                        iLevel++;
                        dt.OrderLevel++;
                        if (iLevel > iMaxLevel)
                        {
                            iMaxLevel = iLevel;
                        }
                        break;
                }
            }

            // Create List of Locations
            int[] iLevelStart = new int[iMaxLevel + 1];
            int[] iLevelType = new int[iMaxLevel + 1];
            iLevelStart[0] = 0;
            iLevelType[0] = 0;

            int iDoingLevel = 0;

            for (int i = 0; i < this.Count; i++)
            {
                DefTest dt = this[i];
                
                int iThisLevel  = dt.OrderLevel;
                // Entering a deeper level records where that level's run starts and clears the
                // operator seen there.
                if (iThisLevel > iDoingLevel)
                {
                    iLevelStart[iThisLevel] = i;
                    iLevelType[iThisLevel] = 0;
                }

                iDoingLevel = iThisLevel;

                switch (dt.TestType)
                {
                    case DefTestTypes.ControlAnd:
                    case DefTestTypes.ControlOr:
                        if (iLevelType[iThisLevel] != 0)
                        {
                            // Mixing And and Or at one level pushes everything since the level
                            // start one level deeper, so earlier operands bind tighter than the
                            // mixed operator.
                            if ((int)dt.TestType != iLevelType[iThisLevel])
                            {
                                for (int j = iLevelStart[iThisLevel]; j < i; j++)
                                {
                                    DefTest dtRetype = this[j];
                                    dtRetype.OrderLevel++;
                                    if (dtRetype.OrderLevel > iMaxLevel)
                                    {
                                        iMaxLevel = dtRetype.OrderLevel;
                                    }
                                }
                            }
                        }
                        // Stores the enum value of the last operator seen at this level; zero
                        // means none has been seen yet.
                        iLevelType[iThisLevel] = (int)dt.TestType;
                        break;
                }
            }

            // This can be greater than the deepest bracket level because of the re-levelling for
            // mixed operators above.
            return iMaxLevel;
        }

        /// <summary>
        /// Return Entry Based Test, or null
        /// </summary>
        /// <returns></returns>
        public DefTestEntry GetFirstWithEntry()
        {
            if (this.Count > 0)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].TestRefersToEntry || this[i].TestRefersToEntryCompare)
                    {
                        return ((DefTestEntry)this[i]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Return Entry Based Test, or null
        /// </summary>
        /// <returns></returns>
        public DefTestEntry GetLastWithEntry()
        {
            if (this.Count > 0)
            {
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    if (this[i].TestRefersToEntry || this[i].TestRefersToEntryCompare)
                    {
                        return ((DefTestEntry)this[i]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// ToText Debug - preserves original text if legal original
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only after a check has passed is the text rebuilt from the tests; before that the
            // text as supplied is returned unchanged.
            if (this.definitionStatus >= DefStatus.AllOK)
            {
                StringBuilder sbRet = new StringBuilder();
                foreach (DefTest dt in this)
                {
                    sbRet.Append(dt.ToString());
                }
                return sbRet.ToString();
            }
            else
            {
                return definitionSyntax;
            }
        }

        /// <summary>
        /// ToText CSV File - preserves original text if legal original
        /// </summary>
        /// <returns></returns>
        public string ToStringQDF()
        {
            if (this.definitionStatus >= DefStatus.AllOK)
            {
                StringBuilder sbRet = new StringBuilder();
                foreach (DefTest dt in this)
                {
                    sbRet.Append(dt.ToStringQDF());
                }
                return sbRet.ToString();
            }
            else
            {
                return definitionSyntax;
            }
        }

        /// <summary>
        /// ToText 18 March 2017 Preserves spaces between tests
        /// </summary>
        /// <returns></returns>
        public string ToStringSpaced()
        {
            if (this.definitionStatus >= DefStatus.AllOK)
            {
                StringBuilder sbRet = new StringBuilder();
                foreach (DefTest dt in this)
                {
                    sbRet.Append(dt.ToString());
                    sbRet.Append(" ");
                }
                return sbRet.ToString().TrimEnd();
            }
            else
            {
                return definitionSyntax;
            }
        }
    }
    #endregion

    #region Definition Test
    /// <summary>
    /// One Definition Test, used for matching and reporting
    /// This is a "parent" for "entry tests", which test values and contain the result of preparative tests
    /// Descendant classes test values and ranges 
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("DT")]
    public class DefTest : IComparable 
    {
        /// <summary>
        /// Definition Tests can Only ever be as shown
        /// </summary>
        [XmlAttribute]
        public DefTestTypes TestType { get; set; }

        /// <summary>
        /// Determines Order Of Test Processing
        /// </summary>
        protected int testOrderLevel { get; set; }

        /// <summary>
        /// Parameterless constructor 
        /// </summary>
        public DefTest()
        {

        }

        /// <summary>
        /// Constructor with data
        /// </summary>
        /// <param name="TypeNew"></param>
        public DefTest(DefTestTypes TypeNew)
        {
            // Only control types (brackets, operators, specials) are accepted; entry tests must
            // use their own classes.
            if (   (TypeNew != DefTestTypes.ControlAnd)
                && (TypeNew != DefTestTypes.ControlClose)
                && (TypeNew != DefTestTypes.ControlNotClose)
                && (TypeNew != DefTestTypes.ControlNotOpen)
                && (TypeNew != DefTestTypes.ControlOpen)
                && (TypeNew != DefTestTypes.ControlOr)
                && (TypeNew != DefTestTypes.ControlSpecialFalse)
                && (TypeNew != DefTestTypes.ControlSpecialReject)
                && (TypeNew != DefTestTypes.ControlSpecialTrue)
                )
            {
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - DefTest 1");
            }

            this.TestType = TypeNew;
        }

        /// <summary>
        /// Copy Constructor - Needed for Program Options to Work Properly
        /// </summary>
        /// <returns></returns>
        public DefTest Clone()
        {
            // Only an object whose runtime class is exactly DefTestEntry goes to its own Clone;
            // every other class, subclasses included, gets a memberwise copy.
            if (this.GetType().Name == "DefTestEntry")
            {
                return ((DefTestEntry)this).Clone();
            }
            else
            {
                return (DefTest)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Virtual Calls - To Report Test Type
        /// </summary>
        /// <returns></returns>
        public bool TestIsSpecial
        {
            get
            {
                switch (this.TestType)
                {
                    case DefTestTypes.ControlSpecialFalse:
                    case DefTestTypes.ControlSpecialReject:
                    case DefTestTypes.ControlSpecialTrue:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Virtual Calls - To Report Test Type
        /// </summary>
        /// <returns></returns>
        public bool TestIsOperator
        {
            get
            {
                switch (this.TestType)
                {
                    case DefTestTypes.ControlAnd:
                    case DefTestTypes.ControlOr:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Virtual Calls - To Report Test Type
        /// </summary>
        /// <returns></returns>
        public bool TestIsOpen
        {
            get
            {
                switch (this.TestType)
                {
                    case DefTestTypes.ControlNotOpen:
                    case DefTestTypes.ControlOpen:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Virtual Calls - To Report Test Type
        /// </summary>
        /// <returns></returns>
        public bool TestIsClose
        {
            get
            {
                switch (this.TestType)
                {
                    case DefTestTypes.ControlClose:
                    case DefTestTypes.ControlNotClose:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Virtual Calls - To Report Test Type
        /// </summary>
        /// <returns></returns>
        public bool TestRefersToEntry
        {
            get
            {
                switch (this.TestType)
                {
                    case DefTestTypes.CharacterIsOneOf:
                    case DefTestTypes.CharacterIsNoneOf:
                    case DefTestTypes.CharacterEqualsEntry:
                    case DefTestTypes.CharacterNotEqualsEntry:
                    case DefTestTypes.OneValue:
                    case DefTestTypes.OneValueNot:
                    case DefTestTypes.Range:
                    case DefTestTypes.RangeNot:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Virtual Calls - To Report Test Type
        /// </summary>
        /// <returns></returns>
        public bool TestRefersToEntrySpecific
        {
            get
            {
                switch (this.TestType)
                {
                    case DefTestTypes.CharacterEqualsEntry:
                    case DefTestTypes.CharacterNotEqualsEntry:
                    case DefTestTypes.OneValueNot:
                    case DefTestTypes.RangeNot:
                        return true;

                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Virtual Calls - To Report Test Type
        /// </summary>
        /// <returns></returns>
        public bool TestRefersToEntryCompare
        {
            get
            {
                switch (this.TestType)
                {
                    case DefTestTypes.CompareLocation:
                    case DefTestTypes.CompareSurname:
                    case DefTestTypes.CompareValues:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// True unless this is a negated entry test
        /// </summary>
        public bool TestIsPositive
        {
            get
            {
                return !(this is DefTestEntry dte && dte.NegativeTest);
            }
        }

        /// <summary>
        /// Provide access to the calculated level
        /// </summary>
        public int OrderLevel
        {
            get
            {
                return this.testOrderLevel;
            }

                set
            {
                this.testOrderLevel = value;
            }
        }

        /// <summary>
        /// Virtual call - to return a printable text equivelent
        /// </summary>
        /// <returns></returns>
        public virtual string ToText()
        {
            switch (this.TestType)
            {
                case DefTestTypes.ControlAnd :
                    return AllTexts.CON_Filter_And;

                case DefTestTypes.ControlClose:
                case DefTestTypes.ControlNotClose:
                    return AllTexts.CON_Filter_Close;

                case DefTestTypes.ControlNotOpen:
                    return AllTexts.CON_Filter_Not + AllTexts.CON_Filter_Open;

                case DefTestTypes.ControlOpen:
                    return AllTexts.CON_Filter_Open;

                case DefTestTypes.ControlOr:
                    return AllTexts.CON_Filter_Or;

                case DefTestTypes.ControlSpecialFalse:
                    return AllTexts.CON_Filter_False;

                case DefTestTypes.ControlSpecialReject:
                    return AllTexts.CON_Filter_Reject;

                case DefTestTypes.ControlSpecialTrue:
                    return AllTexts.CON_Filter_True;

                default:
                    return AllTexts.CON_Definition_Faulty;
            }
        }

        /// <summary>
        /// To Text - For Writing Back In TEXT Format & Debugging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            switch (this.TestType)
            {
                case DefTestTypes.ControlAnd:
                    return ".";

                case DefTestTypes.ControlClose:
                case DefTestTypes.ControlNotClose:
                    return ")";

                case DefTestTypes.ControlNotOpen:
                    return "n(";

                case DefTestTypes.ControlOpen:
                    return "(";

                case DefTestTypes.ControlOr:
                    return "+";

                case DefTestTypes.ControlSpecialFalse:
                    return "f";

                case DefTestTypes.ControlSpecialReject:
                    return "r";

                case DefTestTypes.ControlSpecialTrue:
                    return "t";

                default:
                    // A plain DefTest with an entry type prints "???" instead of throwing.
                    if (this is DefTestEntry)
                    {
                        return ((DefTestEntry)this).ToString();
                    }
                    else
                    {
                        return "???";
                    }
            }
        }

        /// <summary>
        /// To Text -12 March 2018 - For Writing Back in QueryDef File format
        /// </summary>
        /// <returns></returns>
        public virtual string ToStringQDF()
        {
            switch (this.TestType)
            {
                case DefTestTypes.ControlAnd:
                    return ".";

                case DefTestTypes.ControlClose:
                case DefTestTypes.ControlNotClose:
                    return ")";

                case DefTestTypes.ControlNotOpen:
                    return "n(";

                case DefTestTypes.ControlOpen:
                    return "(";

                case DefTestTypes.ControlOr:
                    return "+";

                case DefTestTypes.ControlSpecialFalse:
                    return "f";

                case DefTestTypes.ControlSpecialReject:
                    return "r";

                case DefTestTypes.ControlSpecialTrue:
                    return "t";

                default:
                    // Any type not handled above is cast to DefTestEntry, so a plain DefTest
                    // carrying an entry type throws here.
                    return ((DefTestEntry)this).ToStringQDF();
            }
        }

        /// <summary>
        /// Used for Sorting The Character Names for Writing in Alphabetical Order
        /// </summary>
        public int CompareTo(object obj)
        {
            return DefTest.DoCompare(this, (DefTest)obj);
        }

        public static int DoCompare(DefTest thisTest, DefTest thatTest)
        {
            int iRet;

            // Convention is {Then not Entry}, {new} {entry}, {swap}, {operator}, {controltests}, {Default Else Condition}}
            iRet = (!thisTest.TestRefersToEntry && !thisTest.TestRefersToEntryCompare).CompareTo
              (      !thatTest.TestRefersToEntry && !thatTest.TestRefersToEntryCompare);
            if (iRet != 0) return iRet;

            // Special Case - Neither Is An Entry
            if (!thisTest.TestRefersToEntry && !thisTest.TestRefersToEntryCompare)
            {
                // Two non-entry tests are ordered only by the numeric value of their type.
                return thisTest.TestType.CompareTo(thatTest.TestType);
            }

            // We're Entry Sorting Now

            // Sort by Lowest (Current) Entry Number
            iRet = ((DefTestEntry)thisTest).LastBase1.CompareTo(((DefTestEntry)thatTest).LastBase1);
            if (iRet != 0) return iRet;

            // Compare Less Desirable Than 
            iRet = (!thisTest.TestRefersToEntryCompare).CompareTo
                (    !thatTest.TestRefersToEntryCompare);
            if (iRet != 0) return iRet;

            // Entry Less Desirable than Specific
            iRet = (!thisTest.TestRefersToEntrySpecific).CompareTo
                (    !thatTest.TestRefersToEntrySpecific);
            if (iRet != 0) return iRet;

            // Process Compares
            if (thisTest.TestRefersToEntryCompare && thatTest.TestRefersToEntryCompare)
            {
                iRet = ((DefTestValueCompare)thisTest).CompareLastBase1.CompareTo(((DefTestValueCompare)thatTest).CompareLastBase1);
                if (iRet != 0) return iRet;
            }

            // End of Processing Non-Testing Specific
            if (!thisTest.TestRefersToEntrySpecific)
            {
                // Otherwise Catch All So that they get in small groups together
                iRet = ((DefTestEntry)thisTest).TestIsNegative.CompareTo(((DefTestEntry)thatTest).TestIsNegative);
                if (iRet != 0) return iRet;

                // Put in ascending value order
                return thisTest.TestType.CompareTo(thatTest.TestType);
            }

            // Process Integers then Names - we're testing for specific Here
            // Need to Put Strings & Integers In Order
            iRet = thisTest.GetType().Name.CompareTo(thatTest.GetType().Name);
            if (iRet != 0) return iRet;

            // Process Integers 
            if (thisTest.GetType().Name == "DefTestValue")
            {
                // Process Integers before Floats
                iRet = (!((DefTestValue)thisTest).IntegerTest).CompareTo(!((DefTestValue)thatTest).IntegerTest);
                if (iRet != 0) return iRet;

                // Put Numeric Order Ascending
                if (((DefTestValue)thisTest).IntegerTest)
                {
                    iRet = ((DefTestValue)thisTest).TestValue.CompareTo(((DefTestValue)thatTest).TestValue);
                    if (iRet != 0) return iRet;

                    iRet = ((DefTestValue)thisTest).TestValueHigh.CompareTo(((DefTestValue)thatTest).TestValueHigh);
                    if (iRet != 0) return iRet;
                }
                else
                {
                    iRet = ((DefTestValue)thisTest).TestValueFloat.CompareTo(((DefTestValue)thatTest).TestValueFloat);
                    if (iRet != 0) return iRet;

                    iRet = ((DefTestValue)thisTest).TestValueHighFloat.CompareTo(((DefTestValue)thatTest).TestValueHighFloat);
                    if (iRet != 0) return iRet;
                }
            }

            // Put Strings In Ascending Order
            if (thisTest.GetType().Name == "DefTestCharacter")
            {
                iRet = ((DefTestCharacter)thisTest).TestString.CompareTo(((DefTestCharacter)thatTest).TestString);
                if (iRet != 0) return iRet;
            }

            // Write Out Negatives then Positives
            iRet = ((DefTestEntry)thisTest).TestIsNegative.CompareTo(((DefTestEntry)thatTest).TestIsNegative);
            if (iRet != 0) return iRet;

            // Otherwise Catch All So that they get in small groups together
            return thisTest.TestType.CompareTo(thatTest.TestType);
        }
    }
    #endregion
}
