/*
 * Two xUnit facts test the questionnaire model without a device. The first builds a
 * ProjectDetailsPortable with one QuestionEntry for each AnswerType value, plus a variable, a
 * filter and a program entry. It serializes the graph into a zip entry held in a MemoryStream,
 * deserializes it from that same stream, and compares the two graphs field by field, first in
 * entry order and then by name. The second fact feeds hand-built DefTestCollection token sequences
 * to TidyUpDefinition and GetLevels and checks the bracket tokens they leave. The two facts share
 * no state.
 */
using System.IO.Compression;
using System.Xml.Serialization;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    public class DefinitionModelTests
    {
        // A questionnaire with a question of every answer type, a variable, a filter and a program
        // entry, written into a package's ProjectMain.xml and read back as PackageHandling reads it.
        [Fact]
        public void QuestionnaireComesBackTheSameThroughProjectMainXml()
        {
            // pdpOut is the reference graph; every later assertion compares the read-back copy
            // against it, so anything set here is what the round trip must keep.
            ProjectDetailsPortable pdpOut = new ProjectDetailsPortable();
            // Each question takes two columns, so locations run 1, 3, 5 and so on; ColumnCSV
            // reuses the same number.
            int iLocation = 1;
            // Enum.GetValues yields each declared AnswerType once, in ascending numeric order, so
            // a new enum member adds a question here without further edits. Names are built from
            // the member names, and later lines refer to them as QSingle, QInteger and QCharacter.
            foreach (AnswerType at in Enum.GetValues<AnswerType>())
            {
                // BlankAllowed is true only for Date, so both values of the flag pass through the
                // serializer.
                QuestionEntry qe = new QuestionEntry
                {
                    Name = "Q" + at, Text = "Question " + at, AnswerType = at, DataLocation = iLocation,
                    DataWidth = 2, ColumnCSV = iLocation, BlankAllowed = at == AnswerType.Date, MoveOnFull = true,
                    Instruct = new TextColourBlock("Read out " + at, "FF0000FF"),
                    EntryGroupCollection = new EntryGroupCollection { new EntryGroup("G" + at) }
                };
                // The step of 2 matches DataWidth 2, so question fields do not overlap.
                iLocation += 2;
                if (at == AnswerType.Single || at == AnswerType.Multi)
                {
                    // The list is made before the Adds because they go through qe.ResponseList.
                    // The three responses carry a score, a close routing and a reject flag, one
                    // each, so those per-response fields are all exercised.
                    qe.ResponseListMake();
                    qe.ResponseList.Add(new QuestionResponse { Text = "Yes", Score = 1.5 });
                    qe.ResponseList.Add(new QuestionResponse { Text = "No", RoutingAfter = new RoutingAfterBlock(RoutingTypes.Close, null) });
                    qe.ResponseList.Add(new QuestionResponse { Text = "No answer", RejectSupplemental = true });
                    // Numbers and keys are allocated only after all three responses are in, so the
                    // compared ResponseNumber and InputKey values are the ones the model assigns
                    // itself.
                    qe.AllocateResponseNumbers();
                    qe.AllocateResponseKeys(false);
                    // Multi gets 3 repeats and individual locations while Single gets 1 and none,
                    // so each setting appears with two different values.
                    qe.DataRepeats = at == AnswerType.Multi ? 3 : 1;
                    qe.IndividualLocations = at == AnswerType.Multi;
                    qe.RandomizeResponses = true;
                    // The same random name is given to the RandomBegin program entry below.
                    qe.StrRandomName = "ZZZRAN1";
                }
                if (at == AnswerType.Integer || at == AnswerType.Float)
                {
                    // Ranges are held as strings, and they are compared as strings after the round
                    // trip.
                    qe.ValidRangeLow = "1";
                    qe.ValidRangeHigh = "50";
                    qe.DecimalPlaces = at == AnswerType.Float ? 1 : 0;
                    // The target "QSingle" is the name the loop builds for AnswerType.Single.
                    qe.RoutingAfter = new RoutingAfterBlock(RoutingTypes.Question, "QSingle");
                    qe.EntryPreSelect = new EntryPreSelectBlock("QSingle", true, false);
                }
                if (at == AnswerType.Verbatim)
                {
                    // Points at the question that the loop names from AnswerType.Character.
                    qe.strCodeToEntryName = "QCharacter";
                    qe.AdditionalTextList = new AdditionalTextCollection { new AdditionalText(AdditionalTexts.DataEntry, "Probe fully") };
                    qe.FiltersApplied = new FiltersAppliedBlock { BaseText = "All who said yes" };
                    // The base filter refers to "F1", the FilterEntry added after the loop.
                    qe.FiltersApplied.AddBase(new BaseFilter(FilterTypes.WholeEntry, "F1"));
                }
                if (at == AnswerType.None)
                {
                    qe.strPictureFullPath = "pictures/logo.png";
                    qe.strProcessRecord = "run.bat";
                }
                // Entries are appended in loop order; the final check reads the program entry by
                // position and so depends on this order.
                pdpOut.AddEntry(qe, true);
            }
            VariableEntry ve = new VariableEntry
            {
                Name = "V1", Text = "Count plus one", AnswerType = AnswerType.Integer, StoreInData = true,
                DataLocation = 40, DataWidth = 3, UndefinedAsZero = true, DefinitionArithSyntax = "QInteger + 1"
            };
            pdpOut.AddEntry(ve, true);
            FilterEntry fe = new FilterEntry
            {
                Name = "F1", Text = "More than two", FilterEntryType = FilterEntryTypes.Hold, StoreInData = true,
                DataLocation = 45, DataLocationPlacement = DataLocationPlacements.End, DefinitionTestSyntax = "$QInteger/>2"
            };
            pdpOut.AddEntry(fe, true);
            ProgramEntry pe = new ProgramEntry { Name = "R1", RandomName = "ZZZRAN1", RandomSeed = 7 };
            pe.ProgramEntryType = ProgramEntryTypes.RandomBegin;
            pdpOut.AddEntry(pe, true);

            // The stream is not disposed here: the writing archive is opened with leaveOpen true,
            // so msPackage stays usable after that archive is disposed and can be rewound for
            // reading.
            MemoryStream msPackage = new MemoryStream();
            // Stacked usings dispose the inner writer first, so the entry is flushed and closed
            // before the archive writes its directory; reversing them would leave the entry
            // incomplete.
            using (ZipArchive archive = new ZipArchive(msPackage, ZipArchiveMode.Create, true))
            using (StreamWriter streamWriter = new StreamWriter(archive.CreateEntry("ProjectMain.xml").Open()))
            {
                // The same extra types are passed to both serializers so that whatever one writes
                // the other can map back to the same entry classes.
                new XmlSerializer(typeof(ProjectDetailsPortable), General.GetExtraTypes()).Serialize(streamWriter, pdpOut);
            }
            ProjectDetailsPortable pdpIn;
            // Rewinding is needed because writing left the position at the end of the zip.
            msPackage.Position = 0;
            // This archive is opened without leaveOpen, so disposing it also closes msPackage.
            using (ZipArchive archive = new ZipArchive(msPackage, ZipArchiveMode.Read))
            using (StreamReader streamReader = new StreamReader(archive.GetEntry("ProjectMain.xml").Open()))
            {
                pdpIn = (ProjectDetailsPortable)new XmlSerializer(typeof(ProjectDetailsPortable), General.GetExtraTypes()).Deserialize(streamReader);
            }

            // Checking the counts first keeps the indexed loop from running past the end of
            // pdpIn.Entries.
            Assert.Equal(pdpOut.Entries.Count, pdpIn.Entries.Count);
            for (int i = 0; i < pdpOut.Entries.Count; i++)
            {
                Entry eOut = pdpOut.Entries[i];
                Entry eIn = pdpIn.Entries[i];
                // Comparing runtime types catches a derived entry that comes back as a different
                // class, before any field comparison.
                Assert.Equal(eOut.GetType(), eIn.GetType());
                Assert.Equal(eOut.EntryType, eIn.EntryType);
                Assert.Equal((eOut.Name, eOut.Text, eOut.AnswerType, eOut.DataLocation, eOut.DataLocationPlacement, eOut.ColumnCSV),
                    (eIn.Name, eIn.Text, eIn.AnswerType, eIn.DataLocation, eIn.DataLocationPlacement, eIn.ColumnCSV));
                // XmlSerializer reads a list that was not there as an empty one.
                Assert.Equal((eOut.EntryGroupCollection ?? new EntryGroupCollection()).Select(eg => eg.strGroupName), eIn.EntryGroupCollection.Select(eg => eg.strGroupName));
            }

            // Each question is looked up in pdpIn by name, which relies on the "Q" + enum-name
            // names being unique.
            foreach (QuestionEntry qeOut in pdpOut.Entries.OfType<QuestionEntry>())
            {
                QuestionEntry qeIn = (QuestionEntry)pdpIn.Entries.GetEntry(qeOut.Name);
                Assert.Equal((qeOut.DataWidth, qeOut.DataRepeats, qeOut.IndividualLocations, qeOut.DecimalPlaces, qeOut.BlankAllowed, qeOut.MoveOnFull, qeOut.RandomizeResponses, qeOut.StrRandomName),
                    (qeIn.DataWidth, qeIn.DataRepeats, qeIn.IndividualLocations, qeIn.DecimalPlaces, qeIn.BlankAllowed, qeIn.MoveOnFull, qeIn.RandomizeResponses, qeIn.StrRandomName));
                // Instruct is set on every question, so no null check is needed here, unlike the
                // optional blocks below.
                Assert.Equal((qeOut.Instruct.Text, qeOut.Instruct.ARGB), (qeIn.Instruct.Text, qeIn.Instruct.ARGB));
                Assert.Equal((qeOut.ValidRangeLow, qeOut.ValidRangeHigh), (qeIn.ValidRangeLow, qeIn.ValidRangeHigh));
                // Only Integer and Float questions have RoutingAfter; for the others both tuples
                // hold nulls and compare equal.
                Assert.Equal((qeOut.RoutingAfter?.RoutingType, qeOut.RoutingAfter?.RoutingText), (qeIn.RoutingAfter?.RoutingType, qeIn.RoutingAfter?.RoutingText));
                Assert.Equal((qeOut.EntryPreSelect?.SelectFromEntryName, qeOut.EntryPreSelect?.AutoSelect), (qeIn.EntryPreSelect?.SelectFromEntryName, qeIn.EntryPreSelect?.AutoSelect));
                Assert.Equal((qeOut.strCodeToEntryName, qeOut.strPictureFullPath, qeOut.strProcessRecord), (qeIn.strCodeToEntryName, qeIn.strPictureFullPath, qeIn.strProcessRecord));
                Assert.Equal((qeOut.AdditionalTextList ?? new AdditionalTextCollection()).Select(at => (at.AddType, at.AddText)), qeIn.AdditionalTextList.Select(at => (at.AddType, at.AddText)));
                Assert.Equal(qeOut.FiltersApplied?.BaseText, qeIn.FiltersApplied?.BaseText);
                // When FiltersApplied is null, the ?. short-circuits the whole chain, so both
                // arguments are null and equal; this passes only if the read-back question also
                // has no FiltersApplied.
                Assert.Equal(qeOut.FiltersApplied?.BaseList.Select(bf => (bf.FilterType, bf.BaseName)), qeIn.FiltersApplied?.BaseList.Select(bf => (bf.FilterType, bf.BaseName)));
                // Responses are compared in list order as tuples of number, text, key, flags,
                // score text and routing type; non-choice questions compare an empty collection
                // with the deserialized list.
                Assert.Equal((qeOut.ResponseList ?? new ResponseCollection()).Cast<QuestionResponse>().Select(qr => (qr.ResponseNumber, qr.Text, qr.InputKey, qr.FlagsResponse, qr.ScoreAsText, qr.RoutingAfter?.RoutingType)),
                    qeIn.ResponseList.Cast<QuestionResponse>().Select(qr => (qr.ResponseNumber, qr.Text, qr.InputKey, qr.FlagsResponse, qr.ScoreAsText, qr.RoutingAfter?.RoutingType)));
            }

            // The variable is checked against literals rather than against ve, covering the fields
            // the Entry loop above does not.
            VariableEntry veIn = (VariableEntry)pdpIn.Entries.GetEntry("V1");
            Assert.Equal((true, 3, true, "QInteger + 1"), (veIn.StoreInData, veIn.DataWidth, veIn.UndefinedAsZero, veIn.DefinitionArithSyntax));
            FilterEntry feIn = (FilterEntry)pdpIn.Entries.GetEntry("F1");
            Assert.Equal((FilterEntryTypes.Hold, true, "$QInteger/>2"), (feIn.FilterEntryType, feIn.StoreInData, feIn.DefinitionTestSyntax));
            // The program entry was added last, so it is taken by position rather than by name.
            ProgramEntry peIn = (ProgramEntry)pdpIn.Entries[pdpIn.Entries.Count - 1];
            Assert.Equal((ProgramEntryTypes.RandomBegin, "ZZZRAN1", 7), (peIn.ProgramEntryType, peIn.RandomName, peIn.RandomSeed));
        }

        // An extra close is balanced by a plain open at the start, so "a or b) and c" reads
        // "(a or b) and c"; levelling pairs each close with its own open, so in "n(( all ))" the
        // inner close stays plain and the outer one is negated.
        [Fact]
        public void BracketsAreBalancedAndEachCloseTakesTheKindOfItsOwnOpen()
        {
            // The tokens form AGE or NAME ) and PET: one close with no open before it.
            DefTestCollection dtcExtraClose = new DefTestCollection
            {
                new DefTestEntry("AGE", false, DefTestTypes.Empty), new DefTest(DefTestTypes.ControlOr), new DefTestEntry("NAME", false, DefTestTypes.Empty),
                new DefTest(DefTestTypes.ControlClose), new DefTest(DefTestTypes.ControlAnd), new DefTestEntry("PET", false, DefTestTypes.Empty)
            };
            // Only position 0 is checked: after tidying it must hold the inserted plain open.
            dtcExtraClose.TidyUpDefinition();
            Assert.Equal(DefTestTypes.ControlOpen, dtcExtraClose[0].TestType);

            // The tokens are not-open, open, special true, close, close; the open at index 1 is
            // nested inside the not-open at index 0.
            DefTestCollection dtcNested = new DefTestCollection
            {
                new DefTest(DefTestTypes.ControlNotOpen), new DefTest(DefTestTypes.ControlOpen), new DefTest(DefTestTypes.ControlSpecialTrue),
                new DefTest(DefTestTypes.ControlClose), new DefTest(DefTestTypes.ControlClose)
            };
            // Index 3 closes the plain open at 1 and stays plain; index 4 closes the not-open at 0
            // and must become ControlNotClose.
            dtcNested.GetLevels();
            Assert.Equal(new[] { DefTestTypes.ControlClose, DefTestTypes.ControlNotClose }, new[] { dtcNested[3].TestType, dtcNested[4].TestType });
        }
    }
}
