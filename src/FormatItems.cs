using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace VeldaTro.Britenix.Portable.Library
{

    /// <summary>
    /// A utility class to make and organise format handling
    /// </summary>
    public class HandleFormats
    {
        public static void MakeFormatInfoArray(ProjectDetailsPortable Pdp)
        {
        }

        /// <summary>
        /// Replaces any existing dictionary. Null slots are skipped, so each stored value is the
        /// array position of its format and not a count. A repeated StrName makes Dictionary.Add
        /// throw.
        /// </summary>
        public static void MakeFormatDictionary(ProjectDetailsPortable Pdp)
        {
            //into program details
            Pdp.DictFormats = new Dictionary<string, int>();

            //now adds a number, an index into the array
            for (int i = 0; i < Pdp.FiDefaults.Length; i++)
            {
                if (Pdp.FiDefaults[i] != null)
                {
                    Pdp.DictFormats.Add(Pdp.FiDefaults[i].StrName, i);
                }
            }

        }

        /// <summary>
        /// before read ctor
        /// </summary>
        public HandleFormats()
        {
        }


    }


    /// <summary>
    /// Stores details of a set of formats (in a list of FormatSetting, along with a Syntax (string) for the set)
    /// 
    /// </summary>
    [DataContract(Name = "F_FSLIST")]
    public class FormatSettingList : List<FormatSetting>
    {
        /// <summary>
        /// Stores all the formats as a valid string
        /// </summary>
        [DataMember]
        public string StrFormatSyntax {get; set;}

        /// <summary>
        /// is the string valid?
        /// </summary>
        [DataMember]
        public DefStatus FormatStatus { get; set; }

        /// <summary>
        /// basic ctor
        /// </summary>
        public FormatSettingList()
        {
            // DataContractSerializer does not run constructors, so these defaults apply only to
            // lists built in code, not to deserialised ones.
            this.FormatStatus = DefStatus.AllOK;
            this.StrFormatSyntax = null;
        }

        /// <summary>
        /// A version that can be used for further programming, NOT
        /// deserialising
        /// </summary>
        /// <param name="strNew"></param>
        public FormatSettingList(string strNew)
        {
            //we want an error-free string for programming use
            this.FormatStatus = DefStatus.NotChecked;

            // Blank or whitespace input is stored as null; anything else is trimmed.
            if (!String.IsNullOrWhiteSpace(strNew))
                this.StrFormatSyntax = strNew.Trim();
            else
                this.StrFormatSyntax = null;
        }

        /// <summary>
        /// Provides an independent copy
        /// </summary>
        /// <returns></returns>
        public FormatSettingList Clone()
        {
            // Built through the string constructor, which sets NotChecked, so the status is copied
            // after it.
            FormatSettingList fslNew = new FormatSettingList(this.StrFormatSyntax);
            fslNew.FormatStatus = this.FormatStatus;

            foreach (FormatSetting fs in this)
            {
                // Each item is cloned through its own subtype, so the new list shares no
                // FormatSetting objects with this one.
                fslNew.Add(fs.Clone());
            }

            return fslNew;
        }

        /// <summary>
        /// Pulls out the FormatSettingBoolean e.g. UC (but not NUC).
        /// </summary>
        /// <param name="StrName">e.g. UC</param>
        /// <returns>The logical setting of this name, or null if there is none</returns>
        public FormatSettingBoolean GetFormatLogical(string StrName)
        {
            foreach (FormatSetting fs in this)
            {
                if (fs is FormatSettingBoolean)
                {
                    // Subclass constructors store StrFormat in upper case, so the name is
                    // upper-cased to match. A null StrName throws.
                    if (fs.StrFormat == StrName.ToUpper())
                    {
                        return (FormatSettingBoolean)fs;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the format
        /// </summary>
        /// <param name="fid">The format to find</param>
        /// <returns>The setting if it is there, null if not</returns>
        public FormatSetting GetNamedFormat(FormatID fid)
        {
            int intWhich = (int)fid;

            foreach (FormatSetting fs in this)
            {
                // Matches on WhichFormat, not the name. WhichFormat is not a DataMember, so after
                // deserialising it is 0 on every item.
                if (fs.WhichFormat == intWhich)
                {
                    return fs;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the format as text.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This relies on the DefStatus order: from NameError upward the text is rebuilt from
            // the items, joined with "/". Lower statuses return the stored string, which may be
            // null.
            if (FormatStatus >= DefStatus.NameError)
            {
                StringBuilder sb = new StringBuilder();

                foreach (FormatSetting fs in this)
                {
                    if(sb.Length > 0)
                        sb.Append("/");

                    sb.Append(fs.ToString());
                }

                return sb.ToString();
            }

            //so just return the stored string
            return StrFormatSyntax;
        }
    }








    /// <summary>
    /// For single formats, there will need to be an instance of this
    /// (if formats are allowed).
    /// 
    /// Mainly allows format strings to be turned into FormatSettingSo objects,
    /// with valid Value as appropriate, e.g.:
    /// 
    /// UCN and 'E' into the correct objects.
    /// 
    /// Not used much for NAVFS, CL+, but is used in format strings.
    /// </summary>
    [DataContract(Name = "F_FS")]
    public class FormatSetting : IComparable
    {
        /// <summary>
        /// e.g. UCN
        /// </summary>
        [DataMember]
        public string StrFormat {get; set;}

        /// <summary>
        /// Index on a dictionary/array of known formats
        /// </summary>
        public int WhichFormat { get; set; }

        /// <summary>
        /// e.g. Uppercase compile
        /// </summary>
        public string StrDescription { get; set; }

        /// <summary>
        /// Not a DataMember, so it is false after deserialising, and then IsLogicalFalse,
        /// IsLogicalTrue and IsOther all return false.
        /// </summary>
        public bool IsSetHere { get; set; }


        /// <summary>
        /// Creates (but does not set)
        /// </summary>
        public FormatSetting()
        {
           
        }

        /// <summary>
        /// Make an independent copy
        /// </summary>
        /// <returns></returns>
        public FormatSetting Clone()
        {
            // The subclass Clone methods hide this one rather than override it, so the cast is
            // what selects them. Any other subtype, or a plain FormatSetting, throws.
            if (this is FormatSettingBoolean)
                return ((FormatSettingBoolean)this).Clone();

            if (this is FormatSettingNumeric)
                return ((FormatSettingNumeric)this).Clone();

            if(this is FormatSettingCharacter)
                return ((FormatSettingCharacter)this).Clone();

            else
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - FormatSetting Clone");
        }

        /// <summary>
        /// returns either the string for a numeric/character format or a true or false one
        /// </summary>
        public string ShowValue { get { return this.ToString(); } }

        public bool IsLogicalFalse
        {
            get
            {
                if (IsSetHere)
                {
                    if (this is FormatSettingBoolean)
                    {
                        if (!((FormatSettingBoolean)this).ValueBool)
                            return true;
                    }
                }
                return false;
            }
        }

        public bool IsLogicalTrue
        {
            get
            {
                if (IsSetHere)
                {
                    if (this is FormatSettingBoolean)
                    {
                        if (((FormatSettingBoolean)this).ValueBool)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True for a set numeric or character format. A set boolean is true in exactly one of
        /// IsLogicalFalse and IsLogicalTrue.
        /// </summary>
        public bool IsOther
        {
            get
            {
                if (IsSetHere)
                {
                    if (!(this is FormatSettingBoolean))
                        return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Gets the format as text
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The subclasses override ToString, so this body only returns "???" for a plain
            // FormatSetting or another subtype.
            if (this is FormatSettingBoolean)
                return ((FormatSettingBoolean)this).ToString();

            if (this is FormatSettingNumeric)
                return ((FormatSettingNumeric)this).ToString();

            if (this is FormatSettingCharacter)
                return ((FormatSettingCharacter)this).ToString();

            else
                return "???";
        }

        /// <summary>
        /// Allows F_FS ordered by the format string alphabetically
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            return DoCompare(this, (FormatSetting)obj);
        }

        public static int DoCompare(FormatSetting fsThis, FormatSetting tfThat)
        {
            // Culture-sensitive string comparison. A null StrFormat on fsThis throws, and
            // CompareTo throws InvalidCastException if obj is not a FormatSetting.
            return fsThis.StrFormat.CompareTo(tfThat.StrFormat);
        }
    }











    /// <summary>
    /// So have something whereby
    /// the formats set are understood.
    /// This allows more specificity in entry projects (as well as the single things set in there).
    /// </summary>
    [DataContract(Name = "F_FSB")]
    public class FormatSettingBoolean : FormatSetting
    {
        [DataMember]
        public bool ValueBool { get; set; }   //set here (follows default, any required checking is done there)

        public FormatSettingBoolean()
        {
        
        }

        public FormatSettingBoolean(int WhichNew, string strFormatNew, bool ValueNew)
        {
            WhichFormat = WhichNew;
            // Upper-cased so that GetFormatLogical can find it by an upper-cased name.
            StrFormat = strFormatNew.ToUpper();    //one is better    
            ValueBool = ValueNew;
        }

        public FormatSettingBoolean Clone()
        {
            // A shallow copy is independent here because every field is a value type or a string.
            return (FormatSettingBoolean)this.MemberwiseClone();
        }


        public override string ToString()
        {
            if (ValueBool)
                return StrFormat;

            // A false setting shows with an N prefix: UC true gives "UC", false gives "NUC".
            return 'N' + StrFormat;
        }

    } //end FormatSettingObjectBoolean



    /// <summary>
    /// Used with a set format, e.g. "SC20.0" -> "SCP20.0"
    /// Things like "SCVar"
    /// </summary>
    [DataContract(Name = "F_FSN")]
    public class FormatSettingNumeric : FormatSetting
    {
        //Known Format

        [DataMember]
        public long ValueLong { get; set; }   //set here (follows default, any required checking is done there)

        public FormatSettingNumeric()
        {
        }

        public FormatSettingNumeric(int WhichNew, string strFormatNew, long ValueNew)
        {
            WhichFormat = WhichNew;
            StrFormat = strFormatNew.ToUpper();    //one is better    
            ValueLong = ValueNew;
        }

        public FormatSettingNumeric Clone()
        {
            return (FormatSettingNumeric)this.MemberwiseClone();
        }

        public override string ToString()
        {
            // long.MinValue marks the value as unset; otherwise the number is appended, so SC with
            // 20 gives "SC20".
            if (ValueLong == long.MinValue)
                return StrFormat + "U";   //u for unset

            return StrFormat + ValueLong.ToString();
        }


    } //end FormatSettingObjectNumeric







    /// <summary>
    /// For things like exact compile on
    /// </summary>
    [DataContract(Name = "F_FSC")]
    public class FormatSettingCharacter : FormatSetting
    {
        /// <summary>
        /// ValueChar: e.g. 'e' or 'c' format
        /// </summary>
        [DataMember]
        public char ValueChar { get; set; }

        public FormatSettingCharacter()
        {
        }

        public FormatSettingCharacter(int WhichNew, string strFormatNew, char charValueNew)
        {
            WhichFormat = WhichNew;
            StrFormat = strFormatNew.ToUpper();    //one is better    
            ValueChar = charValueNew;
        }

        public FormatSettingCharacter Clone()
        {
            return (FormatSettingCharacter)this.MemberwiseClone();
        }

        public override string ToString()
        {
            // The character is shown in single quotes after the name, as NAME'x'.
            return StrFormat + "'" + ValueChar + "'";
        }


    } //end FormatSettingObjectCharacter







    /// <summary>
    /// </summary>
    [DataContract(Name = "F_FI")]
    public class FormatInfo
    {
        [DataMember]
        public FormatType Ft { get; set; }

        [DataMember]
        public string StrName { get; set; }

        [DataMember]
        public string StrDescription { get; set; }

        /// <summary>
        /// ctor - nothing defined yet
        /// </summary>
        public FormatInfo()
        {
        }

        /// <summary>
        /// Returns null for a plain FormatInfo or any other subtype.
        /// </summary>
        public FormatInfo Clone()
        {
            if (this is FormatInfoBoolean)
                return (FormatInfoBoolean)((FormatInfoBoolean)this).MemberwiseClone();

            if (this is FormatInfoNumeric)
                return (FormatInfoNumeric)((FormatInfoNumeric)this).MemberwiseClone();

            if (this is FormatInfoCharacter)
                return (FormatInfoCharacter)((FormatInfoCharacter)this).MemberwiseClone();

            return null;
        }


        /// <summary>
        /// As in SC change to SCP for complex compile.  They can still be used directly, not setting CL
        /// </summary>
        public FormatUsable Usable { get; set; }

        /// <summary>
        /// An example is Exact Compile that won't prevent CL being associated with a program with ? characters)
        /// </summary>
        public bool AllowedOnOverlay { get; set; }

        /// <summary>
        /// Usable, AllowedOnOverlay, NotAllowedInGlobal and AskForSTP are not DataMembers, so they
        /// revert to defaults after deserialising.
        /// </summary>
        public bool NotAllowedInGlobal { get; set; }


        public bool AskForSTP { get; set; }

        public bool NotValidFormat
        {
            get
            {
                // Unknown and Obsolete both count as invalid.
                return (Usable == FormatUsable.Unknown || Usable == FormatUsable.Obsolete);
            }
        }

        public bool CLOnlyFormat
        {
            get
            {
                return (Usable == FormatUsable.CLCompile || Usable == FormatUsable.CLExecute || Usable == FormatUsable.CLPrint);
            }
        }



    }




    /// <summary>
    /// So have something whereby
    /// the formats set are understood.
    /// This allows more specificity in entry projects (as well as the single things set in there).
    /// </summary>
    [DataContract(Name = "F_FIL")]
    public class FormatInfoBoolean : FormatInfo
    {

        /// <summary>
        /// Used to check things ok, and
        /// can also be shown as the equivalent
        /// value
        /// </summary>
        [DataMember]
        public bool ValueBool { get; set; }


        public FormatInfoBoolean()
        {
            Ft = FormatType.Logical;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not set Ft, so Ft keeps its default
        /// value.
        /// </summary>
        public FormatInfoBoolean(string StrNameNew, string StrDescriptionNew, FormatUsable UsableNew, bool DefaultNew)
        {
            this.StrName = StrNameNew;
            this.StrDescription = StrDescriptionNew;
            this.Usable = UsableNew;

            ValueBool = DefaultNew;
        }

        /// <summary>
        /// Return an independent copy with a new value.
        /// </summary>
        /// <param name="valueNew"></param>
        /// <returns></returns>
        public FormatInfoBoolean NewValue(bool valueNew)
        {
            // The copy gets the new value, and the original keeps its own.
            FormatInfoBoolean oldCopy = (FormatInfoBoolean)this.MemberwiseClone();
            oldCopy.ValueBool = valueNew;

            return oldCopy;
        }
    }

    /// <summary>
    /// Has upper/lower bounds, used with a set format, e.g. "SC20.0" -> "SCP20.0"
    /// Things like "SCVar"
    /// </summary>
    [DataContract(Name = "F_FIN")]
    public class FormatInfoNumeric : FormatInfo
    {

        /// <summary>
        /// Used to check things ok, and
        /// can also be shown as the equivalent
        /// value
        /// </summary>
        [DataMember]
        public long ValueLong { get; set; }

        [DataMember]
        public long Min { get; set; }

        [DataMember]
        public long Max { get; set; }

        public FormatInfoNumeric()
        {
            Ft = FormatType.Long;
        }

        /// <summary>
        /// Min and Max are stored as given; nothing here checks DefaultNew against them.
        /// </summary>
        public FormatInfoNumeric(string StrNameNew, string StrDescriptionNew, FormatUsable UsableNew, long DefaultNew, long MinNew, long MaxNew)
        {
            Ft = FormatType.Long;
            this.StrName = StrNameNew;
            this.StrDescription = StrDescriptionNew;
            this.Usable = UsableNew;

            ValueLong = DefaultNew;
            Min = MinNew;
            Max = MaxNew;
        }

        /// <summary>
        /// Return an independent copy with a new value.
        /// </summary>
        /// <param name="valueNew"></param>
        /// <returns></returns>
        public FormatInfoNumeric NewValue(long valueNew)
        {
            FormatInfoNumeric oldCopy = (FormatInfoNumeric)this.MemberwiseClone();

            oldCopy.ValueLong = valueNew;

            return oldCopy;
        }

    } //end FormatInfoObjectNumeric







    /// <summary>
    /// For things like exact compile on
    /// </summary>
    [DataContract(Name = "F_FIC")]
    public class FormatInfoCharacter : FormatInfo
    {
        /// <summary>
        /// ValueChar: e.g. 'e' or 'c' format
        /// </summary>
        [DataMember]
        public char ValueChar { get; set; }

        public FormatInfoCharacter()
        {
            Ft = FormatType.Character;
        }

        /// <summary>
        /// Ft is set here as in the parameterless constructor.
        /// </summary>
        public FormatInfoCharacter(string StrNameNew, string StrDescriptionNew, FormatUsable UsableNew, char DefaultNew)
        {
            Ft = FormatType.Character;
            this.StrName = StrNameNew;
            this.StrDescription = StrDescriptionNew;
            this.Usable = UsableNew;

            ValueChar = DefaultNew;
        }

        /// <summary>
        /// Return an independent copy with a new value.
        /// </summary>
        /// <param name="valueNew"></param>
        /// <returns></returns>

        public FormatInfoCharacter NewValue(char valueNew)
        {
            FormatInfoCharacter oldCopy = (FormatInfoCharacter)this.MemberwiseClone();
            oldCopy.ValueChar = valueNew;

            return oldCopy;
        }
        
    } //end FormatInfoObjectCharacter

}
