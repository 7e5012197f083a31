using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Globalization;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace VeldaTro.Britenix.Portable.Library
{

#region Test classes

    // Root class for Tests
    // Blank, SingleCoded, MultiCoded, NotValid
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("DTE")]
    public class DefTestEntry : DefTest
    {

        [XmlAttributeAttribute]
        public string EntryName { get; set; }

        [XmlAttributeAttribute]
        public bool NegativeTest { get; set; }

        public int LastBase1 { get; set; }
        // LastBase1 is created / used in DefFilter.FilterChangeNames
        // in case there is a definition for the same column twice:
        // Name=CCC etc Name=DDD
        // It records which of the entries is the last used,
        // so the OK to change is right

        public int DataColumnBase1 { get; set; }
        // DataColumnBase1 is created / used in DefFilter.ApplyIndices

        // Constructors
        // ============
        public DefTestEntry() { }

        // Constructor for:
        // Blank, SingleCoded, MultiCoded or Undefinedr:
        public DefTestEntry(string NameNew, bool NegativeNew, DefTestTypes TypeNew)
        {
            // This relies on the order of the DefTestTypes values. Empty to NotValid must be the
            // non-value tests.
            if ((TypeNew < DefTestTypes.Empty)
            ||  (TypeNew > DefTestTypes.NotValid)) { throw new System.ArgumentException(AllTexts.ERR_Program_Arg + " - DefTest 2"); }

            this.EntryName = NameNew;
            this.NegativeTest = NegativeNew;
            this.TestType = TypeNew;
        }


        // Copy
        // ====
        public DefTestEntry Clone()
        {
            // This dispatches on the runtime type name, so a subclass that is renamed, or a new
            // one, falls through to a shallow MemberwiseClone.
            if (this.GetType().Name == "DefTestValue") { return ((DefTestValue)this).Clone(); }
            if (this.GetType().Name == "DefTestCharacter") { return ((DefTestCharacter)this).Clone(); }
            if (this.GetType().Name == "DefTestValueCompare") { return ((DefTestValueCompare)this).Clone(); }
            return (DefTestEntry)MemberwiseClone();
        }


         // Properties:
        public bool TestIsNegative { get { return this.NegativeTest; } }
        public bool TestIsPositive { get { return !(this.NegativeTest); } }

        public bool TestIsCharacter
        {
            get
            {
                if (this.GetType().Name == "DefTestCharacter") { return true; }
                return false;
            }
        }


        public bool TestIsInteger
        {
            get
            {
                if (this.GetType().Name == "DefTestValue")
                {
                    if (((DefTestValue)this).IntegerTest) { return true; }
                    return false;
                } return false;
            }
        }


        public bool TestIsFloat
        {
            get
            {
                if (this.GetType().Name == "DefTestValue")
                {
                    if (!((DefTestValue)this).IntegerTest) { return true; }
                    return false;
                }
                return false;
            }
        }


        // Function make text to show in Listbox:
        public override string ToText()
        {
            StringBuilder s = new StringBuilder();
            s.Append(this.EntryName);
            if (this.NegativeTest) { s.Append(" " + AllTexts.CON_Filter_IsNot); }
            else { s.Append(" " + AllTexts.CON_Filter_Is); }

            switch (this.TestType)
            {
                case DefTestTypes.Empty: return s.ToString() + AllTexts.CON_Filter_Blank;
                case DefTestTypes.SingleCoded: return s.ToString() + AllTexts.CON_Filter_Single;
                case DefTestTypes.MultiCoded: return s.ToString() + AllTexts.CON_Filter_Multi;
                case DefTestTypes.NotValid: return s.ToString() + AllTexts.CON_Filter_Undefined;
            }

            return s.ToString() + AllTexts.CON_Definition_Faulty;
        }


        // Mehthod for when just the Test, not the case Test + Arithmetic
        public override string ToString()
        {
            return ToStringThisName(this.EntryName, null);
        }


        // For creation of QDF, with replacement name
        public override string ToStringQDF()
        {
            return ToStringThisName(General.NameForQDF(this.EntryName), null);
        }


        // ToStringThisName
       public virtual string ToStringThisName(string NameToUse, string NameToUseCompare)
        {
            StringBuilder s = new StringBuilder();
            s.Append('$'); s.Append(NameToUse); s.Append('/');
            if (this.NegativeTest) { s.Append('n'); }

            switch (this.TestType)
            {
                case DefTestTypes.Empty: return s.ToString() + 'b';
                case DefTestTypes.SingleCoded: return s.ToString() + 's';
                case DefTestTypes.MultiCoded: return s.ToString() + 'm';
                case DefTestTypes.NotValid: return s.ToString() + 'u';
            }
            return s.ToString() + '?';
        }


    } // end Class DefTestEntry



    // Class for Test value
    // GreaterThan, LessThan, Range, OneValue
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("DTV")]
    public class DefTestValue : DefTestEntry
    {

        [XmlAttributeAttribute]
        public bool IntegerTest { get; set; }


        // InValue has two levels, floating and integer (private first, public after)
        private double floatingLow { get; set; }
        private double floatingHigh { get; set; }

        private long integerLow { get; set; }
        private long integerHigh { get; set; }

        [XmlAttributeAttribute]
        public double TestValueFloat { get { return this.floatingLow; } }

        [XmlAttributeAttribute]
        public double TestValueHighFloat { get { return this.floatingHigh; } }


        // Constructors
        // ============
        public DefTestValue() { }

        // Constructor:
        // 1) GreaterThan, LessThan, or OneValue
        public DefTestValue(string NameNew, bool NegativeNew, DefTestTypes TypeNew, double FloatingLow)
        {
            // This relies on OneValue through LessThan being next to each other in DefTestTypes.
            // Range is not in that span and has its own constructor.
            if ((TypeNew < DefTestTypes.OneValue)
            || (TypeNew > DefTestTypes.LessThan)) { throw new System.ArgumentException(AllTexts.ERR_Program_Arg + " - DefTest 3"); }

            this.EntryName = NameNew;
            this.NegativeTest = NegativeNew;
            this.TestType = TypeNew;
            this.floatingLow = FloatingLow;
        }

        // 2) Range
        public DefTestValue(string NameNew, bool NegativeNew, double FloatingLowNew, double FloatingHighNew)
        {
            this.EntryName = NameNew;
            this.NegativeTest = NegativeNew;
            this.TestType = DefTestTypes.Range;
            this.floatingLow = FloatingLowNew;
            this.floatingHigh = FloatingHighNew;
        }


        // Copy
        // ====
        public DefTestValue Clone()
        {
            return (DefTestValue)MemberwiseClone();
        }



        // For Integer Only when Definition checked
        public long TestValue
        {
            // long.MinValue is returned as the marker for "not an integer test".
            get { if (this.IntegerTest) { return this.integerLow; } else { return long.MinValue; } }
            // Setting the integer value also updates the floating copy, so the two always hold the
            // same number. IntegerTest is not set here.
            set { this.integerLow = value; this.floatingLow = this.integerLow; }
        }

        public long TestValueHigh
        {
            get { if (this.IntegerTest) { return this.integerHigh; } else { return long.MinValue; } }
            set { this.integerHigh = value; this.floatingHigh = this.integerHigh; }
        }



        // Test if value is integer - set "IntegerTest" true when it is
        public bool DefToInteger()
        {
            double low, high;

            switch (this.TestType)
            {
                // Test for single value
                case DefTestTypes.OneValue:
                case DefTestTypes.GreaterThan:
                case DefTestTypes.LessThan:
                    // A whole-valued double that lies strictly inside the long range is stored as
                    // an integer. Example: 12.0 becomes 12 with IntegerTest true, while 12.5
                    // returns false and IntegerTest is not changed.
                    low = Math.Round(this.floatingLow);
                    if (low == this.floatingLow)
                    {
                        // If a whole number, the double -> long conversion may overflow
                        if ((low < (double)long.MaxValue)
                        && (low > (double)long.MinValue))
                            {
                                this.integerLow = (long)low;                           // Round() leaves a floating data type (double) number
                                this.IntegerTest = true;
                                return true;
                            }
                    }
                    return false;


                // Test for Range
                case DefTestTypes.Range:
                    low = Math.Round(this.floatingLow);
                    high = Math.Round(this.floatingHigh);
                    if ((low == this.floatingLow)
                    &&  (high == this.floatingHigh))
                    {
                        // If a whole number, the double -> long conversion may overflow
                        if ((low < (double)long.MaxValue)
                        &&  (low > (double)long.MinValue)
                        &&  (high < (double)long.MaxValue)
                        &&  (high > (double)long.MinValue))
                        {                            this.integerLow = (long)low;                           // Round() leaves a floating data type (double) number
                            this.integerHigh = (long)high;                           // Round() leaves a floating data type (double) number
                            this.IntegerTest = true; 
                            return true; 
                        }
                    }
                    return false;


                    // The other test types carry no number, so they count as already fitting.
                    default: return true;
            }
        }


        // Test if integer in range for data fitting (9 / 15 digits)
        public bool IsDefInteger9() { return this.IsDefIntegerFit(1000000000L); }
        public bool IsDefInteger15() { return this.IsDefIntegerFit(1000000000000000L); }
        /// <summary>
        /// Checks that the bound fits TestSize digits. The open side of &gt; or &lt; is allowed to
        /// equal the limit. Example with TestSize 10^9: GreaterThan -10^9 passes, OneValue -10^9
        /// fails.
        /// </summary>
        public bool IsDefIntegerFit(long TestSize)
        {
            switch (this.TestType)
            {
                case DefTestTypes.OneValue:
                    if ((this.integerLow < TestSize)
                    &&  (this.integerLow > -TestSize))
                    { return true; }
                    return false;


                case DefTestTypes.GreaterThan:
                    if ((this.integerLow < TestSize)
                    && (this.integerLow >= -TestSize))
                    { return true; }
                    return false;


                case DefTestTypes.LessThan:
                    if ((this.integerLow <= TestSize)
                    && (this.integerLow > -TestSize))
                    { return true; }
                    return false;


                case DefTestTypes.Range:
                    if ((this.integerLow < TestSize)
                    && (this.integerLow >= -TestSize)
                    && (this.integerHigh <= TestSize)
                    && (this.integerHigh > -TestSize))
                    { return true; }
                    return false;


                default: return true;
            }
        }


        // Mehthod for when just the Test, not the case Test + Arithmetic
        public override string ToString()
        {
            return ToStringThisName(this.EntryName, null);
        }


        // For creation of QDF, with replacement name
        public override string ToStringQDF()
        {
            return ToStringThisName(General.NameForQDF(this.EntryName), null);
        }


        // For ValueToString
        // =================
        public string ValueToString()
        { 
            // The integer form is written with no decimals, and the float form uses the current
            // culture. The QDF text therefore depends on the device culture for non-integers.
            if (this.IntegerTest) { return this.integerLow.ToString(); }
            return this.floatingLow.ToString(EntryConstants.StrDoubleFormat, NumberFormatInfo.CurrentInfo);
        } // end ValueToString()


        // For ValueEndToString
        // ====================
        public string ValueEndToString()
        {
            if (this.IntegerTest) { return this.integerHigh.ToString(); }
            return this.floatingHigh.ToString(EntryConstants.StrDoubleFormat, NumberFormatInfo.CurrentInfo);
        } // end ValueEndToString()


        // For HowManyDecimalPlaces
        // ========================
        public int HowManyDecimalPlaces()
        {
            // The result is never below 1. Otherwise it is the largest number of digits after '.'
            // in either bound.
            int answer = 1;             // Will always be at least one d.p.
            int  locationDecimal;       // Zero(0) for none, 1..n for the location of the '.' in string

            // For integers, always one, so this is only looked at for floating point
            if (!this.IntegerTest)
            {
                // InvariantInfo is used so the decimal separator is always '.', whatever the
                // culture of the device.
                string s = this.floatingLow.ToString(EntryConstants.StrDoubleFormat, NumberFormatInfo.InvariantInfo);
                locationDecimal = s.IndexOf('.');
                if (locationDecimal > 0)
                {
                    int temp = s.Length - locationDecimal - 1;
                    if (temp > answer) { answer = temp; }
                }

                s = this.floatingHigh.ToString(EntryConstants.StrDoubleFormat, NumberFormatInfo.InvariantInfo);
                locationDecimal = s.IndexOf('.');
                if (locationDecimal > 0)
                {
                    int temp = s.Length - locationDecimal - 1;
                    if (temp > answer) { answer = temp; }
                }
            }
            return answer;
        } // end HowManyDecimalPlaces()


        // ToStringThisName
        public override string ToStringThisName(string NameToUse, string NameToUseCompare)
        {
            StringBuilder s = new StringBuilder();
            s.Append('$'); s.Append(NameToUse); s.Append('/');
            if (this.NegativeTest) { s.Append('n'); }


            switch (this.TestType)
            {
                case DefTestTypes.OneValue: return s.ToString() + this.ValueToString();
                case DefTestTypes.Range: return s.ToString() + this.ValueToString() + ".." + this.ValueEndToString();
                case DefTestTypes.GreaterThan: return s.ToString() + ">" + this.ValueToString();
                case DefTestTypes.LessThan: return s.ToString() + "<" + this.ValueToString();
            }
            return s.ToString() + '?';
        }


    } // end Class DefTestValue



    // Class for Test for Character values
    // OneValue
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("DTC")]
    public class DefTestCharacter : DefTestEntry
    {

        [DataMember]
        [XmlAttributeAttribute]
        public string TestString { get; set; }


        // entryLength used privately for blanking if .E used
        private int entryLength { get; set; }


        // Constructors
        // ============
        public DefTestCharacter() { }

        // Constructor
        // OneValue
        public DefTestCharacter(string NameNew, bool NegativeNew, string sNew)
        {
            this.EntryName = NameNew;
            this.NegativeTest = NegativeNew;
            this.TestType = DefTestTypes.OneValue;
            // Trailing spaces are trimmed so that padded column data compares equal. A null sNew
            // leaves TestString null.
            if (sNew != null) { this.TestString = sNew.TrimEnd(); }
        }


        // Copy
        // ====
        public DefTestCharacter Clone()
        {
            return (DefTestCharacter)MemberwiseClone();
        }


        // Function to set the length of the Entry, used for blanking when .E used
        public void SetLength(int EntryLengthNew)
        {
            this.entryLength = EntryLengthNew;
        }


        // For ToText
        // ==========
        public override string ToText()
        {
            StringBuilder s = new StringBuilder();
            s.Append(this.EntryName);
            if (this.NegativeTest) { s.Append(" " + AllTexts.CON_Filter_IsNot); }
            else { s.Append(" " + AllTexts.CON_Filter_Is); }

            switch (this.TestType)
            {

                case DefTestTypes.OneValue: return s.ToString() + this.TestString;
            }
            return s.ToString() + AllTexts.CON_Definition_Faulty;
        }


        // Mehthod for when just the Test, not the case Test + Arithmetic
        public override string ToString()
        {
            return ToStringThisName(this.EntryName, null);
        }


        // For creation of QDF, with replacement name
        public override string ToStringQDF()
        {
            return ToStringThisName(General.NameForQDF(this.EntryName), null);
        }


        // ToStringThisName
        public override string ToStringThisName(string NameToUse, string NameToUseCompare)
        {
            StringBuilder s = new StringBuilder();
            s.Append('$'); s.Append(NameToUse); s.Append('/');
            if (this.NegativeTest) { s.Append('n'); }

            switch (this.TestType)
            {
                case DefTestTypes.OneValue: return s.ToString() + this.ValueToString();
            }
            return s.ToString() + '?';
        }


        // For ValueToString
        // =================
        public string ValueToString()
        {
            // Single quotes inside the value are doubled so the value can sit inside '...'.
            // Example: O'Neil becomes 'O''Neil'.
            return "'" + this.TestString.TrimEnd().Replace("'", "''") + "'";
        } // end ValueToString()


    } // end Class DefTestCharacter




    // Class for Test against another column
    // CompareEqualTo, CompareGreaterThan, CompareLessThan
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("DTVC")]
    public class DefTestValueCompare : DefTestEntry
    {

        [XmlAttributeAttribute]
        public string CompareEntryName { get; set; }

        public int CompareLastBase1 { get; set; }
        // LastBase1 is created / used in DefFilter.FilterChangeNames
        // in case there is a definition for the same column twice:
        // Name=CCC etc Name=DDD
        // It records which of the entries is the last used,
        // so the OK to change is right

        public int CompareDataColumnBase1 { get; set; }
        // DataColumnBase1 is created / used in DefFilter.ApplyIndices


        // Constructors
        // ============
        public DefTestValueCompare() { }


        // Constructor for:
        // CompareEqualTo, CompareGreaterThan or CompareLessThan
        public DefTestValueCompare(string NameNew, bool NegativeNew, DefTestTypes TypeNew, string NameCompareNew)
        {
            // This relies on CompareEqualTo through CompareLessThan being next to each other in
            // DefTestTypes.
            if ((TypeNew < DefTestTypes.CompareEqualTo)
            ||  (TypeNew > DefTestTypes.CompareLessThan)) { throw new System.ArgumentException(AllTexts.ERR_Program_Arg + " - DefTestValueCompare"); }

            this.EntryName = NameNew;
            this.NegativeTest = NegativeNew;
            this.TestType = TypeNew;
            this.CompareEntryName = NameCompareNew;
        }


        // Copy
        // ====
        public DefTestValueCompare Clone()
        {
            return (DefTestValueCompare)MemberwiseClone();
        }



        // Mehthod for when just the Test, not the case Test + Arithmetic
        public override string ToString()
        {
            return ToStringThisName(this.EntryName, this.CompareEntryName);
        }


        // For creation of QDF, with replacement name
        public override string ToStringQDF()
        {
            return ToStringThisName(General.NameForQDF(this.EntryName), General.NameForQDF(this.CompareEntryName));
        }


        // ToStringThisName
        public override string ToStringThisName(string NameToUse, string NameToUseCompare)
        {
            StringBuilder s = new StringBuilder();
            s.Append('$'); s.Append(NameToUse); s.Append('/');
            if (this.NegativeTest) { s.Append('n'); }

            switch (this.TestType)
            {
                // Writes syntax such as "$A/n>[B]". The compared column sits in square brackets
                // after the operator.
                case DefTestTypes.CompareEqualTo: return s.ToString() + "=[" + NameToUseCompare + "]";
                case DefTestTypes.CompareGreaterThan: return s.ToString() + ">[" + NameToUseCompare + "]";
                case DefTestTypes.CompareLessThan: return s.ToString() + "<[" + NameToUseCompare + "]";
            }
            return s.ToString() + '?';
        }


    } // end Class DefTestValueCompare

