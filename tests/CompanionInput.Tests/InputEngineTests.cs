/*
 * Builds a four-entry questionnaire and one new record with serial 1234, as the interview screen
 * holds them, then drives the input engine. It covers an entry check on AGE, the filter on
 * PETNAME, carry-forward of PET's answer text and the header of a new data file. xUnit makes a new
 * instance for each test, so every test starts from an unanswered record and fresh objects from
 * the constructor.
 */
using System;
using System.Data;
using System.IO;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    /// <summary>
    /// The input engine on a small questionnaire built in code: AGE (integer, 18 to 65), PET
    /// (single: 1 Dog, 2 None), the filter HASPET ($PET/1) and PETNAME (character, asked only when
    /// HASPET is true, its text carrying PET's answer forward).
    /// </summary>
    public class InputEngineTests
    {
        private readonly ProjectDetailsPortable pdp;
        private readonly DataEditChecks dec;
        private readonly DataRecordBlock drb;
        private readonly InputRecordBlock irb;
        private readonly InputRecordInfo iri;

        public InputEngineTests()
        {
            pdp = new ProjectDetailsPortable();
            pdp.strStudyName = "PetStudy";

            QuestionEntry qeAge = new QuestionEntry { Name = "AGE", Text = "How old are you?", AnswerType = AnswerType.Integer };
            qeAge.DataWidth = 2;
            qeAge.ValidRangeLow = "18";
            qeAge.ValidRangeHigh = "65";
            pdp.Entries.Add(qeAge);

            QuestionEntry qePet = new QuestionEntry { Name = "PET", Text = "Which pet do you have?", AnswerType = AnswerType.Single };
            qePet.DataWidth = 1;
            qePet.ResponseListMake();
            qePet.ResponseList.Add(new QuestionResponse { Text = "Dog" });
            qePet.ResponseList.Add(new QuestionResponse { Text = "None" });
            // Responses get numbers in order, Dog 1 and None 2, so "$PET/1" holds only when the
            // answer is Dog.
            qePet.AllocateResponseNumbers();
            pdp.Entries.Add(qePet);

            FilterEntry feHasPet = new FilterEntry { Name = "HASPET", Text = "Has a pet", DefinitionTestSyntax = "$PET/1" };
            pdp.Entries.Add(feHasPet);

            // CarryForwardText replaces [PET] in this text with PET's answer text.
            QuestionEntry qePetName = new QuestionEntry { Name = "PETNAME", Text = "What is the name of your [PET]?", AnswerType = AnswerType.Character };
            qePetName.DataWidth = 20;
            qePetName.Instruct = new TextColourBlock("Ask about the [PET] only", null);
            qePetName.FiltersApplied = new FiltersAppliedBlock();
            qePetName.FiltersApplied.BaseList.Add(new BaseFilter(FilterTypes.WholeEntry, "HASPET"));
            pdp.Entries.Add(qePetName);

            // As the interview screen does once the package is read.
            CheckDefinitionsClass.CheckBuildDefsAll(new EntryLog(null, null), pdp);
            // The edit checks come from the project's RejectUnallocated setting, and every check
            // below uses them.
            dec = DataGeneral.DataEditChecksNormal(pdp.RejectUnallocated);

            InputWindowOptions iwo = new InputWindowOptions(new InputFileOptions(DataInputType.CAPI), true);
            iwo.Isd = DataStartup.SetStartupInfo("tester");
            irb = new InputRecordBlock(pdp, new DataLog("Test", "Loaded", 1000), iwo);

            drb = new DataRecordBlock(pdp);
            drb.dlLog = new DataLog("Test", "Data", 100);
            drb.MakeDataSet();
            DataLog dlLog = new DataLog("Test", "NewRecord", 100);
            // The serial 1234 goes in as the second value; the record is then turned into iri,
            // whose per-entry values the tests change and check.
            DataRow drNew = drb.MakeDataRow(new object[] { 0, 1234L, 0 }, dlLog);
            drb.DataTable.Rows.Add(drNew);
            iri = drb.DataRowToInputRecordInfo(drNew, 0, dlLog, true);
        }

        private int IndexOf(string strName)
        {
            // EntryFindEntryBase1 gives a position counted from 1, so AGE, the first entry, gives
            // 1 and index 0 into Entries.
            return pdp.EntryFindEntryBase1(strName) - 1;
        }

        /// <summary>
        /// The check context the interview screen makes for an entry.
        /// </summary>
        private InputRecordCheck MakeCheck(string strName)
        {
            int indexEntry = IndexOf(strName);
            InputRecordCheck irc = new InputRecordCheck(0, dec, iri, new DataLog("Test", strName, 1000));
            // ColumnsInData maps the entry's index to its column, which picks that entry's value
            // out of the record.
            irc.irct = new InputRecordCheck.InputRecordCheckThis(pdp.Entries[indexEntry], iri.IeiDataValues[irb.ColumnsInData[indexEntry]]);
            return irc;
        }

        /// <summary>
        /// Gives an answer and checks the record again, as the screen does when moving on.
        /// </summary>
        private void Answer(string strName, object objValue)
        {
            InputEntryInfo iei = iri.IeiDataValues[irb.ColumnsInData[IndexOf(strName)]];
            // The answer is set as a manual value at place 0, and the whole record is checked
            // again so that the filters see the new answer.
            iei.ReplaceQuestionValue(0, InputEntryStatus.ManualValue, objValue);
            irb.InputCheckSerial(0, iri, dec, new DataLog("Test", "CheckRecord", 1000));
        }

        [Fact]
        public void AnswerInRangeIsAcceptedAndOneOutsideIsRefused()
        {
            irb.InputCheckSerial(0, iri, dec, new DataLog("Test", "CheckRecord", 1000));
            QuestionEntry qeAge = (QuestionEntry)pdp.Entries[IndexOf("AGE")];
            InputWindowEntry iwe = new InputWindowEntry
            {
                Irb = irb,
                Irc = MakeCheck("AGE"),
                Entry = qeAge,
                Qve = qeAge,
                IndexEntry = IndexOf("AGE"),
            };

            // 40 lies within 18 to 65, so no fault type is set and nothing is logged.
            iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, 40L);
            iwe.CheckNewValue(InputWhenChecking.Changed);
            Assert.Equal(DataLogItemTypes.None, iwe.Dlit);
            Assert.False(iwe.Irc.dlLog.HasContents);

            // 70 is above 65, so the fault type is ErrorValueOutOfRange, its text is the one
            // AllTexts holds, and the single log item points at AGE itself.
            iwe.IevNew = new InputEntryValue(0, InputEntryStatus.ManualValue, 70L);
            iwe.CheckNewValue(InputWhenChecking.Changed);
            Assert.Equal(DataLogItemTypes.ErrorValueOutOfRange, iwe.Dlit);
            Assert.Equal(AllTexts.ERR_Data_ValueRange, iwe.GetItemTypeText());
            DataLogItem dli = Assert.Single(iwe.Irc.dlLog.DataLogItems);
            Assert.Same(qeAge, dli.EntryAtFault);
        }

        [Fact]
        public void QuestionWhoseFilterIsFalseIsSkipped()
        {
            // Answer 2 (None) makes HASPET false, so PETNAME is filtered out; answering 1 (Dog)
            // makes it asked.
            Answer("PET", 2);
            Assert.True(irb.IsFiltered(MakeCheck("PETNAME")));

            Answer("PET", 1);
            Assert.False(irb.IsFiltered(MakeCheck("PETNAME")));
        }

        [Fact]
        public void CarryForwardShowsTheEarlierAnswer()
        {
            Answer("PET", 1);
            QuestionEntry qePetName = (QuestionEntry)pdp.Entries[IndexOf("PETNAME")];
            // CarryForwardText takes the entry's position counted from 1, so the index from
            // IndexOf is raised by one.
            int indexBase1 = IndexOf("PETNAME") + 1;

            // With PET answered 1, [PET] becomes the response text Dog in both the question and
            // its instruction.
            Assert.Equal("What is the name of your Dog?", irb.CarryForwardText(iri, indexBase1, qePetName.Text));
            Assert.Equal("Ask about the Dog only", irb.CarryForwardText(iri, indexBase1, qePetName.Instruct.Text));
        }

        [Fact]
        public void CreateNewDataFileWritesTheHeaderLine()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "InputEngineTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            try
            {
                // The new data file is made in the project folder, here the temporary one.
                pdp.ProjectDirectory = strFolder;
                InputWindowOptions iwo = new InputWindowOptions(new InputFileOptions(DataInputType.CAPI), true);
                iwo.Isd = DataStartup.SetStartupInfo("tester");
                DataRecordBlock drbFile = new DataRecordBlock(pdp);
                drbFile.dlLog = new DataLog("Test", "Data", 100);
                drbFile.MakeDataSet();
                StartUpInputDetails suid = new StartUpInputDetails { Pdp = pdp, Iwo = iwo, Drb = drbFile };

                InputStartNew.CreateNewDataFile(suid);
                // FinishOffCSV must run before the file is read back.
                HandleSpread.FinishOffCSV(suid.Drb.sfd);

                // The name is the study, the user and the startup time in yyyyMMdd_HHmmss form,
                // joined by underscores and ending in .csv.
                string strExpected = Path.Combine(strFolder,
                    "PetStudy_tester_" + iwo.Isd.DtAtStartup.ToString("yyyyMMdd_HHmmss") + ".csv");
                Assert.Equal(strExpected, suid.Drb.sfd.StrFullFileName);
                string[] lines = File.ReadAllLines(strExpected);
                Assert.Single(lines);
                // The header has the serial caption and then only the three questions: the filter
                // HASPET gets no column.
                Assert.Equal(AllTexts.CON_Serial_Show + ",AGE,PET,PETNAME", lines[0]);
            }
            finally
            {
                // The folder is deleted even if an assert fails.
                Directory.Delete(strFolder, true);
            }
        }
    }
}
