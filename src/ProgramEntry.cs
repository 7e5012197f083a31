/*
 * Defines an entry subtype marked as a program entry, carrying a random name and seed plus a
 * program type. The constructor sets the entry type first, which the ProgramEntryType setter
 * relies on, since it refuses to run on any other entry type. The setter also accepts only values
 * from RandomBegin to RandomEnd inclusive, while HasValidProgramType is true only for exactly
 * those two values.
 */
namespace VeldaTro.Britenix.Portable.Library
{

  // PROGRAM ENTRY   *****************************************************

  [System.Runtime.Serialization.DataContract]
  [System.ServiceModel.XmlSerializerFormatAttribute]
  [System.Xml.Serialization.XmlType("PE")]
  public class ProgramEntry : Entry
  {

    // ********************************  INDIVIDUAL VARIABLES  

    // **** GENERAL VARIABLES

    public string RandomName { get; set; }

    public int RandomSeed { get; set; }

    /// <summary>
    /// Backing store for ProgramEntryType; CopyProgramTo writes it directly and so skips the
    /// setter's checks.
    /// </summary>
    private ProgramEntryTypes programEntryType { get; set; }
    [System.Xml.Serialization.XmlAttribute("PType")]
    public ProgramEntryTypes ProgramEntryType
    {

      get
      { return programEntryType; }

      set
      {
        // Throws unless this object is a program entry; the constructor sets typeOfEntry, so this
        // holds after normal construction and during XML reading.
        if (typeOfEntry != EntryTypes.Program)
          throw new System.ArgumentException(AllTexts.ERR_Program_Arg + " - ProgramEntryType - " + typeOfEntry.ToString());
        // The enum bounds are inclusive, so RandomBegin and RandomEnd themselves pass, as do any
        // values ordered between them.
        if (value < ProgramEntryTypes.RandomBegin || value > ProgramEntryTypes.RandomEnd)
          throw new System.ArgumentException(AllTexts.ERR_Program_Arg + " - ProgramEntryType");
        programEntryType = value;
      }

    }

    // ******************************** CONSTRUCTORS 

    public ProgramEntry() : base()
    { typeOfEntry = EntryTypes.Program; }

    // ******************************** METHODS COMMON TO ALL ENTRYS  - INSPECTION  
    //******************************** METHODS COMMON TO ALL ENTRYTYPES - COMPARING  

    public void CopyProgramTo(ProgramEntry peTo)
    {
      // Copies only the program type; RandomName and RandomSeed are not carried over.
      peTo.programEntryType = programEntryType;
    }

    /// <summary>
    /// Not serialized; true only when the type equals RandomBegin or RandomEnd exactly.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool HasValidProgramType
    { get { return typeOfEntry == EntryTypes.Program && (programEntryType == ProgramEntryTypes.RandomBegin || programEntryType == ProgramEntryTypes.RandomEnd); } }

  }
}
