using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace VeldaTro.Britenix.Portable.Library
{
    // VARIABLE ENTRY   *****************************************************

    /// <summary>
    /// A variable worked out from other answers: a number from its arithmetic, or the responses
    /// whose definitions are true.
    /// </summary>
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("VE")]
    public class VariableEntry : QueVarEntry
    {
        // ********************************  INDIVIDUAL VARIABLES

        /// <summary>
        /// The value is also kept in the data records.
        /// </summary>
        [XmlAttribute(AttributeName = "Store")]
        public bool StoreInData { get; set; }

        /// <summary>
        /// The arithmetic of an Integer or Float variable, built from DefinitionArithSyntax and
        /// checked by CheckDefinitionsClass.
        /// </summary>
        [XmlIgnore]
        public DefArithCollection dac { get; set; }

        /// <summary>
        /// The arithmetic as kept in the project file, with spaces between its parts.
        /// </summary>
        [XmlAttribute(AttributeName = "VSyntax")]
        public string DefinitionArithSyntaxSpaced
        {
            get
            {
                if (dac == null)
                {
                    return null;
                }
                return dac.ToStringSpaced();
            }
            set
            {
                // Blank input gives an empty definition, not null.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    dac = new DefArithCollection(value.Trim());
                }
                else
                {
                    dac = new DefArithCollection();
                }
            }
        }

        // ********************************  CONSTRUCTORS

        public VariableEntry() : base()
        {
            typeOfEntry = EntryTypes.Variable;
            dac = new DefArithCollection();
        }

        // ********************************  METHODS COMMON TO ALL ENTRYTYPES - COPYING

        protected override void CloneParts()
        {
            base.CloneParts();
            if (dac != null)
            {
                dac = dac.Clone();
            }
        }

        public override UpdateDetails DetailsForUndo(EntryParts ep)
        {
            switch (ep)
            {
                case EntryParts.ArithmeticDefinition:
                    return new UpdateDetails(ep, DefinitionArithSyntax);
                case EntryParts.ArithmeticAndText:
                    return new UpdateDetails(ep, new SyntaxAndText { Syntax = DefinitionArithSyntax, Text = Text });
            }
            return base.DetailsForUndo(ep);
        }

        // ********************************  METHODS COMMON TO ALL ENTRIES - INSPECTION

        /// <summary>
        /// The arithmetic as written in a QDF; setting it makes a new definition, not yet checked.
        /// </summary>
        [XmlIgnore]
        public string DefinitionArithSyntax
        {
            get
            {
                if (dac == null)
                {
                    return null;
                }
                return dac.ToStringQDF();
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    dac = new DefArithCollection(value.Trim());
                }
                else
                {
                    dac = new DefArithCollection();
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
