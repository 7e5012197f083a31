using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace VeldaTro.Britenix.Portable.Library
{
    // FILTER ENTRY   *****************************************************

    /// <summary>
    /// A filter: a definition of tests on earlier answers that is true or false for a record. A
    /// hold filter that is true holds the record back.
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("FE")]
    public class FilterEntry : Entry
    {
        // ********************************  INDIVIDUAL VARIABLES

        [XmlAttribute(AttributeName = "FType")]
        public FilterEntryTypes FilterEntryType { get; set; }

        /// <summary>
        /// The result is also kept in the data records.
        /// </summary>
        [XmlAttribute(AttributeName = "Store")]
        public bool StoreInData { get; set; }

        /// <summary>
        /// The tests, built from DefinitionTestSyntax and checked by CheckDefinitionsClass.
        /// </summary>
        [XmlIgnore]
        public DefTestCollection dtc { get; set; }

        /// <summary>
        /// The tests as kept in the project file, with spaces between them.
        /// </summary>
        [XmlAttribute(AttributeName = "FSyntax")]
        public string DefinitionTestSyntaxSpaced
        {
            get
            {
                if (dtc == null)
                {
                    return null;
                }
                return dtc.ToStringSpaced();
            }
            set
            {
                // Blank input gives an empty definition, not null.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    dtc = new DefTestCollection(value.Trim());
                }
                else
                {
                    dtc = new DefTestCollection();
                }
            }
        }

        // ********************************  CONSTRUCTORS

        public FilterEntry() : base()
        {
            typeOfEntry = EntryTypes.Filter;
            dtc = new DefTestCollection();
        }

        // ********************************  METHODS COMMON TO ALL ENTRYTYPES - COPYING

        protected override void CloneParts()
        {
            if (dtc != null)
            {
                dtc = dtc.Clone();
            }
        }

        public override UpdateDetails DetailsForUndo(EntryParts ep)
        {
            switch (ep)
            {
                case EntryParts.FilterEntryType:
                    return new UpdateDetails(ep, FilterEntryType);
                case EntryParts.FilterDefinition:
                    return new UpdateDetails(ep, DefinitionTestSyntax);
                case EntryParts.SyntaxAndText:
                    return new UpdateDetails(ep, new SyntaxAndText { Syntax = DefinitionTestSyntax, Text = Text });
            }
            return base.DetailsForUndo(ep);
        }

        // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION

        /// <summary>
        /// The tests as written in a QDF; setting them makes a new definition, not yet checked.
        /// </summary>
        [XmlIgnore]
        public string DefinitionTestSyntax
        {
            get
            {
                if (dtc == null)
                {
                    return null;
                }
                return dtc.ToStringQDF();
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    dtc = new DefTestCollection(value.Trim());
                }
                else
                {
                    dtc = new DefTestCollection();
                }
            }
        }

        [XmlIgnore]
        public override bool HasAnswerInData
        {
            get { return StoreInData; }
        }
    }
}