#endregion Test classes



#region Arithmetic classes

    // Definition of arithmetic parts
	[DataContract]
	[XmlSerializerFormat]
	[XmlType("ATCOLLECTION")]
	public class DefArithCollection : List<DefArith>
	{
		private string definitionSyntax { get; set; }
		private DefStatus definitionStatus { get; set; }


		// Constructors
		// ============
		public DefArithCollection() { }

		// Constructor for info from file (syntax no yet fully checked)
		public DefArithCollection(string definitionNew)
		{
			// Blank or whitespace-only input is stored as null, so ToString gives null when the
			// status is below AllOK.
			if (!string.IsNullOrWhiteSpace(definitionNew))
			{
				this.definitionSyntax = definitionNew.Trim();
			}
			else
			{
				this.definitionSyntax = null;
			}
		}

		// Constructor for info from TryToAddAll
		// For this, the syntax is OK (to the level tested in TryToAddAll) and fully defined into DefArith parts
		public DefArithCollection(DefArith daNew)
		{
			// Built from a parsed part, so the status is AllOK straight away and the syntax is
			// taken from that part.
			this.definitionStatus = DefStatus.AllOK;
			base.Add(daNew);
			this.definitionSyntax = daNew.ToString();
		}


		// Copy
		// ====
		public DefArithCollection Clone()
		{
			DefArithCollection clonedAC;

			// Clone any we have
			clonedAC = new DefArithCollection(this.definitionSyntax);
			// The status is copied after construction because the string constructor leaves it at
			// its default.
			clonedAC.definitionStatus = this.definitionStatus;
			foreach (DefArith te in this)
			{
				clonedAC.Add(te.Clone());
			}
			return clonedAC;
		}


		// Properties
		// ==========
		public string DefinitionArithSyntax   // For QDF Writing in case the syntax is needed
		{
			get { return this.definitionSyntax; }
		}


		public DefStatus DefinitionStatus
		{
			get { return this.definitionStatus; }
			set { this.definitionStatus = value; }
		}



		// Function ReplaceSyntax:
		//
		// Replace the definition (which may have some weird spacing, etc.) with the neat {semi-cleaned-up}
		// output.  I say semi- because the token is removed in case it existed,
		// and spaces added in the right place
		public void ReplaceSyntax()
		{
			// Only a fully resolved list is rewritten. Below AllOK, the text as first given is
			// kept.
			if (this.definitionStatus >= DefStatus.AllOK)
			{
				this.definitionSyntax = ToString();
			}
			// Ignore if not fully defined
		}



		// Function Tidy Up Definition:
		//
		// This function addresses errors such as +3)( or ++- or (3)3 by inserting or deleting
		// The program that they are made in should not allow these t be entered, but this will
		// fix any that ever crop up
		//
		// Return true if altered
		//
		public bool TidyUpDefinition()
		{
			// Runs five repair passes in a fixed order. Each pass depends on the one before:
			// brackets are balanced before operators are checked, and lone brackets are removed
			// only after the missing '+' signs have been added. Each pass sits in its own empty
			// catch, so a failure in one pass still lets the later passes run.
			bool contentsAltered = false;

			// 1: Number of opens should be the same as the number of closes
			try
			{
				int testOpenClosed = 0;
				DefArith da;

				for (int n = 0; n < Count; n++)
				{
					// This is a total count only. A ")(" pattern balances to zero and is left
					// alone here.
					if (this[n].ArithIsOpen) { testOpenClosed++; }
					if (this[n].ArithIsClose) { testOpenClosed--; }
				}

				// If there were missing ')', draw them in
				if (testOpenClosed > 0)
				{
					// Surplus '(' are closed at the end and surplus ')' are opened at the start.
					// Example: "(2+3" becomes "(2+3)" and "2)+3" becomes "(2)+3".
					for (int n = 0; n < testOpenClosed; n++)
					{
						da = new DefArith(DefArithTypes.ControlClose);
						Add(da);
					}
					contentsAltered = true;
				}


				// If there were missing '(', draw them in
				if (testOpenClosed < 0)
				{
					for (int n = 0; n < -testOpenClosed; n++)
					{
						da = new DefArith(DefArithTypes.ControlOpen);
						Insert(0, da);
					}
					contentsAltered = true;
				}
			}
			catch { }

			// 2: Operators should not follow other operators (the syntax is OK, so it will be
			// a '-' following the '(', which is OK syntax but means nothing),
			bool todo;
			try
			{
				// Every removal changes the indices, so the scan starts again from the top until a
				// full pass finds nothing left to remove.
				while (true)
				{
					todo = false;
					for (int n = 0; n < Count; n++)
					{
						if (this[n].ArithIsOperator)
						{
							if (n + 1 < Count)
							{
								// '++' remove the operator after the '+'
								if (this[n + 1].ArithIsOperator)
								{
									RemoveAt(n + 1);
									todo = true;
									break;
								}
							}

							// '(+' remove '+'     e.g. '+' at the start of the list
							if (n == 0
							||  this[n - 1].ArithIsOperator
							||  this[n - 1].ArithIsOpen)
							{
								RemoveAt(n);
								todo = true;
								break;
							}


							// '+)' remove '+'     e.g.at the end of the list
							if ((n + 1 >= Count)
							||  this[n + 1].ArithIsClose)
							{
								RemoveAt(n);
								todo = true;
								break;
							}
						}
					}
					if (todo) { contentsAltered = true; continue; }
					else { break; }
				}
			}
			catch { }


			// 3: Insert + between terms with no operator between like (2)(3) and 2 2
			try
			{
				while (true)
				{
					todo = false;
					for (int n = 0; n < Count; n++)
					{
						// A value or ')' followed straight away by a value or '(' gets a '+' put
						// between them. Example: "(2)(3)" becomes "(2)+(3)".
						if (this[n].ArithIsValue || this[n].ArithIsClose)
						{
							if (n + 1 < Count)
							{
								// 2 3  or  2 (3  or  )3  or  )(
								if (this[n + 1].ArithIsValue || this[n + 1].ArithIsOpen)
								{
									DefArith da = new DefArith(DefArithTypes.ControlPlus);
									Insert(n + 1, da);
									todo = true;
									break;
								}
							}
						}
					}
					if (todo) { contentsAltered = true; continue; }
					else { break; }
				}
			}
			catch { }


			// 4: Remove brackets with no value between them, like '()' or '(+)',
			//    and brackets around a single term with no operator, like '(2)'
			try
			{
				int bracketCount;
				bool found;
				bool operatorFound;
				int lastCounted;

				while (true)
				{
					todo = false;
					for (int n = 0; n < Count; n++)
					{
						if (this[n].ArithIsOpen)
						{
							found = false;
							operatorFound = false;
							bracketCount = 1;
							lastCounted = n;

							// Goes forward to the matching ')', noting whether any value sits
							// inside and whether an operator sits at the top depth of the pair.
							// With no matching ')', lastCounted is the last item in the list.
							for (int m = n + 1; m < Count; m++)
							{
								lastCounted = m;
								if (this[m].ArithIsOpen) { bracketCount++; }
								if (this[m].ArithIsClose)
								{
									bracketCount--;
									if (bracketCount <= 0) { break; }
								}
								if (this[m].ArithIsValue) { found = true; }
								if (bracketCount == 1 && this[m].ArithIsOperator) { operatorFound = true; }
							}

							// There was nothing between the brackets
							if (!found)
							{
								// Removes from the back so the indices still to be removed stay
								// valid. This covers the '(' at n, the matching ')' and everything
								// between them.
								for (int m = lastCounted; m >= n; m--)
								{
									RemoveAt(m);
								}
								todo = true;
								break;		// Repeat while (true) loop
							}

							// There was no operator between the brackets, so just remove the pair
							if (found && !operatorFound)
							{
								// The ')' is removed before the '(' because lastCounted > n.
								// Removing n first would shift the ')' to a lower index.
								RemoveAt(lastCounted);
								RemoveAt(n);
								todo = true;
								break;		// Repeat while (true) loop
							}
						}
					}
					if (todo)
					{ 
						contentsAltered = true;
						continue;		// Repeat while (true) loop
					}
					else
					{ 
						break;
					}
				}
			}
			catch { }


			// 5: Insert 0 if List is empty
			try
			{
				// An empty expression becomes the constant 0, so callers always get at least one
				// term.
				if (Count <= 0)
				{
					MRdouble mrd = new MRdouble(0d);
					DefArithValueConstant dac = new DefArithValueConstant(mrd);
					Add(dac);
					contentsAltered = true;
				}
			}
			catch { }


			return contentsAltered;
		}  // end Tidy Up Definition



		// Get Levels of brackets giving mathematical meaning
		// ======================================
		public int GetLevels()
		{
			// Two passes. First, each item gets the bracket depth it sits at, and a '(' is placed
			// one deeper than the text before it. Second, where one depth mixes +/- with * or /,
			// the part before the change is raised a level. The result is the deepest level still
			// needed once brackets of no use are dropped.
			int levels = 0;					// Will hold the levels we are
			int tempLevel = 0;

			// We count the brackets // '$N/bb)+(('
			for (int n = 0; n < Count; n++)
			{
				DefArith da = this[n];
				// The level is set before this item's own bracket is counted, so a ')' keeps the
				// inner depth and only what follows drops back. Example: "(2+3)" gives levels
				// 1,1,1,1,1.
				da.OrderLevel = tempLevel;		// Usually the level is zero (no brackets), but the value is used on the next loop
				switch (da.ArithType)
				{
					case DefArithTypes.ControlClose:
						tempLevel--;
						break;

					case DefArithTypes.ControlOpen:
						tempLevel++;
						da.OrderLevel++;		// When meeting '(', this '(' refers to the level lower
						if (tempLevel > levels) { levels = tempLevel; }
						break;
				}
			}


			// Where a level holds different operators (like X+Y*Z), the part before the change
			// is raised one level, so that it is worked out first

			int[] startLevelAt, startLevelType;
			int typeLast;

			// Arrays are sized from the bracket depth alone. Raising an area later can push an
			// item past this size, and indexing these arrays at that level would then run off the
			// end.
			startLevelAt = new int[levels + 1];
			startLevelType = new int[levels + 1];

			startLevelAt[0] = 0;
			startLevelType[0] = 0;

			typeLast = 0;
			for (int n = 0; n < Count; n++)
			{
				DefArith da = this[n];
				int currentLevel = da.OrderLevel;

				// The start of a level is set only when the depth goes up. Coming back down to a
				// level keeps its old start point, so a later raise can reach items from before an
				// inner bracket.
				if (currentLevel > typeLast)
				{
					// Set the start point for this level (no operator type yet)
					startLevelAt[currentLevel] = n;
					startLevelType[currentLevel] = 0;
				}
				typeLast = currentLevel;

				if (da.ArithIsOperator)
				{
					// ArithTypeMerged puts + and - together and * and / together. So only a switch
					// between the two groups counts as different: "X-Y+Z" stays flat, "X+Y*Z"
					// raises "X+".
					if (startLevelType[currentLevel] != 0
					&&  (int)da.ArithTypeMerged != startLevelType[currentLevel])
					{
						// The level does not contain same operators, from X+Y*Z, to the X, and set them all up a level
						for (int m = startLevelAt[currentLevel]; m < n; m++)
						{
							DefArith lowerDA = this[m];
							lowerDA.OrderLevel++;
							if (lowerDA.OrderLevel > levels) { levels = lowerDA.OrderLevel; }
						}
					}

					// Record the type (+-*/) of this level
					startLevelType[currentLevel] = (int)da.ArithTypeMerged;
				}
			}



			// Go through the levels from the highest but one down to zero, removing any brackets of no use
			bool removedBracket = false;
			// Goes from the deepest level but one down to zero. An area is lowered only when
			// nothing inside it needs its brackets, so an inner area that has already been lowered
			// can then be looked at again at the level below.
			for (int n = levels - 1; n >= 0; n--)
			{
				for (int m = 0; true; m++)
				{
					if (m >= Count) { break; }
					DefArith remDA = this[m];
					// Items below level n separate the areas. Only runs at level n or deeper are
					// looked at.
					if (remDA.OrderLevel < n) { continue; }

					// Find the end of the area at this level or higher
					int m_low = m;
					for (int l = m + 1; true; l++)
					{
						m_low++;
						if (m_low >= Count) { break; }
						DefArith remDA_low = this[m_low];
						if (remDA_low.OrderLevel < n) { break; }
					}
					// The scan stops one past the end of the area, or at Count, so step back to
					// the last item that is still at level n or deeper.
					m_low--;

					// For remove, we need to check that we have all the same operator, so go through looking for different ones
					int removeType = 0;
					bool foundDifferentOperatorAtLevel = false;
					for (int l = m; l <= m_low; l++)
					{
						DefArith remDAtest = this[l];
						if (remDAtest.OrderLevel == n && remDAtest.ArithIsOperator)
						{
							if (removeType != 0 && (int)remDAtest.ArithTypeMerged != removeType)
							{
								foundDifferentOperatorAtLevel = true;
								break;
							}
							removeType = (int)remDAtest.ArithTypeMerged;
						}
					}


					// We found different operators, so leave this area (increment m by 1 so the next loop is OK, unless we hit the end of list)
					if (foundDifferentOperatorAtLevel) { m = m_low; continue; }


					// If removeType is zero there is no operator at this level, so lower the whole area by one
					if (removeType == 0)
					{
						for (int l = m; l <= m_low; l++)
						{
							DefArith lowerDA = this[l];
							lowerDA.OrderLevel--;
							removedBracket = true;
						}
						m = m_low;
						continue;
					}


					// Here removeType is + - * /, so look at each area one level higher:
					// if it holds a different operator it has to stay, otherwise remove its brackets
					for (int l = m; true; l++)
					{
						if (l >= Count || l > m_low) { break; }
						DefArith lowerDA = this[l];
						// Only areas deeper than n are looked at here. Items at level n are
						// skipped one by one.
						if (lowerDA.OrderLevel <= n) { continue; }

						// Find the end of this higher area
						int l_high = l;
						while (true)
						{
							l_high++;
							if (l_high >= Count) { break; }
							if (this[l_high].OrderLevel <= n) { break; }
						}
						l_high--;

						Boolean orderLevelRaised = false;
						for (int k = l; k <= l_high; k++)
						{
							DefArith testDA = this[k];
							if (testDA.OrderLevel == n + 1
							&&  testDA.ArithIsOperator
							&&  (int)testDA.ArithTypeMerged != removeType)
							{
								orderLevelRaised = true;
								break;
							}
						}

						// The inner area has no operator of another group just above this level,
						// so merging it into level n keeps the same order of working. Example: in
						// "2*(3*4)" the inner area is lowered.
						if (!orderLevelRaised)
						{
							// Just remove the brackets
							for (int l2 = l; l2 <= l_high; l2++)
							{
								DefArith lowerDA2 = this[l2];
								lowerDA2.OrderLevel--;
								removedBracket = true;
							}
						}

						// Continue from the end of this area
						l = l_high;
					}

					// Continue the search on next round from the '(' that finished
					m = m_low;
				}
			}


			// Redo the count up and if any brackets missing, take one out of level
			if (removedBracket)
			{
				levels = 0;
				for (int n = 0; n < Count; n++)
				{
					DefArith da = this[n];
					if (da.OrderLevel > levels) { levels = da.OrderLevel; }
				}
			}


			// Return the TotalLevels found
			return levels;
		}



		// Get Entries
		// ===========

		// Get the first with an entry (for p coding in a QDF)
		public DefArithEntry GetFirstWithEntry()
		{
			// This is the first term that refers to a column. It returns null when there is none.
			if (Count > 0)
			{
				for (int n = 0; n < Count; n++)
				{
					if (this[n].ArithRefersToEntry) { return (DefArithEntry)this[n]; }
				}
			}
			return null;
		}

		// Get the Last with an entry
		public DefArithEntry GetLastWithEntry()
		{
			if (Count > 0)
			{
				for (int n = Count - 1; n >= 0; n--)
				{
					if (this[n].ArithRefersToEntry) { return (DefArithEntry)this[n]; }
				}
			}
			return null;
		}


		// Get the First and Last with a Constant
		// Get the first with a constant
		public DefArithValueConstant GetFirstWithConstant()
		{
			if (Count > 0)
			{
				for (int n = 0; n < Count; n++)
				{
					if (this[n].ArithIsConstant) { return (DefArithValueConstant)this[n]; }
				}
			}
			return null;
		}

		// Get the Last with a constant
		public DefArithValueConstant GetLastWithConstant()
		{
			if (Count > 0)
			{
				for (int n = Count - 1; n >= 0; n--)
				{
					if (this[n].ArithIsConstant) { return (DefArithValueConstant)this[n]; }
				}
			}
			return null;
		}



		// Get the First and Last with value
		// Get the first with value
		public DefArith GetFirstWithValue()
		{
			if (Count > 0)
			{
				for (int n = 0; n < Count; n++)
				{
					if (this[n].ArithRefersToEntry || this[n].ArithIsConstant) { return this[n]; }
				}
			}
			return null;
		}

		// Get the Last with value
		public DefArith GetLastWithValue()
		{
			if (Count > 0)
			{
				for (int n = Count - 1; n >= 0; n--)
				{
					if (this[n].ArithRefersToEntry || this[n].ArithIsConstant) { return this[n]; }
				}
			}
			return null;
		}



		// Info
		// ====

		// Function Make List
		// For making the list for the Listbox (just the first line, then sevrral lines later - Text)
		public string ToText()
		{
			// Below AllOK the list of parts may be incomplete, so the stored syntax is shown
			// instead.
			if (this.definitionStatus >= DefStatus.AllOK)
			{
				StringBuilder resultString = new StringBuilder();
				foreach (DefArith te in this)
				{
					resultString.Append(te.ToText());
				}
				return resultString.ToString();
			}

			// Just output the syntax if the definition is not fully resolved (less OK than none)
			return this.definitionSyntax;
		}


		// Mehthod for when just the Filter, not the case Filter + Arithmetic
		public override string ToString()
		{
			if (this.definitionStatus >= DefStatus.AllOK)
			{
				StringBuilder resultString = new StringBuilder();
				foreach (DefArith te in this)
				{
					resultString.Append(te.ToString());
				}
				return resultString.ToString();
			}

			// Just output the syntax if the definition is not fully resolved (less OK than none)
			return this.definitionSyntax;
		}


		// For creation of QDF, with replacement name
		public string ToStringQDF()
		{
			if (this.definitionStatus >= DefStatus.AllOK)
			{
				StringBuilder resultString = new StringBuilder();
				foreach (DefArith te in this)
				{
					resultString.Append(te.ToStringQDF());
				}
				return resultString.ToString();
			}

			// Just output the syntax if the definition is not fully resolved (less OK than none)
			return this.definitionSyntax;
		}


		// Mehthod for when just the Filter, not the case Filter + Arithmetic
		public string ToStringSpaced()
		{
			if (this.definitionStatus >= DefStatus.AllOK)
			{
				StringBuilder resultString = new StringBuilder();
				foreach (DefArith te in this)
				{
					resultString.Append(te.ToString());
					resultString.Append(" ");
				}
				return resultString.ToString().Trim();
			}

			// Just output the syntax if the definition is not fully resolved (less OK than none)
			return this.definitionSyntax;
		}

	} // end DefArithCollection



	// =====

	// Individual component for arithmetic - blood, urine, etc
	// So one "DefArithCollection", is a list of DefArith types
	// e.g. X, +, $N/W+200$N/BLEED, *, (, 3.2, +, 7.8, )
	// done in two classes, because of the complication of "DefArithEntry"

	// Working class, which is universal
	// (children used for constant (the numberical value) and entry (which uses the DefTest mechanism))

	// Test result data (like TestIsInteger etc)
	[DataContract]
	[XmlSerializerFormat]
	[XmlType("AT")]
	public class DefArith
	{
		[XmlAttributeAttribute]
		public DefArithTypes ArithType { get; set; }

		protected int testOrderLevel { get; set; }


		// Constructors
		// ============
		public DefArith() { }

		// Some of the types should have the data added at the constructor stage
		// These ones may be created, but do not have any additional stuff like Test or Constant
		// Function of Constructor:
		// 1: ControlPlus, ControlMinus, ControlTimes, ControlDivide, ControlOpen, or ControlClose
		// So, SimpleFunction (9 / 10), MinMax (11 / 12), and ValueEntry and ValueConstant refer to child classes not this one
		public DefArith(DefArithTypes TypeNew)
		{
			// Only the six control types are allowed here. Value and function types need the child
			// classes, which carry their data.
			if ((TypeNew != DefArithTypes.ControlPlus)
			&& (TypeNew != DefArithTypes.ControlMinus)
			&& (TypeNew != DefArithTypes.ControlTimes)
			&& (TypeNew != DefArithTypes.ControlDivide)
			&& (TypeNew != DefArithTypes.ControlOpen)
			&& (TypeNew != DefArithTypes.ControlClose)) { throw new System.ArgumentException(AllTexts.ERR_Program_Arg + " - DefArith"); }

			this.ArithType = TypeNew;
		}



		// Copy
		// ====
		public DefArith Clone()
		{
			// Clone any parts that have children
			if (this.ArithType == DefArithTypes.ValueEntry) { return ((DefArithEntry)this).Clone(); }
			if (this.ArithType == DefArithTypes.ValueConstant) { return ((DefArithValueConstant)this).Clone(); }
			return (DefArith)MemberwiseClone();
		}



		// Properties
		// ==========

		// Merged value for estimating the order levels
		public DefArithTypes ArithTypeMerged
		{
			get
			{
				// + and - are folded into one group, and * and / into the other, so that GetLevels
				// only needs to see a change of precedence.
				if (this.ArithType == DefArithTypes.ControlPlus || this.ArithType == DefArithTypes.ControlMinus) { return DefArithTypes.ControlPlus; }
				if (this.ArithType == DefArithTypes.ControlTimes || this.ArithType == DefArithTypes.ControlDivide) { return DefArithTypes.ControlTimes; }
				return this.ArithType;
			}
		}

		public int OrderLevel
		{
			get { return this.testOrderLevel; }
			set { this.testOrderLevel = value; }
		}


		// These are about the word in [] from $N/z[j] as opposed to the test thereafter $N/z[j]<10
		public bool ArithIsFunction { get { return (this.ArithIsSimpleFunction || this.ArithIsMinMax); } }
		public bool ArithIsSimpleFunction
		{
			get
			{
				if (this.ArithType == DefArithTypes.SimpleFunctionSqr
				|| this.ArithType == DefArithTypes.SimpleFunctionSqrt)
				{
					return true;
				}
				return false;
			}
		}
		public bool ArithIsMinMax
		{
			get
			{
				if (this.ArithType == DefArithTypes.MinMaxFunctionMax
				|| this.ArithType == DefArithTypes.MinMaxFunctionMin)
				{
					return true;
				}
				return false;
			}
		}


		// These ones test the control part of the DefArith's that lack the sub-parts
		public bool ArithIsOperator
		{
			get
			{
				if (this.ArithType == DefArithTypes.ControlPlus
				|| this.ArithType == DefArithTypes.ControlMinus
				|| this.ArithType == DefArithTypes.ControlTimes
				|| this.ArithType == DefArithTypes.ControlDivide)
				{
					return true;
				}
				return false;
			}
		}

		public bool ArithIsOpen
		{
			get
			{
				if (this.ArithType == DefArithTypes.ControlOpen) { return true; }
				return false;
			}
		}

		public bool ArithIsClose
		{
			get
			{
				if (this.ArithType == DefArithTypes.ControlClose) { return true; }
				return false;
			}
		}


		// These ones test the Value part in the children
		public bool ArithRefersToEntry { get { return (this.ArithType == DefArithTypes.ValueEntry); } }
		public bool ArithIsConstant { get { return (this.ArithType == DefArithTypes.ValueConstant); } }
		public bool ArithIsValue { get { return (this.ArithType == DefArithTypes.ValueEntry || this.ArithType == DefArithTypes.ValueConstant); } }



		// Info
		// ====

		// Function make text to show in Listbox:
		public virtual string ToText()
		{
			switch (this.ArithType)
			{
				case DefArithTypes.ControlPlus: return AllTexts.CON_Arithmetic_Plus;
				case DefArithTypes.ControlMinus: return AllTexts.CON_Arithmetic_Minus;
				case DefArithTypes.ControlTimes: return AllTexts.CON_Arithmetic_Times;
				case DefArithTypes.ControlDivide: return AllTexts.CON_Arithmetic_Divide;
				case DefArithTypes.ControlClose: return AllTexts.CON_Filter_Close;
				case DefArithTypes.ControlOpen: return AllTexts.CON_Filter_Open;
			}

			return AllTexts.CON_Definition_Faulty;
		}


		// To string just for control
		public override string ToString()
		{
			switch (this.ArithType)
			{
				case DefArithTypes.ControlClose: return ")";
				case DefArithTypes.ControlDivide: return "/";
				case DefArithTypes.ControlMinus: return "-";
				case DefArithTypes.ControlOpen: return "(";
				case DefArithTypes.ControlPlus: return "+";
				case DefArithTypes.ControlTimes: return "*";
			}
			return "?";
		}


		// For QDF creation
		public virtual string ToStringQDF()
		{
			return ToString();
		}

	} // end DefArith




	// =====

	// DefArith's that lack the value (used for control parts) use the universal class.
	// This one is needed for the constant values like '1.3' in (X+'1.3')*Y


	// Test result data (like TestIsInteger etc)
	[DataContract]
	[XmlSerializerFormat]
	[XmlType("ATC")]
	public class DefArithValueConstant : DefArith
	{
		[XmlAttributeAttribute]
		public MRdouble ArithConstant { get; set; }


		public DefArithValueConstant() { }


		// Constructor for value constant
		public DefArithValueConstant(MRdouble ConstantNew)
		{
			this.ArithConstant = ConstantNew;
			this.ArithType = DefArithTypes.ValueConstant;
		}



		// Copy (needed for this class, because of memory copying properties)
		// Create a clone, and then copy in any extra bits
		public DefArithValueConstant Clone()
		{
			return (DefArithValueConstant)MemberwiseClone();
		}



		// How many d.p for this constant (otherwise zero - not applicable)
		public int HowManyDecimalPlaces()
		{
			return this.ArithConstant.HowManyDecimalPlaces();
		}


		// Info
		// ====

		// Function make text to show in Listbox:
		public override string ToText()
		{
			return this.ArithConstant.ToSyntax();
		}


		// Mehthod for when just the Test, not the case Test + Arithmetic.
		// I do not expect this to be used, because it does not have much of a standalone use
		public override string ToString()
		{
			// Any other ArithType on this class shows "?".
			if (this.ArithType == DefArithTypes.ValueConstant) { return this.ArithConstant.ToSyntax(); }
			return "?";
		}


		// For QDF creation (just the same as ToString.  We need the double from the ToSyntax() function though
		public override string ToStringQDF()
		{
			return ToString();
		}

	} // end DefArithValueConstant



#endregion Arithmetic classes

}
