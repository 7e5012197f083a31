/*
 * Defines the responses of an entry: an abstract Response holding a number, text, score, a packed
 * set of flags and a column identifier, with QuestionResponse adding an input key, a data code, a
 * data-location offset and nested filter, routing and additional-text objects, and
 * VariableResponse adding a definition-test collection. The protected typeOfEntry set by each
 * subclass constructor drives Clone, InputKeyDisplay and the typed copy methods, which first copy
 * the shared fields through CopyResponseTo and then the subtype's own. ResponseCollection is a
 * list of responses that clones or converts them between the two kinds and finds a response by its
 * number, trying the number as a 1-based position before scanning. Scores live as a double where
 * NaN means unset and are serialized as invariant-culture text.
 */
using System.Linq;

namespace VeldaTro.Britenix.Portable.Library
{

  // **** RESPONSE CLASS  

  [System.Runtime.Serialization.DataContract]
  [System.ServiceModel.XmlSerializerFormat]
  public class ResponseCollection : System.Collections.Generic.List<Response>
  {

    // ********************************  CONSTRUCTOR

    public ResponseCollection() : base()
    { }

    // ********************************  METHODS TO COPY RESPONSES  

    public ResponseCollection Clone()
    {
      // Each response is copied through Response.Clone, which picks the subtype from the
      // response's entry type.
      ResponseCollection rOut = new ResponseCollection();
      foreach (Response rTo in this)
        rOut.Add(rTo.Clone());
      return (rOut);
    }
     
    public ResponseCollection CloneVToQ()
    {
      ResponseCollection rOut = new ResponseCollection();
      foreach (Response rTo in this)
      {
        // Only score, number, flags and text are carried; column identifier, rank level and all
        // subtype data are left at QuestionResponse defaults. The score passes through its text
        // form, so a NaN score becomes null and is read back as NaN.
        var r = new QuestionResponse { ScoreAsText = rTo.ScoreAsText, ResponseNumber = rTo.ResponseNumber, FlagsResponse = rTo.FlagsResponse, Text = rTo.Text };
        rOut.Add(r);
      }
      return (rOut);
    }

    public ResponseCollection CloneQToV()
    {
      ResponseCollection rOut = new ResponseCollection();
      foreach (Response rTo in this)
      {
        // The new VariableResponse keeps the default definition its constructor sets, since
        // nothing here assigns dtc.
        var r = new VariableResponse { ScoreAsText = rTo.ScoreAsText, ResponseNumber = rTo.ResponseNumber, FlagsResponse = rTo.FlagsResponse, Text = rTo.Text };
        rOut.Add(r);
      }
      return (rOut);
    }

    // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION  

    public override string ToString()
    { return (Count.ToString()); }

    /// <summary>
    /// Counts responses that are neither print-only nor reject-supplemental (so need a data
    /// location) and do not refuse input.
    /// </summary>
    public int CountNotRefused
    { get { int Counter = 0; foreach (Response rTo in this) { if (rTo.NeedsDataLocation && !rTo.RefuseInput) Counter++; } return (Counter); } }

    /// <summary>
    /// Every response counts except those flagged RejectSupplemental.
    /// </summary>
    public int RealResponsesCount
    { get { int Counter = 0; foreach (Response rTo in this) { if (!rTo.RejectSupplemental) Counter++; } return (Counter); } }

    /// <summary>
    /// Starts from 0, so an empty list, or one whose numbers are all zero or negative, yields 0.
    /// </summary>
    public int HighestResponseNumber
    { get { int h = 0; foreach (Response rTo in this) if (rTo.ResponseNumber > h) h = rTo.ResponseNumber; return (h); } }

    /// <summary>
    /// Returns null when no response carries that number.
    /// </summary>
    public Response GetResponseNumber(int NumberToFind)
    { // As "ResponseNumber" is an Index, and that "ResponseNumber" can be far higher than "Count"
      // we firstly look at "ResponseNumber" in case in the same order
      // and in doing so increse speed, otherwway we find the "ResponseNumber" index using " FindIndexOfNumber (NumberToFind );"
      int i = FindIndexOfNumber(NumberToFind);
      if (i < 0)
        return (null);
      return (this[i]);
    }

