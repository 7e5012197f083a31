/*
 * Models arithmetic terms that name data entries and render them as expression text. DefArithEntry
 * holds one name with a type: a plain value, a count function or a score function. DefArithMinMax
 * holds a list of DefArithMMEntry names under a min or max function. Both take ArithType from the
 * DefArith base and choose their text form by it. ToStringQDF differs from ToString only in
 * passing each name through General.NameForQDF first.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace VeldaTro.Britenix.Portable.Library
	{
	[DataContract]
    [XmlSerializerFormat]
	[XmlType("ATE")]
	public class DefArithEntry : DefArith
		{
		[XmlAttribute]
		public string EntryName
            {
            // The name is returned only for the three types this class builds; any other ArithType
            // yields an empty string even after the setter has stored a name.
            get
                {
                switch (ArithType)
                    {
                    case DefArithTypes.ValueEntry:
                    case DefArithTypes.FunctionCount:
                    case DefArithTypes.FunctionScore:
                        return arithName;
                    default:
                        return "";
                    }
                }
            // Stores the name whatever ArithType is, so a later get can still return "" if the
            // type is outside the three handled cases.
            set { arithName = value; }
            }

        public int LastBase1 { get; set; }
        public int DataColumnBase1 { get; set; }

        private string arithName { get; set; }

        public DefArithEntry()
            {
            }

        /// <summary>
        /// Accepts only FunctionCount or FunctionScore and throws before any field is set
        /// otherwise. ValueEntry is built through the name-only constructor instead.
        /// </summary>
        public DefArithEntry(DefArithTypes TypeNew, string NameNew)
            {
            switch (TypeNew)
                {
                case DefArithTypes.FunctionCount:
                case DefArithTypes.FunctionScore:
                    break;
                default:
                    throw new ArgumentException(AllTexts.ERR_Program_Arg + " - DefArith 2");
                }
            arithName = NameNew;
            ArithType = TypeNew;
            }

        public DefArithEntry(string NameNew)
            {
            arithName = NameNew;
            ArithType = DefArithTypes.ValueEntry;
            }

        /// <summary>
        /// Shallow copy: the fields declared here are a string and ints, so the copy shares no
        /// mutable state through them.
        /// </summary>
        public  DefArithEntry Clone()
            {
            return (DefArithEntry)this.MemberwiseClone();
            }

        public override string ToText()
            {
            return ToStringThisName(arithName);
            }

        public override string ToString()
            {
            return ToStringThisName(arithName);
            }

        public override string ToStringQDF()
            {
            // The name is converted first and then wrapped exactly as in ToString, so both outputs
            // share one prefix and function format.
            string temp = General.NameForQDF(arithName);

            return ToStringThisName(temp);
            }

        /// <summary>
        /// The name is used as given and not checked. For example, "Q1" gives "$Q1" for ValueEntry,
        /// "ct($Q1)" for FunctionCount and "score($Q1)" for FunctionScore, and any other type gives
        /// "?".
        /// </summary>
        public string ToStringThisName(string NameToUse)
            {
            switch (ArithType)
                {
                case DefArithTypes.ValueEntry:
                    return "$" + NameToUse;
                case DefArithTypes.FunctionCount:
                    return "ct($" + NameToUse + ")";
                case DefArithTypes.FunctionScore:
                    return "score($" + NameToUse + ")";
                default:
                    return "?";
                }
            }

        };

	[DataContract]
    [XmlSerializerFormat]
	[XmlType("ATMM")]
	public class DefArithMinMax : DefArith
	    {
		[XmlArray]
		public List<DefArithMMEntry> EntryNames { get; set; }

        /// <summary>
        /// ArithType keeps the base default here, so ToString returns "?" until a min or max type
        /// is set.
        /// </summary>
        public DefArithMinMax()
            {
            EntryNames = new List<DefArithMMEntry>();
            }

        /// <summary>
        /// The list is created before the type check, but the object is discarded anyway when any
        /// type other than FunctionMax or FunctionMin throws.
        /// </summary>
        public DefArithMinMax(DefArithTypes TypeNew)
            {
            EntryNames = new List<DefArithMMEntry>();
            switch (TypeNew)
                {
                case DefArithTypes.FunctionMax:
                case DefArithTypes.FunctionMin:
                    break;
                default:
                    throw new ArgumentException(AllTexts.ERR_Program_Arg + " - DefArithMinMax");
                }
            ArithType = TypeNew;
            }

        /// <summary>
        /// MemberwiseClone alone would share one list between original and copy. A new list of
        /// cloned entries is built so that edits to either side stay separate.
        /// </summary>
        public  DefArithMinMax Clone()
            {
            DefArithMinMax c = (DefArithMinMax)this.MemberwiseClone();

            c.EntryNames = new List<DefArithMMEntry>();
            foreach (DefArithMMEntry data in EntryNames)
                {
                c.EntryNames.Add(data.Clone());
                }

            return c;
            }

        public override string ToText()
            {
            return ToString();
            }

        /// <summary>
        /// Names are joined with commas and no "$" prefix. For example, FunctionMin with entries A
        /// and B gives "min(A,B)", and an empty list gives "min()".
        /// </summary>
        public override string ToString()
            {
            StringBuilder sb = new StringBuilder();

            switch (ArithType)
                {
                case DefArithTypes.FunctionMin:
                    sb.Append("min(");
                    break;
                case DefArithTypes.FunctionMax:
                    sb.Append("max(");
                    break;
                default:
                    return "?";
                }
            for (int i = 0; i < EntryNames.Count; i++)
                {
                if (i > 0)
                    sb.Append(',');
                DefArithMMEntry data = EntryNames[i];
                sb.Append(data.EntryName);
                }

            sb.Append(')');
            return sb.ToString();
            }

        public override string ToStringQDF()
            {
            StringBuilder sb = new StringBuilder();

            switch (ArithType)
                {
                case DefArithTypes.FunctionMin:
                    sb.Append("min(");
                    break;
                case DefArithTypes.FunctionMax:
                    sb.Append("max(");
                    break;
                default:
                    return "?";
                }
            for (int i = 0; i < EntryNames.Count; i++)
                {
                if (i > 0)
                    sb.Append(',');
                DefArithMMEntry data = EntryNames[i];
                // Same layout as ToString, but each name is converted on its own, so separators
                // and parentheses are unchanged.
                sb.Append(General.NameForQDF(data.EntryName));
                }

            sb.Append(')');
            return sb.ToString();
            }
        };

	/// <summary>
	/// Plain name holder used in DefArithMinMax.EntryNames. The name is not trimmed or validated.
	/// </summary>
	[DataContract]
    [XmlSerializerFormat]
	[XmlType("ATMME")]
	public class DefArithMMEntry
		{
		[XmlAttribute]
		public string EntryName { get; set; }
        public int LastBase1 { get; set; }
        public int DataColumnBase1 { get; set; }

		public DefArithMMEntry()
		    {
		    }

		public DefArithMMEntry(string NameNew)
			{
			EntryName = NameNew;
			}

		public DefArithMMEntry Clone()
			{
			return (DefArithMMEntry)this.MemberwiseClone();
			}

		}

	} // end of namespace
