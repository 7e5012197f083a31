/*
 * Builds a two-entry questionnaire in code and runs CheckDefinitionsClass.CheckBuildDefsAll over
 * it, then checks the filter's built tests, its status and the entry log. A definition that names
 * only existing entries becomes one value test, while one that names an absent entry is logged and
 * leaves no tests at all.
 */
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    public class CheckDefinitionsTests
    {
        // A questionnaire with an integer question Q1 and, after it, a filter F1 with the given
        // definition, as the interview screen has it after loading a package.
        private static FilterEntry MakeProjectWithFilter(string strDefinition, out ProjectDetailsPortable pdp)
        {
            pdp = new ProjectDetailsPortable();

            QuestionEntry qe = new QuestionEntry { Name = "Q1", AnswerType = AnswerType.Integer, Text = "How many?" };
            pdp.AddEntry(qe, true);

            FilterEntry fe = new FilterEntry { Name = "F1", Text = "More than two", DefinitionTestSyntax = strDefinition };
            // F1 goes in second, after Q1, which is why a fault in its definition reports position
            // 2.
            pdp.AddEntry(fe, true);

            return fe;
        }

        [Fact]
        public void CheckBuildDefsAllBuildsAValidFilter()
        {
            // "$Q1/>2" is parsed into a single value test: entry Q1, GreaterThan, value 2.
            FilterEntry fe = MakeProjectWithFilter("$Q1/>2", out ProjectDetailsPortable pdp);
            EntryLog el = new EntryLog(null, null);

            CheckDefinitionsClass.CheckBuildDefsAll(el, pdp);

            Assert.Equal(DefStatus.AllOK, fe.dtc.DefinitionStatus);
            Assert.Equal(0, el.ErrorsCount);
            DefTestValue dtv = Assert.IsType<DefTestValue>(Assert.Single(fe.dtc));
            Assert.Equal("Q1", dtv.EntryName);
            Assert.Equal(DefTestTypes.GreaterThan, dtv.TestType);
            Assert.Equal(2, dtv.TestValue);
        }

        [Fact]
        public void CheckBuildDefsAllLogsAMissingEntryAndLeavesTheFilterUnbuilt()
        {
            // Q1 exists but Q9 does not; the valid Q1 part is not kept either, as the empty test
            // list below shows.
            FilterEntry fe = MakeProjectWithFilter("$Q1/>2 and $Q9/1", out ProjectDetailsPortable pdp);
            EntryLog el = new EntryLog(null, null);

            CheckDefinitionsClass.CheckBuildDefsAll(el, pdp);

            Assert.Equal(1, el.ErrorsCount);
            EntryLog.EntryLogFault elf = Assert.Single(el.EntryLogFaults);
            Assert.Equal(2, elf.Position);
            Assert.Equal("F1", elf.Item);
            Assert.Equal("Q9", elf.Detail);
            Assert.Equal(AllTexts.ERR_Logic_Missing, elf.Problem);
            Assert.Equal(DefStatus.Faulty, fe.dtc.DefinitionStatus);
            Assert.Empty(fe.dtc);
        }
    }
}
