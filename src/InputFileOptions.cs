/*
 * Holds the settings for one data-input session: file type and encoding, where data goes, serial
 * ranges, which actions are allowed, what is shown and which display choices the user may change.
 * It is a DataContract, so only members marked DataMember are serialized, and StrInputFileName is
 * not one of them. The type-taking constructor fills in defaults, while the parameterless one
 * leaves every member at its language default. SetAllows switches a group of change permissions
 * together, and IsManaged reports by destination.
 */
using System;

using System.Runtime.Serialization;

namespace VeldaTro.Britenix.Portable.Library
	{
	[DataContract]
	public class InputFileOptions
		{
		/// <summary>
		/// Not a DataMember, so it is dropped when the object is serialized and read back, and
		/// callers must set it again.
		/// </summary>
		public string            StrInputFileName { get; set; }
		[DataMember]
		public bool              IsTestMode { get; set; }
		[DataMember]
		public bool              OneQuestionOnScreen { get; set; }
		[DataMember]
		public InputDataFileType Idft { get; set; }
		[DataMember]
		public InputDataFileEncoding Idfe { get; set; }

// the Source for the data to be input
		[DataMember]
		public DataInputWhereTo Diwt { get; set; }
		[DataMember]
		public bool               AllowChangeLocation { get; set; }
		[DataMember]
		public string             StrDataFileName { get; set; }
		/// <summary>
		/// The four serial bounds are stored only, with no check here that low is at most high.
		/// </summary>
		[DataMember]
		public long SerialLow { get; set; }
		[DataMember]
		public long SerialHigh { get; set; }
		[DataMember]
		public long SerialLowExtra { get; set; }
		[DataMember]
		public long SerialHighExtra { get; set; }

// the Type of input
		[DataMember]
		public DataInputType Dit { get; set; }
		[DataMember]
		public bool               AllowChangeType { get; set; }

// the actions allowed
		[DataMember]
		public bool               AllowActionTest { get; set; }
		[DataMember]
		public bool               AllowActionInput { get; set; }
		[DataMember]
		public bool               AllowActionUpdate { get; set; }
		[DataMember]
		public bool               AllowActionVerify { get; set; }
		[DataMember]
		public bool               AllowActionChangeSerial { get; set; }
		[DataMember]
		public bool               AllowActionDelete { get; set; }

		[DataMember]
		public bool               ShowResponseKeys { get; set; }
		[DataMember]
		public bool               ShowEntryList { get; set; }
		[DataMember]
		public bool               ShowHoldFilters { get; set; }
		[DataMember]
		public bool               ShowFilters { get; set; }
		[DataMember]
		public bool               ShowVariables { get; set; }
		[DataMember]
		public bool               ShowZZZ { get; set; }
		[DataMember]
		public bool               AllowChangeShowList { get; set; }
		[DataMember]
		public bool               AllowChangeShowFV { get; set; }
		[DataMember]
		public bool               AllowChangeShowZZZ { get; set; }
		[DataMember]
		public bool               AllowChangeResponseKeys { get; set; }

		/// <summary>
		/// Set to 10 by the type-taking constructor and 0 otherwise, and not bounded here to 0 to
		/// 100.
		/// </summary>
		[DataMember]
		public int                PercentageVerify { get; set; }
		[DataMember]
		public bool               AllowChangePercentage { get; set; }

		[DataMember]
		public bool               AllowUpdateOthers { get; set; }
		[DataMember]
		public bool               AllowVerifyOwn { get; set; }
		[DataMember]
		public bool               AllowUpdateSpecific { get; set; }
		[DataMember]
		public bool               AllowVerifySpecific { get; set; }

// title of item
		[DataMember]
		public string             strTitle { get; set; }

		public InputFileOptions()
			{
			}

		/// <summary>
		/// Members not set here keep language defaults: Idfe, the serial bounds and the file names
		/// are zero or null, and ShowFilters, ShowZZZ and the delete and change-serial actions are
		/// false.
		/// </summary>
		public InputFileOptions(DataInputType ditNew)
			{
			Idft = InputDataFileType.UTF8_CSV;
			Diwt = DataInputWhereTo.Central;

			Dit = ditNew;
			AllowChangeType = false;

			ShowResponseKeys = true;
			// Only Paper input shows the entry list by default. For any other type it stays false.
			if (Dit == DataInputType.Paper)
				ShowEntryList = true;

			AllowChangeShowList = true;
			AllowChangeShowFV = true;

			AllowActionTest = true;
			AllowActionInput = true;
			AllowActionUpdate = true;
			AllowActionVerify = true;

			PercentageVerify = 10;

			AllowUpdateOthers = true;
			AllowVerifyOwn = true;
			AllowUpdateSpecific = true;
			AllowVerifySpecific = true;
			}

		/// <summary>
		/// Shallow copy. All members are value types or strings, so the copy can be changed without
		/// affecting the source.
		/// </summary>
		public InputFileOptions Clone()
			{
			return (InputFileOptions)this.MemberwiseClone();
			}

		/// <summary>
		/// Covers only the four show and response-key change flags. AllowChangeType,
		/// AllowChangeLocation and AllowChangePercentage are left as they are.
		/// </summary>
		public void SetAllows(bool HowToSet)
			{
			AllowChangeShowList = HowToSet;
			AllowChangeShowFV = HowToSet;
			AllowChangeShowZZZ = HowToSet;
			AllowChangeResponseKeys = HowToSet;
			}

		public bool IsManaged
			{
			get
				{
				// True for Central or Local, and false for every other DataInputWhereTo value.
				if ((Diwt == DataInputWhereTo.Central) || (Diwt == DataInputWhereTo.Local)) return true;
				return false;
				}
			}

		};
	} // end of namespace