    public int FindIndexOfNumber(int NumberToFind)
    {
      // For numbers 1, 2, 4 (3 deleted): finding 2 checks position 1, sees 2 and returns at once;
      // finding 4 gives position 3, which equals Count, so the loop below scans and returns index
      // 2.
      int rinc = NumberToFind - 1;  // The whole point of "ResponseNumber" is that it is index unless a response is deleted
      if (rinc >= 0 && rinc < this.Count && this[rinc].ResponseNumber == NumberToFind) // is "ResponseNumber" an index ? If so we do not need to search, which is more than twice as fast
        return (rinc);
      // On duplicate numbers the first match in list order wins.
      for (rinc = 0; rinc < this.Count; rinc++)
        if (this[rinc].ResponseNumber == NumberToFind)
          return (rinc);
      return (-1);
    }

  }

  /// <summary>
  /// Pairs a response with a copy taken at construction, so later edits to ResponseReal do not
  /// reach ResponseClone.
  /// </summary>
  public class ResponseOne
  {

    public Response ResponseReal { get; set; }

    public Response ResponseClone { get; set; }

    public ResponseOne()
    { }

    public ResponseOne(Response responseIn)
    {
      ResponseReal = responseIn;
      // responseIn must not be null; the clone is null if its entry type is neither Question nor
      // Variable.
      ResponseClone = responseIn.Clone();
    }
  }

  /// <summary>
  /// Subclass constructors set typeOfEntry; Clone and InputKeyDisplay cast on it, so it must match
  /// the object's runtime class.
  /// </summary>
  [System.Runtime.Serialization.DataContract]
  [System.ServiceModel.XmlSerializerFormat]
  public abstract class Response
  {

    // ********************************  INDIVIDUAL VARIABLES  

    // **** GENERAL VARIABLES  

