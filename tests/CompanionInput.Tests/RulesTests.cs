/*
 * Unit tests, run by xUnit, for two layers of the input library. The first class sends raw
 * card-column records through their byte forms and text and back. It also checks the numeric
 * limits of fixed-width fields, signed values written into blank fields, and how a data log rolls
 * up item levels. The second class builds a small questionnaire in its constructor, checks its
 * definitions and makes one input record. Each test then writes answers into that record, reruns
 * the record check, and reads back what the engine worked out for filters and variables, or checks
 * single answers against their question.
 */
using System;
using System.Data;
using System.Text;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    /// <summary>
    /// The rules of raw records and of the data log that reading and writing data rest on.
    /// </summary>
    public class RecordRulesTests
    {
        /// <summary>
        /// Columns with one, several and all twelve punches, and an empty one.
        /// </summary>
        private static readonly short[] MultiPunchRecord =
        {
            0x801, 0xFFF, 0x000, 0x2A5, 0x40C, RawDataConvert.CharToBinaryColumn('Q'), 0x003
        };

        /// <summary>
        /// Each form encodes the same record to its bytes and decodes it back, so a punch lost or
        /// moved in either direction makes the arrays differ.
        /// </summary>
        [Theory]
        [InlineData("CBA")]
        [InlineData("CBE")]
        [InlineData("CSI")]
        public void ColumnBinaryGoesToItsBytesAndBackUnchanged(string strForm)
        {
            short[] asBack = strForm switch
            {
                "CBA" => RawDataConvert.CBAtoBinary(RawDataConvert.BinarytoCBA(MultiPunchRecord)),
                "CBE" => RawDataConvert.CBEtoBinary(RawDataConvert.BinarytoCBE(MultiPunchRecord)),
                _ => RawDataConvert.CSItoBinary(RawDataConvert.BinarytoCSI(MultiPunchRecord)),
            };

            // Assert.Equal on arrays compares element by element, so the count and order of
            // columns must match as well as the punches.
            Assert.Equal(MultiPunchRecord, asBack);
        }

        [Fact]
        public void TextOfTheCardCodeGoesToBinaryAndBackUnchanged()
        {
            // The text mixes digits, letters, blanks, each listed special character and the cent
            // and not signs, so every one of them must map to a column code and back to itself.
            const string strRecord = "0042 JOHN-SMITH &/.<(+|!$*);,%_>?:#@'=\" \u00A2\u00AC XYZ";

            Assert.Equal(strRecord, RawDataConvert.BinaryToString(RawDataConvert.StringToBinary(strRecord)));
        }

        [Theory]
        [InlineData(2, -9L, 99L)]
        [InlineData(19, -999999999999999999L, long.MaxValue)]
        public void ValueWiderThanItsFieldIsRefusedAndNothingWritten(int width, long lMinExpected, long lMaxExpected)
        {
            // The limits leave one column for a minus sign: width 2 gives -9 to 99. At width 19
            // nineteen nines no longer fit in a long, so the maximum is capped at long.MaxValue
            // while the minimum keeps eighteen nines.
            RawDataConvert.MaxValueForWidth(width, out long lMin, out long lMax);
            Assert.Equal((lMinExpected, lMaxExpected), (lMin, lMax));

            StringBuilder sbRecord = new StringBuilder(new string(' ', width));
            // Writing both limits must succeed; the second write overwrites the first, and the
            // text left is the baseline that the refused writes must not change.
            RawDataConvert.PutValueToSB(sbRecord, 0, width, lMax);
            RawDataConvert.PutValueToSB(sbRecord, 0, width, lMin);
            string strWritten = sbRecord.ToString();

            Assert.ThrowsAny<ArgumentException>(() => RawDataConvert.PutValueToSB(sbRecord, 0, width, lMin - 1));
            // At width 19 lMax is long.MaxValue and lMax + 1 would wrap to long.MinValue, so the
            // upper check runs only where it can be expressed.
            if (lMax < long.MaxValue)
            {
                Assert.ThrowsAny<ArgumentException>(() => RawDataConvert.PutValueToSB(sbRecord, 0, width, lMax + 1));
            }
            // A refused value must leave the field exactly as it was, not partly written.
            Assert.Equal(strWritten, sbRecord.ToString());
        }

        [Fact]
        public void NegativeValueInABlankFieldReadsBackAndTheFieldIsNoLongerBlank()
        {
            // The field under test starts at 1 and is 3 wide; position 0 stays blank throughout.
            StringBuilder sbRecord = new StringBuilder("    ");
            Assert.True(RawDataConvert.IsBlankSB(sbRecord, 0, 4));
            Assert.Equal(DataValueTypes.Blank, RawDataConvert.GetValueFromString(sbRecord.ToString(), 1, 3, out long _));

            RawDataConvert.PutValueToSB(sbRecord, 1, 3, -5L);
            // -5 in three columns becomes a minus sign followed by zero-padded digits, "-05", and
            // the leading blank is untouched.
            Assert.Equal(" -05", sbRecord.ToString());
            Assert.False(RawDataConvert.IsBlankSB(sbRecord, 0, 4));
            Assert.Equal(DataValueTypes.Good, RawDataConvert.GetValueFromString(sbRecord.ToString(), 1, 3, out long lText));
            Assert.Equal(-5L, lText);

            // A new short array is all zero, meaning no punches in any column, which the binary
            // form counts as blank.
            short[] asRecord = new short[4];
            Assert.True(RawDataConvert.IsBlankBinary(asRecord, 0, 4));
            RawDataConvert.PutValueToBinary(asRecord, 1, 3, -5L);
            Assert.False(RawDataConvert.IsBlankBinary(asRecord, 0, 4));
            Assert.Equal(DataValueTypes.Good, RawDataConvert.GetValueFromBinary(asRecord, 1, 3, out long lBinary));
            Assert.Equal(-5L, lBinary);
        }

        [Fact]
        public void DataLogKeepsTheHighestLevelAdded()
        {
            DataLog dlLog = new DataLog("Test", "Levels", 10);

            // Items come in mixed order, warning then error then information, so the level cannot
            // simply follow the last item: the information item added after the error must not
            // lower it.
            dlLog.AddItem(DataLogItemTypes.WarningRecordLocked, "1");
            dlLog.AddItem(DataLogItemTypes.ErrorFaulty, "2");
            dlLog.AddItem(DataLogItemTypes.InformationRowUnused, "3");
            Assert.Equal(DataLogLevels.Error, dlLog.DataLogLevel);

            // An abort item raises the level again, above error.
            dlLog.AddItem(DataLogItemTypes.AbortProjectChanged, "4");
            Assert.Equal(DataLogLevels.Abort, dlLog.DataLogLevel);
        }
    }

    /// <summary>
    /// Filters, variable arithmetic and answer checks worked out by the input engine, on a
    /// questionnaire built in code: Q1 and Q2 (integer, 0 to 500), PET (single: Dog, Cat, Fish,
    /// None), NAME (character, 5 wide), then filters and integer variables on them.
    /// </summary>
    public class DefinitionRulesTests
    {
        private readonly ProjectDetailsPortable pdp;
        private readonly DataEditChecks dec;
        private readonly InputRecordBlock irb;
        private readonly InputRecordInfo iri;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from a freshly built
        /// questionnaire and a blank record, and changes such as BlankAllowed below do not carry
        /// over between tests.
        /// </summary>
        public DefinitionRulesTests()
        {
            // Entries are added in this order because a definition may only refer to earlier
            // entries, as the refusal test below shows; filters and variables therefore follow the
            // questions they use.
            pdp = new ProjectDetailsPortable();
            pdp.AddEntry(MakeInteger("Q1"), true);
            pdp.AddEntry(MakeInteger("Q2"), true);

            QuestionEntry qePet = new QuestionEntry { Name = "PET", Text = "Which pet?", AnswerType = AnswerType.Single, DataWidth = 1 };
            qePet.ResponseListMake();
            foreach (string strText in new[] { "Dog", "Cat", "Fish", "None" })
            {
                qePet.ResponseList.Add(new QuestionResponse { Text = strText });
            }
            qePet.AllocateResponseNumbers();
            pdp.AddEntry(qePet, true);

            pdp.AddEntry(new QuestionEntry { Name = "NAME", Text = "Name?", AnswerType = AnswerType.Character, DataWidth = 5 }, true);

            pdp.AddEntry(new FilterEntry { Name = "FMIX", Text = "Big, no dog or cat", DefinitionTestSyntax = "($Q1/>10 or $Q2/>10) and not($PET/1 or $PET/2)" }, true);
            pdp.AddEntry(new FilterEntry { Name = "FRANGE", Text = "Two to five", DefinitionTestSyntax = "$Q1/2..5" }, true);
            pdp.AddEntry(new FilterEntry { Name = "FBLANK", Text = "No number", DefinitionTestSyntax = "$Q1/b" }, true);

            pdp.AddEntry(MakeArith("VLEFT", "$Q1+$Q2*2", false), true);
            pdp.AddEntry(MakeArith("VBRACKET", "$Q1+($Q2*2)", false), true);
            pdp.AddEntry(MakeArith("VZERO", "$Q1+$Q2*2", true), true);
            pdp.AddEntry(MakeArith("VDIV", "$Q1/$Q2", false), true);

            // As the interview screen does once the package is read.
            Assert.True(CheckDefinitionsClass.CheckBuildDefsAll(new EntryLog(null, null), pdp));
            // The edit checks are made only after the definitions pass, from the project's
            // RejectUnallocated setting.
            dec = DataGeneral.DataEditChecksNormal(pdp.RejectUnallocated);

            InputWindowOptions iwo = new InputWindowOptions(new InputFileOptions(DataInputType.CAPI), true);
            iwo.Isd = DataStartup.SetStartupInfo("tester");
            // The record block holds ColumnsInData, which maps each entry's index to its slot in
            // the input record; the helpers below rely on it.
            irb = new InputRecordBlock(pdp, new DataLog("Test", "Loaded", 1000), iwo);

            DataRecordBlock drb = new DataRecordBlock(pdp) { dlLog = new DataLog("Test", "Data", 100) };
            drb.MakeDataSet();
            DataLog dlLog = new DataLog("Test", "NewRecord", 100);
            DataRow drNew = drb.MakeDataRow(new object[] { 0, 1L, 0 }, dlLog);
            drb.DataTable.Rows.Add(drNew);
            // The row is added to the table before it becomes an input record; every test works on
            // this one record, at index 0.
            iri = drb.DataRowToInputRecordInfo(drNew, 0, dlLog, true);
        }

        private static QuestionEntry MakeInteger(string strName)
        {
            // Integers are 3 wide and valid from 0 to 500, which covers every answer the tests
            // give.
            return new QuestionEntry
            {
                Name = strName, Text = strName, AnswerType = AnswerType.Integer, DataWidth = 3,
                ValidRangeLow = "0", ValidRangeHigh = "500"
            };
        }

        private static VariableEntry MakeArith(string strName, string strSyntax, bool undefinedAsZero)
        {
            // UndefinedAsZero decides whether a blank operand counts as zero or leaves the result
            // blank, as a test below traces.
            return new VariableEntry
            {
                Name = strName, Text = strName, AnswerType = AnswerType.Integer, DataWidth = 5,
                UndefinedAsZero = undefinedAsZero, DefinitionArithSyntax = strSyntax
            };
        }

        private int IndexOf(string strName)
        {
            // EntryFindEntryBase1 counts from one, so subtracting one gives the zero-based index
            // that Entries and ColumnsInData use.
            return pdp.EntryFindEntryBase1(strName) - 1;
        }

        /// <summary>
        /// Gives the answers (null leaves one blank) and checks the record, as the screen does
        /// when moving on.
        /// </summary>
        private void AnswerAndCheck(params (string strName, object objValue)[] answers)
        {
            foreach ((string strName, object objValue) in answers)
            {
                // Each answer replaces value 0 of its entry with a manual value. The check then
                // runs over the whole record, so filters and variables are worked out again from
                // the new answers.
                iri.IeiDataValues[irb.ColumnsInData[IndexOf(strName)]].ReplaceQuestionValue(0, InputEntryStatus.ManualValue, objValue);
            }
            irb.InputCheckSerial(0, iri, dec, new DataLog("Test", "CheckRecord", 1000));
        }

        /// <summary>
        /// The value the record holds for an entry; null when it has none.
        /// </summary>
        private object ValueOf(string strName)
        {
            InputEntryInfo iei = iri.IeiDataValues[irb.ColumnsInData[IndexOf(strName)]];
            // The null-conditional operators make a missing entry info or current value read as
            // null, which the blank-result tests rely on.
            return iei?.ievCurrent?.ObjectValue;
        }

        [Theory]
        [InlineData(20L, 0L, 3, true)]
        [InlineData(0L, 20L, 4, true)]
        [InlineData(0L, 0L, 3, false)]
        [InlineData(20L, 0L, 1, false)]
        [InlineData(20L, 0L, 2, false)]
        public void FilterWithAndOrAndNotIsTrueOnlyWhenItsDefinitionHolds(long lQ1, long lQ2, int iPet, bool expected)
        {
            // Traces: Q1 20 with pet 3 passes the first branch and avoids codes 1 and 2, giving
            // true. Q2 20 with pet 4 passes through the Q2 side. Both zero fails the bracket
            // whatever the pet. Q1 20 with pet 1 or 2 fails the not.
            AnswerAndCheck(("Q1", lQ1), ("Q2", lQ2), ("PET", iPet));

            Assert.Equal(expected, ValueOf("FMIX"));
        }

        [Fact]
        public void RangeFilterIncludesBothEdgesOnlyAndIsFalseWhenBlank()
        {
            // A range test on a blank answer gives false, not null.
            AnswerAndCheck(("Q1", null));
            Assert.Equal(false, ValueOf("FRANGE"));

            // The same record is reused and each pass replaces Q1; 1 and 6 sit just outside 2..5,
            // so the results show both edges are inclusive.
            foreach ((long lQ1, bool expected) in new[] { (1L, false), (2L, true), (5L, true), (6L, false) })
            {
                AnswerAndCheck(("Q1", lQ1));
                Assert.Equal(expected, ValueOf("FRANGE"));
            }
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData(7L, false)]
        public void BlankTestIsTrueOnlyWhenTheAnswerIsBlank(long? lQ1, bool expected)
        {
            // A null long? passes through as a blank answer.
            AnswerAndCheck(("Q1", lQ1));

            Assert.Equal(expected, ValueOf("FBLANK"));
        }

        [Theory]
        [InlineData(true, "$T/1", true)]
        [InlineData(true, "$Q2/1", false)]
        [InlineData(false, "$T+1", true)]
        [InlineData(false, "$Q2+1", false)]
        public void DefinitionReferringToItselfOrALaterEntryIsRefused(bool isFilter, string strSyntax, bool isSelf)
        {
            // A separate project places T between Q1 and Q2, so "$T" refers to itself and "$Q2" to
            // a later entry, while a reference to Q1 would be allowed.
            ProjectDetailsPortable pdpRefs = new ProjectDetailsPortable();
            pdpRefs.AddEntry(MakeInteger("Q1"), true);
            Entry entry = isFilter
                ? new FilterEntry { Name = "T", Text = "T", DefinitionTestSyntax = strSyntax }
                : MakeArith("T", strSyntax, false);
            pdpRefs.AddEntry(entry, true);
            pdpRefs.AddEntry(MakeInteger("Q2"), true);
            EntryLog el = new EntryLog(null, null);

            Assert.False(CheckDefinitionsClass.CheckBuildDefsAll(el, pdpRefs));

            // Assert.Single also proves that exactly one fault is logged.
            EntryLog.EntryLogFault elf = Assert.Single(el.EntryLogFaults);
            Assert.Equal(isSelf ? AllTexts.ERR_Logic_Self : AllTexts.ERR_Logic_After, elf.Problem);
            if (isFilter)
            {
                // A refused definition is marked faulty and its built list is left empty, so
                // nothing is evaluated from it.
                Assert.Equal(DefStatus.Faulty, ((FilterEntry)entry).dtc.DefinitionStatus);
                Assert.Empty(((FilterEntry)entry).dtc);
            }
            else
            {
                Assert.Equal(DefStatus.Faulty, ((VariableEntry)entry).dac.DefinitionStatus);
                Assert.Empty(((VariableEntry)entry).dac);
            }
        }

        [Fact]
        public void ArithmeticWorksLeftToRightWithBracketsFirst()
        {
            AnswerAndCheck(("Q1", 3L), ("Q2", 4L));

            // No precedence between operators, as the record checks say: (3 + 4) * 2.
            Assert.Equal(14L, ValueOf("VLEFT"));
            // Brackets are worked first: 3 + (4 * 2) = 11.
            Assert.Equal(11L, ValueOf("VBRACKET"));
        }

        [Fact]
        public void BlankOperandLeavesTheVariableBlankUnlessUndefinedCountsAsZero()
        {
            AnswerAndCheck(("Q1", null), ("Q2", 4L));

            Assert.Null(ValueOf("VLEFT"));
            // VZERO has the same syntax as VLEFT but counts the blank Q1 as 0: (0 + 4) * 2 = 8.
            Assert.Equal(8L, ValueOf("VZERO"));
        }

        [Theory]
        [InlineData(5L, 2L, 3L)]
        [InlineData(5L, 0L, null)]
        public void DivisionRoundsToTheNearestWholeNumberAndByZeroLeavesItBlank(long lQ1, long lQ2, long? expected)
        {
            AnswerAndCheck(("Q1", lQ1), ("Q2", lQ2));

            // 5 / 2 = 2.5 gives 3, while dividing by 0 gives no value. The cast unboxes a stored
            // long or passes null through.
            Assert.Equal(expected, (long?)ValueOf("VDIV"));
        }

        [Theory]
        [InlineData(false, DataLogItemTypes.ErrorEmpty)]
        [InlineData(true, DataLogItemTypes.None)]
        public void EmptyAnswerIsRefusedUnlessBlankIsAllowed(bool blankAllowed, DataLogItemTypes expected)
        {
            QuestionEntry qeName = (QuestionEntry)pdp.Entries[IndexOf("NAME")];
            // This changes only this instance's project, since each test gets its own.
            qeName.BlankAllowed = blankAllowed;
            // The record check and the window entry are set up by hand, as the screen would set
            // them, with a null manual value as the new answer.
            InputRecordCheck irc = new InputRecordCheck(0, dec, iri, new DataLog("Test", "NAME", 1000));
            irc.irct = new InputRecordCheck.InputRecordCheckThis(qeName, iri.IeiDataValues[irb.ColumnsInData[IndexOf("NAME")]]);
            InputWindowEntry iwe = new InputWindowEntry
            {
                Irb = irb, Irc = irc, Entry = qeName, Qve = qeName, IndexEntry = IndexOf("NAME"),
                IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, null),
            };

            iwe.CheckNewValue(InputWhenChecking.Changed);

            // Dlit holds the item type that CheckNewValue found; None means the answer was
            // accepted.
            Assert.Equal(expected, iwe.Dlit);
        }

        [Fact]
        public void CharacterAnswerLongerThanItsFieldIsRefused()
        {
            QuestionEntry qeName = (QuestionEntry)pdp.Entries[IndexOf("NAME")];

            // Five characters fill the 5-wide field exactly, and six are one too many.
            Assert.Equal(DataLogItemTypes.None, qeName.IsValidValue("JONES"));
            Assert.Equal(DataLogItemTypes.ErrorTooManyCharacters, qeName.IsValidValue("JONESY"));
        }
    }
}
