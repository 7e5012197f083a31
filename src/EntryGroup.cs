/*
 * Models named groups of entries, each with an optional hex ARGB colour text, a hide flag and a
 * runtime entry count, plus a list of groups that copies itself group by group. Groups sort and
 * compare equal by name through StringMixed.DoCompare, and hash by the name's string hash. Only
 * the name, colour and hide flag are written as XML attributes; the count is set at run time and
 * shown through NumberAsString.
 */
namespace VeldaTro.Britenix.Portable.Library
{
  // ********************************  ENTRY GROUP COLLECTION  

  [System.Runtime.Serialization.DataContract]
  [System.ServiceModel.XmlSerializerFormatAttribute]
  public class EntryGroupCollection : System.Collections.Generic.List<VeldaTro.Britenix.Portable.Library.EntryGroup>
  {

    // ********************************  CONSTRUCTOR  

    public EntryGroupCollection() : base()
    { }

    //***********************  METHODS >>>

    public EntryGroupCollection Clone()
    {
      // Each group is cloned, so edits to a group in the copy leave the groups of this list
      // untouched.
      EntryGroupCollection egcOut = new EntryGroupCollection();
      foreach (EntryGroup egInEGC in this)
        egcOut.Add(egInEGC.Clone());
      return (egcOut);
    }

  }

  // ********************************  ENTRY GROUP

  [System.Runtime.Serialization.DataContract]
  [System.ServiceModel.XmlSerializerFormatAttribute]
  public class EntryGroup : System.IComparable<EntryGroup>, System.Collections.Generic.IEqualityComparer<EntryGroup>
  {

    // ********************************  INDIVIDUAL VARIABLES  

    [System.Xml.Serialization.XmlAttribute("GName")]
    public string strGroupName { get; set; }

    [System.Xml.Serialization.XmlAttribute("GColour")]
    public string GroupColourARGB { get; set; }

    [System.Xml.Serialization.XmlAttribute("GHide")]
    public bool HideGroup { get; set; }

    /// <summary>
    /// Not written to XML, so a group read back from XML starts with a count of 0 until something
    /// sets it.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public int NumberOfEntries { get; set; }

    // ********************************  CONSTRUCTORS 

    public EntryGroup()
    {
      strGroupName = "";
      // A null colour means no colour of its own; GroupColourAsInt then falls back to opaque
      // white.
      GroupColourARGB = null;
      NumberOfEntries = 0;
    }

    public EntryGroup(string strGroupNameNew)
    {
      strGroupName = strGroupNameNew;
      GroupColourARGB = null;
      NumberOfEntries = 0;
    }

    // ********************************  DISPLAYABLE  

    public EntryGroup Clone()
    {
      // MemberwiseClone gives an independent copy here because every property is a string, bool or
      // int.
      return ((EntryGroup)MemberwiseClone());
    }

    public string NumberAsString
    { get { return (AllTexts.INF_Group_Entries + " " + NumberOfEntries.ToString()); } }

    public string NameAsString
    { get { return (strGroupName); } }

    public int GroupColourAsInt
    {
      get
      {
        // Blank or null colour is treated as "FFFFFFFF", which parses to -1 because eight hex
        // digits wrap into a negative int; likewise "FF0000FF" gives -16776961. Text that is not
        // hex makes int.Parse throw a FormatException.
        if (string.IsNullOrWhiteSpace(GroupColourARGB))
          return (int.Parse("FFFFFFFF", System.Globalization.NumberStyles.HexNumber));
        return (int.Parse(GroupColourARGB, System.Globalization.NumberStyles.HexNumber));
      }
    }

    // ********************************  IMPLEMENTINGS  

    public int CompareTo(EntryGroup eg)
    { return (StringMixed.DoCompare(this.strGroupName, eg.strGroupName)); }

    /// <summary>
    /// Equality uses the same name comparison as CompareTo, so two groups that sort as equal are
    /// also equal here.
    /// </summary>
    bool System.Collections.Generic.IEqualityComparer<EntryGroup>.Equals(EntryGroup eg1, EntryGroup eg2)
    { return StringMixed.DoCompare(eg1.strGroupName, eg2.strGroupName) == 0; }

    int System.Collections.Generic.IEqualityComparer<EntryGroup>.GetHashCode(EntryGroup eg)
    { return eg.strGroupName.GetHashCode(); }

    // ********************************  OVERRIDING  

    public override bool Equals(object obj)
    {
      // The exact type check means an object of any derived class never equals an EntryGroup.
      if (obj == null || obj.GetType() != typeof(EntryGroup))
        return (false);
      return (StringMixed.DoCompare(((EntryGroup)obj).strGroupName, this.strGroupName) == 0);

    }

    public override int GetHashCode()
    { return this.strGroupName.GetHashCode(); }

    //********************************   DISPLAYABLE

    public override string ToString()
    { return (strGroupName); }

  }

}
