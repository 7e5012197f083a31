/*
 * Small serializable settings blocks, each with XML attribute or element names and mostly a
 * shallow Clone via MemberwiseClone. Several string setters normalise input by trimming it and
 * storing null for blank values, so callers can test for null rather than for empty text.
 * Constructors that take a string assign the backing field directly and so skip that
 * normalisation. SyntaxAndText has no Clone.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace VeldaTro.Britenix.Portable.Library
	{
	[DataContract]
    [XmlSerializerFormat]
	public class EntrySizesBlock
		{
		/// <summary>
		/// Short attribute names here and below are the serialized form, so renaming them changes
		/// what existing XML data maps to.
		/// </summary>
		[XmlAttribute(AttributeName = "Individual")]
		public bool IndividualLocations { get; set; }
		[XmlAttribute(AttributeName = "SWidth")]
		public int DataWidth { get; set; }
		[XmlAttribute(AttributeName = "SRepeats")]
		public int DataRepeats { get; set; }

		public EntrySizesBlock()
			{
			}

		public EntrySizesBlock Clone()
			{
			EntrySizesBlock esbNew = (EntrySizesBlock)this.MemberwiseClone();

			return esbNew;
			}
		}

	//-------

	[DataContract]
    [XmlSerializerFormat]
	public class TextColourBlock
		{
		[XmlAttribute(AttributeName = "TColour")]
		public string ARGB { get; set; }
		[XmlElement]
		public string Text { get; set; }

		public TextColourBlock()
			{
			}

		public TextColourBlock(string TextNew, string ARGBNew)
			{
			Text = TextNew;
			ARGB = ARGBNew;
			}

		public TextColourBlock Clone()
			{
			return (TextColourBlock)this.MemberwiseClone();
			}
		}

	//-------

	[DataContract]
    [XmlSerializerFormat]
	public class EntryValidRangeBlock
		{
		/// <summary>
		/// Both bounds are kept as trimmed strings or null and are never parsed as numbers here.
		/// </summary>
		private string validRangeLow { get; set; }
		private string validRangeHigh { get; set; }

		[XmlAttribute(AttributeName = "RangeLow")]
		public string ValidRangeLow
			{
			get
				{
				return validRangeLow;
				}
			set
				{
				// Null, blank and "u" in any case all mean no bound and store null. For example, "
				// 5 " stores "5", and "U" stores null.
				if ((value != null) && (value.Trim().Length > 0) && (string.Compare(value.Trim(), "u", StringComparison.CurrentCultureIgnoreCase) != 0))
					{
					validRangeLow = value.Trim();
					}
				else
					{
					validRangeLow = null;
					}
				}
			}

		[XmlAttribute(AttributeName = "RangeHigh")]
		public string ValidRangeHigh
			{
			get
				{
				return validRangeHigh;
				}
			set
				{
				// Same rule as the low bound: trimmed text, or null for blank or "u".
				if ((value != null) && (value.Trim().Length > 0) && (string.Compare(value.Trim(), "u", StringComparison.CurrentCultureIgnoreCase) != 0))
					{
					validRangeHigh = value.Trim();
					}
				else
					{
					validRangeHigh = null;
					}
				}
			}

		public EntryValidRangeBlock()
			{
			validRangeLow = null;
			validRangeHigh = null;
			}

		public EntryValidRangeBlock Clone()
			{
			EntryValidRangeBlock evrbNew = (EntryValidRangeBlock)this.MemberwiseClone();

			return evrbNew;
			}

		}

	//-------

	[DataContract]
    [XmlSerializerFormat]
	public class EntryPreSelectBlock
		{
		private string selectFromEntryName { get; set; }
		[XmlAttribute(AttributeName = "AutoSelect")]
		public bool AutoSelect { get; set; }
		[XmlAttribute(AttributeName = "ConstantSelect")]
		public bool ConstantSelect { get; set; }
		[XmlAttribute(AttributeName = "EntrySelect")]
		public string SelectFromEntryName
			{
			get
				{
				return selectFromEntryName;
				}
			set
				{
				// Blank or null input stores null, so an entry name read back is either trimmed
				// text or null.
				if ((value != null) && (value.Trim().Length > 0))
					{
					selectFromEntryName = value.Trim();
					}
				else
					{
					selectFromEntryName = null;
					}
				}
			}

		public EntryPreSelectBlock()
			{
			}

		public EntryPreSelectBlock(string EntryName, bool AutoSelectNew, bool ConstantSelectNew)
			{
			// Writes the field directly, so a blank or untrimmed name passed here is kept as given
			// instead of becoming null or trimmed.
			selectFromEntryName = EntryName;
			AutoSelect = AutoSelectNew;
			ConstantSelect = ConstantSelectNew;
			}

		public EntryPreSelectBlock Clone()
			{
			EntryPreSelectBlock espbNew = (EntryPreSelectBlock)this.MemberwiseClone();

			return espbNew;
			}

		/// <summary>
		/// Derived only from ConstantSelect: it is true whenever ConstantSelect is false, even when
		/// SelectFromEntryName is null.
		/// </summary>
		public bool RefersToEntry
			{
			get
				{
				return !ConstantSelect;
				}
			}
		}

	//------------------------------------------------------

	[DataContract]
    [XmlSerializerFormat]
	public class LayoutValuesBlock
		{
		[XmlAttribute(AttributeName = "LVBefore")]
		public int ValueQuestBefore { get; set; }
		[XmlAttribute(AttributeName = "LVCols")]
		public int ValueQuestCols { get; set; }
		[XmlAttribute(AttributeName = "LVGWidth")]
		public int ValueQuestGridWidth { get; set; }
		[XmlAttribute(AttributeName = "LVLength")]
		public int ValueQuestLength { get; set; }
		[XmlAttribute(AttributeName = "LVWidth")]
		public int ValueQuestWidth { get; set; }
		[XmlAttribute(AttributeName = "LVTLength")]
		public int ValueTabsLength { get; set; }
		[XmlAttribute(AttributeName = "LVTWidth")]
		public int ValueTabsWidth { get; set; }

		public LayoutValuesBlock()
			{
			}

		public LayoutValuesBlock Clone()
			{
			LayoutValuesBlock lvbNew = (LayoutValuesBlock)this.MemberwiseClone();
			return lvbNew;
			}
		}

	//-------

	[DataContract]
    [XmlSerializerFormat]
	public class RoutingAfterBlock
		{
		private string routingText;
		[XmlAttribute(AttributeName = "RTType")]
		public RoutingTypes RoutingType { get; set; }
		[XmlAttribute(AttributeName = "RTText")]
		public string RoutingText
			{
			get
				{
				return routingText;
				}
			set
				{
				// Same trim-or-null rule as the other text setters.
				if ((value != null) && (value.Trim().Length > 0))
					{
					routingText = value.Trim();
					}
				else
					{
					routingText = null;
					}
				}
			}

		public RoutingAfterBlock()
			{
			}

		public RoutingAfterBlock(RoutingTypes rtNew, string sNew)
			{
			RoutingType = rtNew;
			// Bypasses the setter, so the text is not trimmed and blank text is not turned into
			// null.
			routingText = sNew;
			}

		public RoutingAfterBlock Clone()
			{
			return (RoutingAfterBlock)this.MemberwiseClone();
			}
		}

	//-------

	[DataContract]
    [XmlSerializerFormat]
	public class SyntaxAndText
		{
		[XmlElement]
		public string Syntax { get; set; }
		[XmlElement]
		public string Text { get; set; }
		}

	//-------

	[DataContract]
    [XmlSerializerFormat]
	public class InfoURL
		{
		[XmlElement]
		public string URL { get; set; }
		[XmlElement]
		public string UserName { get; set; }
		[XmlElement]
		public string Password { get; set; }

		public InfoURL()
			{
			}

		/// <summary>
		/// Shallow copy of the URL, user name and password strings.
		/// </summary>
		public InfoURL Clone()
			{
			return (InfoURL)this.MemberwiseClone();
			}
		}
	//-------
	} // end of namespace