    [System.Xml.Serialization.XmlAttribute(AttributeName = "RScore")]
    public string ScoreAsText
    {
      // NaN gives null, so the XML serializer leaves the RScore attribute out; invariant
      // formatting keeps a point as the decimal separator whatever the current culture.
      get
      { // 29/08/2015 Store as "ScoreAsText" to avoid having to set CultureInfo  NumberFormatInfo.InvariantInfo
        if (double.IsNaN(score))
          return (null);
        return (score.ToString(EntryConstants.StrDoubleFormat, System.Globalization.NumberFormatInfo.InvariantInfo));
      }
      set
      { // 29/08/2015 Set as "ScoreAsText" to avoid having to set CultureInfo NumberFormatInfo.InvariantInfo
        // Null, empty text or "U" in any case mean unset. On a parse failure the score is set to
        // NaN before the exception, so a caller that catches it is left with no score.
        if (value == null || value == "" || string.Compare(value, "U", System.StringComparison.CurrentCultureIgnoreCase) == 0)
          score = double.NaN;
        else
        {
          try
          { score = System.Convert.ToDouble(value, System.Globalization.NumberFormatInfo.InvariantInfo); }
          catch { score = double.NaN; throw new System.ArgumentException(AllTexts.ERR_Program_Arg + " - ScoreAsText"); }
        }
      }
    }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "RNum")]
    public int ResponseNumber { get; set; }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "RF")]
    public ResponseFlags FlagsResponse { get; set; }

    [System.Xml.Serialization.XmlElement]
    public string Text { get; set; }

    /// <summary>
    /// A space means no column identifier; AddIdentifierToText tests for it.
    /// </summary>
    [System.Xml.Serialization.XmlElement]
    public char ColIdentifier { get; set; }

    [System.Xml.Serialization.XmlElement]
    public string StrColPlus { get; set; }

    [System.Xml.Serialization.XmlElement]
    public int RankLevel { get; set; }

    protected EntryTypes typeOfEntry { get; set; }

    /// <summary>
    /// Reached from outside only through Score and ScoreAsText; NaN marks "no score".
    /// </summary>
    private double score { get; set; }

    [System.Xml.Serialization.XmlIgnore]
    public EntryTypes EntryType
    {
      get
      { return (typeOfEntry); }
      set
      {
        // Only Question and Variable are accepted; any other type throws, though subclass
        // constructors set typeOfEntry directly.
        if (value == EntryTypes.Question || value == EntryTypes.Variable)
          typeOfEntry = value;
        else
          throw new System.ArgumentException(AllTexts.ERR_Program_Arg + " - EntryType");
      }
    }

    // ********************************  CONSTRUCTORS  

    public Response()
    {
      // Starts with no score and the space marker for no column identifier.
      score = double.NaN; ColIdentifier = ' ';
      StrColPlus = null;
    }

    public Response(string TextNew)
    {
      // Text is trimmed, and blank or null text is stored as null.
      if (!string.IsNullOrWhiteSpace(TextNew))
        Text = TextNew.Trim();
      else
        Text = null;
      score = double.NaN;
    }

    // ********************************  METHODS COMMON TO ALL ENTRYTYPES - COPYING  

    public Response Clone()
    {
      // The casts assume the runtime class matches typeOfEntry, and a mismatch throws
      // InvalidCastException; any other entry type returns null.
      if (typeOfEntry == EntryTypes.Question)
      {
        QuestionResponse qrOut = new QuestionResponse();
        CopyResponseTo(qrOut);    // with this coding this responses could be created as a QuestionResponse 
        ((QuestionResponse)this).CopyQuestionResponseTo(qrOut);     // with this coding this responses could be created as a QuestionResponse 
        return (qrOut);
      }
      if (typeOfEntry == EntryTypes.Variable)
      {
        VariableResponse vrOut = new VariableResponse();
        CopyResponseTo(vrOut);    // with this coding this responses could be created as a VariableResponse 
        ((VariableResponse)this).CopyVariableResponseTo(vrOut);     // with this coding this responses could be created as a VariableResponse 
        return (vrOut);
      }
      return (null);
    }

    /// <summary>
    /// Question-only fields are copied only from a question source; from a variable they keep
    /// QuestionResponse defaults (no key, space data code, offset 0, no nested objects).
    /// </summary>
    public QuestionResponse CloneAsQuestionResponse()
    {
      QuestionResponse qrOut = new QuestionResponse();
      CopyResponseTo(qrOut);    // with this coding this responses could be created as a QuestionResponse 
      // Must follow CopyResponseTo, which copies the source's typeOfEntry onto the new object.
      qrOut.EntryType = EntryTypes.Question;    // Set in case is a variable entry
      if (EntryType == EntryTypes.Question)
        ((QuestionResponse)this).CopyQuestionResponseTo(qrOut);     // with this coding this responses could be created as a QuestionResponse 
      return (qrOut);
    }

    public VariableResponse CloneAsVariableResponse()
    {
      VariableResponse vrOut = new VariableResponse();
      CopyResponseTo(vrOut);    // with this coding this responses could be created as a VariableResponse 
      // Must follow CopyResponseTo for the same reason; from a question source the result keeps
      // the constructor's default definition.
      vrOut.EntryType = EntryTypes.Variable;  // Set in case is a question entry
      if (EntryType == EntryTypes.Variable)
        ((VariableResponse)this).CopyVariableResponseTo(vrOut);     // with this coding this responses could be created as a VariableResponse 
      return (vrOut);
    }

    /// <summary>
    /// Copies only the fields shared by both subtypes, the score included as its raw double so NaN
    /// survives; subtype fields are left to the typed copy methods.
    /// </summary>
    public void CopyResponseTo(Response responseTo)
    {
      responseTo.typeOfEntry = typeOfEntry;
      responseTo.ResponseNumber = ResponseNumber;
      responseTo.Text = Text;
      responseTo.score = score;
      responseTo.FlagsResponse = FlagsResponse;
      responseTo.ColIdentifier = ColIdentifier;
      responseTo.StrColPlus = StrColPlus;
      responseTo.RankLevel = RankLevel;
    }

    /// <summary>
    /// A question shows its input key and a variable its number, e.g. "7"; a missing key or any
    /// other entry type gives "".
    /// </summary>
    public string InputKeyDisplay
    {
      get
      {
        string sOut = null;
        if (EntryType == EntryTypes.Question)
          sOut = ((QuestionResponse)this).InputKey;
        else if (EntryType == EntryTypes.Variable)
          sOut = ResponseNumber.ToString();
        if (sOut == null)
          return ("");
        return (sOut);
      }
    }

    // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION  

    [System.Xml.Serialization.XmlIgnore]
    public double Score
    { get { return (score); } set { score = value; } }

    /// <summary>
    /// True unless PrintOnly or RejectSupplemental is set.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool NeedsDataLocation // This IS NOT executed when QCCOnly ()
    { get { return (!PrintOnly && !RejectSupplemental); } }

    /// <summary>
    /// Each bool property below reads or sets one bit of FlagsResponse, leaving the other bits
    /// alone, so all of them are saved together in the single RF attribute.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool RefuseInput
    {
      get
      { return ((FlagsResponse & ResponseFlags.RefuseInput) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.RefuseInput;
        else
          FlagsResponse &= ~ResponseFlags.RefuseInput;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool SuspendInput
    {
      get
      { return ((FlagsResponse & ResponseFlags.SuspendInput) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.SuspendInput;
        else
          FlagsResponse &= ~ResponseFlags.SuspendInput;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool RejectEmbedded
    {
      get
      { return ((FlagsResponse & ResponseFlags.RejectEmbedded) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.RejectEmbedded;
        else
          FlagsResponse &= ~ResponseFlags.RejectEmbedded;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool RejectSupplemental
    {
      get
      { return ((FlagsResponse & ResponseFlags.RejectSupplemental) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.RejectSupplemental;
        else
          FlagsResponse &= ~ResponseFlags.RejectSupplemental;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool SingleOnly
    {
      // Also reads true when RejectEmbedded or RejectSupplemental is set, but the setter changes
      // only the SingleOnly bit, so setting false can still read back true.
      get
      { return ((FlagsResponse & ResponseFlags.SingleOnly) != 0 || (FlagsResponse & ResponseFlags.RejectEmbedded) != 0 || (FlagsResponse & ResponseFlags.RejectSupplemental) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.SingleOnly;
        else
          FlagsResponse &= ~ResponseFlags.SingleOnly;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool Suppress
    {
      get
      { return ((FlagsResponse & ResponseFlags.Suppress) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.Suppress;
        else
          FlagsResponse &= ~ResponseFlags.Suppress;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool ZeroSuppress
    {
      get
      { return ((FlagsResponse & ResponseFlags.ZeroSuppress) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.ZeroSuppress;
        else
          FlagsResponse &= ~ResponseFlags.ZeroSuppress;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool IgnoreFilter
    {
      // Like SingleOnly, also true under either reject flag while the setter touches only the
      // IgnoreFilter bit.
      get
      { return ((FlagsResponse & ResponseFlags.IgnoreFilter) != 0 || (FlagsResponse & ResponseFlags.RejectEmbedded) != 0 || (FlagsResponse & ResponseFlags.RejectSupplemental) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.IgnoreFilter;
        else
          FlagsResponse &= ~ResponseFlags.IgnoreFilter;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool FixedPosition
    {
      get
      { return ((FlagsResponse & ResponseFlags.FixedPosition) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.FixedPosition;
        else
          FlagsResponse &= ~ResponseFlags.FixedPosition;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool RankBegin
    {
      get
      { return ((FlagsResponse & ResponseFlags.RankBegin) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.RankBegin;
        else
          FlagsResponse &= ~ResponseFlags.RankBegin;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool RankEnd
    {
      get
      { return ((FlagsResponse & ResponseFlags.RankEnd) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.RankEnd;
        else
          FlagsResponse &= ~ResponseFlags.RankEnd;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool PageThrow
    {
      get
      { return ((FlagsResponse & ResponseFlags.PageThrow) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.PageThrow;
        else
          FlagsResponse &= ~ResponseFlags.PageThrow;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool BaseForFollowing
    {
      get
      { return ((FlagsResponse & ResponseFlags.BaseForFollowing) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.BaseForFollowing;
        else
          FlagsResponse &= ~ResponseFlags.BaseForFollowing;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool NoFigures
    {
      get
      { return ((FlagsResponse & ResponseFlags.NoFigures) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.NoFigures;
        else
          FlagsResponse &= ~ResponseFlags.NoFigures;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool Sum
    {
      get
      { return ((FlagsResponse & ResponseFlags.Sum) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.Sum;
        else
          FlagsResponse &= ~ResponseFlags.Sum;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool Ignore
    {
      get
      { return ((FlagsResponse & ResponseFlags.Ignore) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.Ignore;
        else
          FlagsResponse &= ~ResponseFlags.Ignore;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool PrintOnly
    {
      get
      { return ((FlagsResponse & ResponseFlags.PrintOnly) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.PrintOnly;
        else
          FlagsResponse &= ~ResponseFlags.PrintOnly;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool LayoutBlank
    {
      get
      { return ((FlagsResponse & ResponseFlags.LayoutBlank) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.LayoutBlank;
        else
          FlagsResponse &= ~ResponseFlags.LayoutBlank;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool LayoutDash
    {
      get
      { return ((FlagsResponse & ResponseFlags.LayoutDash) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.LayoutDash;
        else
          FlagsResponse &= ~ResponseFlags.LayoutDash;
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool LayoutUnderline
    {
      get
      { return ((FlagsResponse & ResponseFlags.LayoutUnderline) != 0); }
      set
      {
        if (value)
          FlagsResponse |= ResponseFlags.LayoutUnderline;
        else
          FlagsResponse &= ~ResponseFlags.LayoutUnderline;
      }
    }

    /// <summary>
    /// Gives "" for a null Text, so callers need no null check.
    /// </summary>
    public string TextNotNull
    { get { if (Text != null) { return (Text); } else { return (""); } } }

    /// <summary>
    /// Keeps what follows the last '^', then what follows the last backslash, e.g. "A^B\C" becomes
    /// "B\C" and then "C". Text must not be null, or Contains throws.
    /// </summary>
    public string TextWithoutHeaders()
    {
      string sOut = Text;
      if (sOut.Contains("^"))
        sOut = sOut.Substring(sOut.LastIndexOf('^') + 1);
      if (sOut.Contains("\\"))
        sOut = sOut.Substring(sOut.LastIndexOf('\\') + 1);
      return (sOut);
    }


    /// <summary>
    /// Order matters: removing first fills ColIdentifier and StrColPlus from the text, and adding
    /// then puts them back in one standard form on a last line of their own.
    /// </summary>
    public void TidyIdentifier()
    {
      Text = RemoveIdentifierFromText();
      Text = AddIdentifierToText();
    }

    public string RemoveIdentifierFromText()
    {
      // Cleared first, so text with no identifier leaves these at "none" and AddIdentifierToText
      // returns the text unchanged.
      ColIdentifier = ' ';
      StrColPlus = null;
      if (!string.IsNullOrWhiteSpace(Text))
      {
        string sCopy = Text.TrimEnd();
        // Only the last line is searched; i is where that line's preceding newline starts, or -1
        // for single-line text.
        int i = Text.LastIndexOf(System.Environment.NewLine);
        if (i >= 0)
          sCopy = Text.Substring(i + System.Environment.NewLine.Length).TrimEnd();
        // Cheap check that skips the regex when no bracket pair can be present.
        if (sCopy.Contains("(") && sCopy.Contains(")"))
        {

          System.Text.RegularExpressions.MatchCollection mc = RegexStore.regexGetColumnIdentifiers.Matches(sCopy);
          bool FoundAIdentifier = false;
          // The first pass only decides whether an identifier match exists; "plus" matches alone
          // never cause removal.
          foreach (System.Text.RegularExpressions.Match m in mc)
            if (m.Result("${identifier}") != "")
            {
              FoundAIdentifier = true;
              break;
            }
          if (FoundAIdentifier)
          {
            // Remove the Identifiers from the Text
            foreach (System.Text.RegularExpressions.Match m in mc)
              if (m.Result("${identifier}") != "")
              {
                // With several identifier matches the last one sets ColIdentifier, and Replace
                // removes every occurrence of the matched text. Given a match "(a)" in "Male (a)",
                // ColIdentifier becomes 'a' and the line becomes "Male".
                string strIdentifier = m.Value;   // (c)
                ColIdentifier = (m.Value[1]);  // Value must start with '('
                sCopy = sCopy.Replace(strIdentifier, "");
              }
              else if (m.Result("${plus}") != "")
              {
                string strIdentifier = m.Value;
                // Drops the first and last character of the match, e.g. "+xy+" gives "xy", the
                // form AddIdentifierToText wraps again.
                StrColPlus = strIdentifier.Substring(1, strIdentifier.Length - 2);
                sCopy = sCopy.Replace(strIdentifier, "");
              }

            sCopy = sCopy.Trim();   // Removes Space from the start
            // If the last line held nothing but identifiers, that line is dropped, leaving the
            // earlier lines or "".
            if (string.IsNullOrWhiteSpace(sCopy))
            {
              if (i < 0) return ("");
              return (Text.Substring(0, i));
            }
            if (i < 0)
              return (sCopy);
            // Earlier lines are kept as they were and only the last line is replaced.
            return (Text.Substring(0, i) + System.Environment.NewLine + sCopy);
          }
        }
      }
      return (Text); // no change
    }

    public string AddIdentifierToText()
    {
      // The space marker means no identifier, so the text is returned as it stands.
      if (ColIdentifier == ' ')         // Quite after RemoveIdentifierFromText if nothing to remove
        return (Text);
      if (string.IsNullOrWhiteSpace(Text))
      {
        // With blank text the result is only the identifier, e.g. 'b' with StrColPlus "3" gives
        // "(b) +3+".
        if (string.IsNullOrWhiteSpace(StrColPlus))
          return ("(" + ColIdentifier + ")");
        return ("(" + ColIdentifier.ToString() + ") +" + StrColPlus + "+");
      }

      // Otherwise the identifier goes on a new last line below the text.
      if (string.IsNullOrWhiteSpace(StrColPlus))
        return (Text + System.Environment.NewLine + "(" + ColIdentifier + ")");
      return (Text + System.Environment.NewLine + "(" + ColIdentifier + ") +" + StrColPlus + "+");
    }

    // ********************************  METHODS COMMON TO ALL ENTRYTYPES - OVERRIDING  

    public override string ToString()
    {
      return (Text);
    }
  }

  // **** QUESTION RESPONSE  

  [System.Runtime.Serialization.DataContract]
  [System.ServiceModel.XmlSerializerFormat]
  [System.Xml.Serialization.XmlType("QR")]
  public class QuestionResponse : Response
  {

    [System.Xml.Serialization.XmlElement]
    public BaseFilter BaseFilter;

    [System.Xml.Serialization.XmlElement]
    public RoutingAfterBlock RoutingAfter;

    // **** PROPERTIES that will become XmlElements
    [System.Xml.Serialization.XmlArray("RAdditions")]
    // attempt to force array name when only one entry, produces <RAdditions><RAddition></RAddition></RAdditions> = seems rather pointless !!
    [System.Xml.Serialization.XmlArrayItem("RAddition")]
    public AdditionalTextCollection AdditionalTextList;

    // ********************************  INDIVIDUAL VARIABLES  

    // **** GENERAL VARIABLES
    private int dataLocationPlusValue;

    /// <summary>
    /// A space (or the default char 0) means no data code.
    /// </summary>
    private char dataCode;

    [System.Xml.Serialization.XmlAttribute(AttributeName = "RKey")]
    public string InputKey
    {
      get { return (inputKey); }
      set
      {
        // Keys are trimmed, and blank keys become null so no RKey attribute is written.
        if (!string.IsNullOrWhiteSpace(value))
          inputKey = value.Trim();
        else
          inputKey = null;
      }
    }

    private string inputKey;

    [System.Xml.Serialization.XmlAttribute(AttributeName = "RPlus")]
    public string DataLocationPlus
    {
      get
      {
        // An offset of 0 gives null, so no RPlus attribute is written; in the setter
        // Convert.ToInt32 turns null into 0 and throws FormatException on text that is not a
        // number.
        if (dataLocationPlusValue == 0)
          return (null);
        return (dataLocationPlusValue.ToString());

      }
      set
      { dataLocationPlusValue = System.Convert.ToInt32(value); }
    }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "RCode")]
    public string DataCodeAsString
    {
      get
      {
        // Both 0 and a space count as no code, so no RCode attribute is written.
        if (dataCode == 0 || dataCode == ' ')
          return (null);
        return (dataCode.ToString());

      }
      set
      {
        // Only the first character is kept, e.g. "AB" stores 'A'; an empty string stores the
        // no-code space, and a null value throws on Length.
        if (value.Length == 0)
          dataCode = ' ';
        else
          dataCode = value[0];
      }
    }

    // ********************************  CONSTRUCTORS  

    public QuestionResponse() : base()
    { typeOfEntry = EntryTypes.Question; dataCode = ' '; }

    // ********************************  METHODS TO COPY RESPONSES  

    public void CopyQuestionResponseTo(QuestionResponse qrTo)
    {
      // Nested objects are cloned, so the copy shares none with this response; each target field
      // is cleared first, so a null source clears any value the target held.
      qrTo.dataLocationPlusValue = dataLocationPlusValue;
      qrTo.dataCode = dataCode;
      qrTo.inputKey = inputKey;
      qrTo.AdditionalTextList = null;
      if (this.AdditionalTextList != null)
        qrTo.AdditionalTextList = AdditionalTextList.Clone();
      qrTo.RoutingAfter = null;
      if (this.RoutingAfter != null)
        qrTo.RoutingAfter = RoutingAfter.Clone();
      qrTo.BaseFilter = null;
      if (this.BaseFilter != null)
        qrTo.BaseFilter = BaseFilter.Clone();

    }

    /// <summary>
    /// Question-only fields are dropped and the definition names this response, e.g. strName "Q1"
    /// and number 3 give "$Q1/3".
    /// </summary>
    public VariableResponse TurnIntoVariableResponse(string strName)
    {
      VariableResponse vrOut = new VariableResponse();
      CopyResponseTo(vrOut);    // with this coding this responses could be created as a VariableResponse 
      vrOut.EntryType = EntryTypes.Variable; // we make "TypeOfEntry" into Variable
      vrOut.dtc = new DefTestCollection("$" + strName + "/" + ResponseNumber);
      return (vrOut);
    }
    /// <summary>
    /// Unlike TurnIntoVariableResponse, the result keeps the VariableResponse constructor's default
    /// definition.
    /// </summary>
    public static explicit operator VariableResponse(QuestionResponse qr)
    {
      VariableResponse vrOut = new VariableResponse();
      qr.CopyResponseTo(vrOut);    // with this coding this responses could be created as a VariableResponse 
      vrOut.EntryType = EntryTypes.Variable;    // Set in case is a question entry
      return (vrOut);
    }

    // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION  

    [System.Xml.Serialization.XmlIgnore]
    public int DataLocationPlusValue
    {
      get { return (dataLocationPlusValue); }
      set { dataLocationPlusValue = value; }
    }

    [System.Xml.Serialization.XmlIgnore]
    public char DataCodeAsCharUser
    {
      get { return (dataCode); }
      set { dataCode = value; }
    }

    // this is when we need a dash or an & - it is necessary to bypass ambigiuity with & and - being natural and the x and v being used when called up
    public char DataCodeAsCharReal
    {
      get
      {
        // 'V' and 'X', in either case, stand in for '&' and '-'; every other code is returned as
        // stored.
        if (dataCode == 'V' || dataCode == 'v')
          return ('&');
        if (dataCode == 'X' || dataCode == 'x')
          return ('-');
        return (dataCode);
      }

    }

    public string KeyAndText
    {
      get
      {
        // Without an input key only the text is returned, with no separator.
        if (!string.IsNullOrEmpty(this.InputKey))
          return (this.InputKey + AllTexts.INF_Separator_NumberText + Text);
        return (Text);
      }
    }


    public int DataCodeAsIntBase1(string DataCodeOrder)
    {
      // Gives the 1-based position of the code in the order string, e.g. 'b' in "abc" gives 2; a
      // code not present gives 0.
      int i = DataCodeOrder.IndexOf(dataCode);
      return (i + 1);
    }

    public void SetDataCodeAsIntBase1(string DataCodeOrder, int DataCodeAsIntBase1New)
    {
      // Values 1 to 12 pick a character from the order string, so a shorter string throws for a
      // value beyond its length; anything else clears the code to a space.
      if (DataCodeAsIntBase1New > 0 && DataCodeAsIntBase1New <= 12)
        dataCode = DataCodeOrder[DataCodeAsIntBase1New - 1];
      else
        dataCode = ' ';
    }

    /// <summary>
    /// The location is stored as an offset from the entry's start, e.g. start 20 and offset 3 give
    /// 23; DataLocationSet(20, 23) stores 3 again.
    /// </summary>
    public int DataLocationGet(int StartAt)
    { return (dataLocationPlusValue + StartAt); }

    public void DataLocationSet(int StartAt, int DataLocation)
    { dataLocationPlusValue = DataLocation - StartAt; }

    public string DataLocationDisplay(int EntryDataLocation)
    {
      string sOut;
      try
      {
        // Formats as location, slash, code, e.g. "23/a".
        sOut = DataLocationGet(EntryDataLocation).ToString() + '/' + dataCode;
      }
      catch
      {
        sOut = "?";
      }
      return (sOut);
    }

  }

  // **** VARIABLE RESPONSE  

  [System.Runtime.Serialization.DataContract]
  [System.ServiceModel.XmlSerializerFormat]
  [System.Xml.Serialization.XmlType("VR")]
  public class VariableResponse : Response
  {

    // ********************************  INDIVIDUAL VARIABLES  

    [System.Xml.Serialization.XmlIgnore]
    public DefTestCollection dtc { get; set; }

    /// <summary>
    /// This attribute is the serialized form of dtc, which itself is not written to XML; blank text
    /// gives an empty collection rather than null.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute(AttributeName = "VRSyntax")]
    public string DefinitionTestSyntaxSpaced
    {
      get
      {
        if (dtc == null)
          return (null);
        return (dtc.ToStringSpaced());
      }
      set
      {
        if (!string.IsNullOrWhiteSpace(value))
          dtc = new DefTestCollection(value.Trim());
        else
          dtc = new DefTestCollection();
      }
    }

    /// <summary>
    /// Runtime-only markers; they are not written to XML and no copy method here carries them.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool IsSummaryRow { get; set; }

    [System.Xml.Serialization.XmlIgnore]
    public bool IsSummaryUsed { get; set; }

    // ********************************  CONSTRUCTORS  

    public VariableResponse() : base()
    {
      typeOfEntry = EntryTypes.Variable;
      // Each new variable response starts with the definition "f", which the typed copies keep
      // when the source has no definition to copy.
      dtc = new DefTestCollection("f");
    }

    // ********************************  METHODS TO COPY RESPONSES  

    public void CopyVariableResponseTo(VariableResponse vrTo)
    {
      // The definition is cloned, so the copy can change it independently; a null source
      // definition leaves the target null.
      vrTo.dtc = null;
      if (dtc != null)
        vrTo.dtc = dtc.Clone();
    }

    /// <summary>
    /// Only the shared fields are carried; the definition is dropped and question-only fields keep
    /// their defaults.
    /// </summary>
    public static explicit operator QuestionResponse(VariableResponse vr)
    {
      QuestionResponse qrOut = new QuestionResponse();
      vr.CopyResponseTo(qrOut);    // with this coding this responses could be created as a VariableResponse 
      qrOut.EntryType = EntryTypes.Question;    // Set in case is a variable entry
      return (qrOut);
    }

    // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION  

    [System.Xml.Serialization.XmlIgnore]
    public string DefinitionTestSyntax
    {
      get
      {
        if (dtc == null)
          return (null);
        // Same collection as DefinitionTestSyntaxSpaced but rendered by ToStringQDF instead of the
        // spaced form; the setter behaves the same way.
        return (dtc.ToStringQDF());
      }
      set
      {
        if (!string.IsNullOrWhiteSpace(value))
          dtc = new DefTestCollection(value.Trim());
        else
          dtc = new DefTestCollection();
      }
    }

    /// <summary>
    /// Always starts with the number, e.g. number 5 gives "5", then the separator and the text.
    /// </summary>
    public string NumberAndText
    { get { return (ResponseNumber.ToString() + AllTexts.INF_Separator_NumberText + Text); } }

  }
}
