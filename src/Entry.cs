using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// One entry of the questionnaire: a question, variable, filter or program line. Holds what all
    /// kinds share - name, text, answer type, where the answer sits in the data - and the undo and
    /// redo stacks of the editor.
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    public abstract class Entry
    {
        // ********************************  INDIVIDUAL VARIABLES

        /// <summary>
        /// The kind of entry, set once by the constructor of each derived class.
        /// </summary>
        protected EntryTypes typeOfEntry;

        /// <summary>
        /// The commands of the system entries whose names start with ZZZ; a ZZZ entry whose first
        /// six letters are none of these is of an old type that the interview leaves alone.
        /// </summary>
        private static readonly string[] strZZZCommands =
        {
            "ZZZSEQ", "ZZZRAN", "ZZZUNS", "ZZZDTS", "ZZZTMS", "ZZZCNS", "ZZZUNV", "ZZZVFC", "ZZZUNA",
            "ZZZLQN", "ZZZGNS", "ZZZGES", "ZZZEND", "ZZZCNA", "ZZZYMD", "ZZZHMS", "ZZZSEC", "ZZZVER",
            "ZZZKSN", "ZZZKSC", "ZZZQWA", "ZZZQFE", "ZZZSIT", "ZZZSTU"
        };

        /// <summary>
        /// Changes that can be undone, newest on top; each item is an UpdateDetails.
        /// </summary>
        [XmlIgnore]
        public Stack<Object> stackForUndo;

        /// <summary>
        /// Undone changes that can be redone, newest on top; each item is an UpdateDetails.
        /// </summary>
        [XmlIgnore]
        public Stack<Object> stackForRedo;

        [XmlAttribute(AttributeName = "EName")]
        public string Name { get; set; }

        [XmlElement]
        public string Text { get; set; }

        [XmlAttribute(AttributeName = "EAnswer")]
        public AnswerType AnswerType { get; set; }

        /// <summary>
        /// First data location (from 1) of the answer in a data record; 0 when it has none.
        /// </summary>
        [XmlAttribute(AttributeName = "ELoc")]
        public int DataLocation { get; set; }

        [XmlAttribute(AttributeName = "EPlace")]
        public DataLocationPlacements DataLocationPlacement { get; set; }

        /// <summary>
        /// Column (from 1) of the answer in a Triple-S CSV file; 0 when it has none.
        /// </summary>
        [XmlAttribute(AttributeName = "ECSV")]
        public int ColumnCSV { get; set; }

        [XmlArray("EGroups")]
        [XmlArrayItem("EGroup")]
        public EntryGroupCollection EntryGroupCollection { get; set; }

        // ********************************  CONSTRUCTORS

        protected Entry()
        { }

        // ********************************  METHODS COMMON TO ALL ENTRYTYPES - COPYING

        /// <summary>
        /// A deep copy of the entry with no undo or redo history; blocks, lists and definitions are
        /// copied, so changing the copy leaves this entry as it is.
        /// </summary>
        public Entry Clone()
        {
            Entry eOut = (Entry)MemberwiseClone();
            eOut.stackForUndo = null;
            eOut.stackForRedo = null;
            if (EntryGroupCollection != null)
            {
                eOut.EntryGroupCollection = EntryGroupCollection.Clone();
            }
            eOut.CloneParts();
            return eOut;
        }

        /// <summary>
        /// Replaces the copied references of a fresh MemberwiseClone with copies of their own.
        /// </summary>
        protected virtual void CloneParts()
        { }

        // ********************************  METHODS COMMON TO ALL ENTRYTYPES - UNDO

        /// <summary>
        /// True for the parts that change a single response (ResponseOne...), whose undo details
        /// hold a ResponseOne.
        /// </summary>
        public static bool EntryPartIsResponseOne(EntryParts ep)
        {
            switch (ep)
            {
                case EntryParts.ResponseOneDefinition:
                case EntryParts.ResponseOneFilter:
                case EntryParts.ResponseOneLocation:
                case EntryParts.ResponseOneRouting:
                case EntryParts.ResponseOneSettings:
                case EntryParts.ResponseOneScore:
                case EntryParts.ResponseOneSyntaxAndText:
                case EntryParts.ResponseOneText:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The present value of one part of the entry, as ProjectDetailsPortable.ImplementUndo sets
        /// it back; blocks and lists are copies. A part this kind of entry does not have gives no
        /// value.
        /// </summary>
        public virtual UpdateDetails DetailsForUndo(EntryParts ep)
        {
            switch (ep)
            {
                case EntryParts.Name:
                    return new UpdateDetails(ep, Name);
                case EntryParts.Text:
                    return new UpdateDetails(ep, Text);
                case EntryParts.AnswerType:
                    return new UpdateDetails(ep, AnswerType);
                case EntryParts.DataLocation:
                    return new UpdateDetails(ep, DataLocation);
                case EntryParts.DataLocationPlacement:
                    return new UpdateDetails(ep, DataLocationPlacement);
            }
            return new UpdateDetails(ep, null);
        }

        // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION

        [XmlIgnore]
        public EntryTypes EntryType
        {
            get { return typeOfEntry; }
        }

        [XmlIgnore]
        public bool IsQuestionOrVariable
        {
            get { return typeOfEntry == EntryTypes.Question || typeOfEntry == EntryTypes.Variable; }
        }

        /// <summary>
        /// A question or variable answered by choosing from its responses (Single or Multi).
        /// </summary>
        [XmlIgnore]
        public bool HasResponseFromList
        {
            get { return IsQuestionOrVariable && (AnswerType == AnswerType.Single || AnswerType == AnswerType.Multi); }
        }

        /// <summary>
        /// A question or variable answered by a number (Integer, Float, or Date and Time as
        /// yyyymmdd and hhmmss).
        /// </summary>
        [XmlIgnore]
        public bool HasResponseAsValue
        {
            get
            {
                return IsQuestionOrVariable
                    && (AnswerType == AnswerType.Integer || AnswerType == AnswerType.Float
                        || AnswerType == AnswerType.Date || AnswerType == AnswerType.Time);
            }
        }

        /// <summary>
        /// The entry keeps an answer in the data records; false here, each kind of entry says when.
        /// </summary>
        [XmlIgnore]
        public virtual bool HasAnswerInData
        {
            get { return false; }
        }

        /// <summary>
        /// A system entry: its name is ZZZ followed by at least three more letters, which give its
        /// command (ZZZSEQ, ZZZEND ...), in any case.
        /// </summary>
        [XmlIgnore]
        public bool IsZZZ
        {
            get { return Name != null && Name.Length >= 6 && Name.StartsWith("ZZZ", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// A ZZZ entry whose command is not one that the program still handles.
        /// </summary>
        [XmlIgnore]
        public bool IsObsoleteZZZType
        {
            get { return IsZZZ && Array.IndexOf(strZZZCommands, Name.Substring(0, 6).ToUpperInvariant()) < 0; }
        }

        [XmlIgnore]
        public string NameAndText
        {
            get
            {
                if (string.IsNullOrEmpty(Text))
                {
                    return Name;
                }
                return Name + AllTexts.INF_Separator_NameText + Text;
            }
        }

        [XmlIgnore]
        public bool HasEntryGroups
        {
            get { return EntryGroupCollection != null && EntryGroupCollection.Count > 0; }
        }

        /// <summary>
        /// The range of values the answer may take, for showing beside an error; empty when the
        /// entry has none.
        /// </summary>
        public virtual string ShowValidRange()
        {
            return "";
        }
    }
}
