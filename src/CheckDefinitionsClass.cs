using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VeldaTro.Britenix.Portable.Library
{
    //TOP LEVEL CLASS - used by UIs
    /// <summary>
    /// Builds the definitions a questionnaire holds as syntax (filters, variable responses and
    /// variable arithmetic) into their parts, and checks the names that filters applied to entries
    /// refer to, so that the record checks can work them out.
    /// </summary>
    public class CheckDefinitionsClass
    {
        // A name as a definition writes it: a plain name, "[name]" or "'name'"
        private const string strNamePattern = @"\[[^\]]+\]|'(?:[^']|'')+'|[\p{L}_][\p{L}\p{N}_]*";

        /// <summary>
        /// One token of an arithmetic definition, after StripExceptQuoted, as DefArith.ToString
        /// writes it: "ct($Q1)" or "score($Q1)" (groups "function" and "fentry"), "min(Q1,Q2)" or
        /// "max(Q1,Q2)" (groups "minmax" and "names"), an entry "$Q1" (group "entry"), a number,
        /// bare or in single quotes (group "constant"), or one of + - * / ( ) (group "operator").
        /// </summary>
        private static readonly Regex regexArith = new Regex(
            @"(?<function>ct|score)\(\$?(?<fentry>" + strNamePattern + @")\)" +
            @"|(?<minmax>min|max)\((?<names>\$?(?:" + strNamePattern + @")(?:,\$?(?:" + strNamePattern + @"))*)\)" +
            @"|\$(?<entry>" + strNamePattern + @")" +
            @"|'(?<constant>-?\d+(?:[.,]\d+)?)'" +
            @"|(?<constant>\d+(?:[.,]\d+)?)" +
            @"|(?<operator>[-+*/()])",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        // One name of the list of min() or max()
        private static readonly Regex regexName = new Regex(strNamePattern, RegexOptions.CultureInvariant);

        /// <summary>
        /// Takes out every white space character that is not inside single quotes, so that a
        /// definition such as "$Q1/1 and $Q2/'a b'" becomes "$Q1/1and$Q2/'a b'". A doubled quote
        /// inside a quoted text closes and opens it again, so it changes nothing.
        /// </summary>
        public static string StripExceptQuoted(string strDefinition)
        {
            if (strDefinition == null)
            {
                return null;
            }

            StringBuilder sbOut = new StringBuilder(strDefinition.Length);
            bool inQuotes = false;

            foreach (char c in strDefinition)
            {
                if (c == '\'')
                {
                    inQuotes = !inQuotes;
                }

                if (inQuotes || !char.IsWhiteSpace(c))
                {
                    sbOut.Append(c);
                }
            }

            return sbOut.ToString();
        }

        /// <summary>
        /// Builds every definition of the questionnaire that is held as syntax and not built yet:
        /// the tests of each filter and of each variable response (through the stages of
        /// CheckFilterClass, at the entry's own position, so that a definition may refer only to
        /// entries before it), and the arithmetic of each variable. It also finds the entries that
        /// the filters applied to questions, variables and responses name. Faults go to elLog; a
        /// definition with a fault is left with no parts (so it is never true) and keeps its text.
        /// Returns true when every definition was built without a fault.
        /// </summary>
        public static bool CheckBuildDefsAll(EntryLog elLog, ProjectDetailsPortable pdpCheck)
        {
            bool allOK = true;

            for (int i = 0; i < pdpCheck.Entries.Count; i++)
            {
                Entry entry = pdpCheck.Entries[i];
                int indexEntryBase1 = i + 1;

                switch (entry.EntryType)
                {
                    case EntryTypes.Filter:
                        if (!CheckBuildTests(elLog, pdpCheck, entry.Name, indexEntryBase1, ((FilterEntry)entry).dtc))
                        {
                            allOK = false;
                        }
                        break;

                    case EntryTypes.Variable:
                        VariableEntry ve = (VariableEntry)entry;
                        if (ve.HasOnePlusResponses)
                        {
                            foreach (VariableResponse vr in ve.ResponseList.OfType<VariableResponse>())
                            {
                                if (!CheckBuildTests(elLog, pdpCheck, entry.Name, indexEntryBase1, vr.dtc))
                                {
                                    allOK = false;
                                }
                            }
                        }
                        if (ve.HasResponseAsValue)
                        {
                            if (!CheckBuildArith(elLog, pdpCheck, entry.Name, indexEntryBase1, ve.dac))
                            {
                                allOK = false;
                            }
                        }
                        break;
                }

                if (entry.IsQuestionOrVariable)
                {
                    if (!CheckFiltersApplied(elLog, pdpCheck, indexEntryBase1, (QueVarEntry)entry))
                    {
                        allOK = false;
                    }
                }
            }

            return allOK;
        }

        // Builds one test definition through the stages of CheckFilterClass. A definition already
        // built (AllOK) is left as it is.
        private static bool CheckBuildTests(EntryLog elLog, ProjectDetailsPortable pdpCheck, string strWhatToCheck, int indexEntryBase1,
            DefTestCollection dtcToCheck)
        {
            if (dtcToCheck == null)
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_None);
                return false;
            }

            if (dtcToCheck.DefinitionStatus >= DefStatus.AllOK)
            {
                return true;
            }

            // Each stage goes on only from what the one before it left
            if (CheckFilterClass.CheckBuildFilterSyntax(elLog, pdpCheck, strWhatToCheck, indexEntryBase1, dtcToCheck)
                && CheckFilterClass.CheckBuildFilterRefs(elLog, pdpCheck, strWhatToCheck, indexEntryBase1, dtcToCheck, null)
                && CheckFilterClass.CheckBuildFilterOrder(elLog, pdpCheck, strWhatToCheck, indexEntryBase1, false, dtcToCheck))
            {
                CheckFilterClass.CheckBuildFilterTidy(elLog, pdpCheck, strWhatToCheck, indexEntryBase1, dtcToCheck);
            }

            if (dtcToCheck.DefinitionStatus != DefStatus.AllOK)
            {
                // Leave no parts behind, so a faulty definition is never worked out
                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                dtcToCheck.Clear();
                return false;
            }

            return true;
        }

        // Builds the arithmetic of a variable from its syntax: the tokens, then the entries they
        // name, then the tidy-up of DefArithCollection. A definition already built (AllOK) is left
        // as it is.
        private static bool CheckBuildArith(EntryLog elLog, ProjectDetailsPortable pdpCheck, string strWhatToCheck, int indexEntryBase1,
            DefArithCollection dacToCheck)
        {
            if (dacToCheck == null)
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_None);
                return false;
            }

            if (dacToCheck.DefinitionStatus >= DefStatus.AllOK)
            {
                return true;
            }

            bool isOK = true;
            try
            {
                dacToCheck.Clear();
                dacToCheck.DefinitionStatus = DefStatus.NotChecked;

                if (string.IsNullOrWhiteSpace(dacToCheck.DefinitionArithSyntax))
                {
                    elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_None);
                    isOK = false;
                }
                else
                {
                    string strToProcess = StripExceptQuoted(dacToCheck.DefinitionArithSyntax);

                    // Every character must belong to a token
                    string strLeft = regexArith.Replace(strToProcess, "");
                    if (strLeft.Length > 0)
                    {
                        elLog.AddFault(indexEntryBase1, strWhatToCheck, strLeft, AllTexts.ERR_Logic_Syntax);
                        isOK = false;
                    }
                    else
                    {
                        isOK = AddArithTokens(elLog, pdpCheck, strWhatToCheck, indexEntryBase1, strToProcess, dacToCheck);
                    }
                }

                if (isOK)
                {
                    dacToCheck.TidyUpDefinition();
                    dacToCheck.DefinitionStatus = DefStatus.AllOK;
                }
            }
            catch (Exception ex)
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_Syntax, ex);
                isOK = false;
            }

            if (!isOK)
            {
                dacToCheck.Clear();
                dacToCheck.DefinitionStatus = DefStatus.Faulty;
            }

            return isOK;
        }

        // Makes the DefArith parts of each token and checks the entries they name; logs every
        // fault and returns false if there was any.
        private static bool AddArithTokens(EntryLog elLog, ProjectDetailsPortable pdpCheck, string strWhatToCheck, int indexEntryBase1,
            string strToProcess, DefArithCollection dacToCheck)
        {
            bool isOK = true;
            bool negateNext = false;

            foreach (Match matchOne in regexArith.Matches(strToProcess))
            {
                if (matchOne.Result("${operator}") != "")
                {
                    DefArithTypes datControl;
                    switch (matchOne.Result("${operator}"))
                    {
                        case "+": datControl = DefArithTypes.ControlPlus; break;
                        case "-": datControl = DefArithTypes.ControlMinus; break;
                        case "*": datControl = DefArithTypes.ControlTimes; break;
                        case "/": datControl = DefArithTypes.ControlDivide; break;
                        case "(": datControl = DefArithTypes.ControlOpen; break;
                        default: datControl = DefArithTypes.ControlClose; break;
                    }

                    // A minus where a value is due (at the start, after an operator or an open
                    // bracket) is the sign of the number that follows, as a negative constant is
                    // written back: "2*-3"
                    if (datControl == DefArithTypes.ControlMinus && IsValueDue(dacToCheck) && !negateNext
                        && matchOne.NextMatch().Success && matchOne.NextMatch().Result("${constant}") != "")
                    {
                        negateNext = true;
                        continue;
                    }

                    dacToCheck.Add(new DefArith(datControl));
                }
                else if (matchOne.Result("${constant}") != "")
                {
                    string strNumber = matchOne.Result("${constant}");
                    double dValue;
                    if (!double.TryParse(strNumber, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out dValue))
                    {
                        elLog.AddFault(indexEntryBase1, strWhatToCheck, strNumber, AllTexts.ERR_Logic_Number);
                        isOK = false;
                        continue;
                    }
                    if (negateNext)
                    {
                        dValue = -dValue;
                        negateNext = false;
                    }
                    dacToCheck.Add(new DefArithValueConstant(new MRdouble(dValue)));
                }
                else if (matchOne.Result("${entry}") != "")
                {
                    string strName = TrimName(matchOne.Result("${entry}"));
                    DefArithEntry daeNew = new DefArithEntry(strName);
                    if (!General.IsSerialName(strName))
                    {
                        int iBase1 = FindArithEntry(elLog, pdpCheck, strWhatToCheck, indexEntryBase1, strName, false);
                        if (iBase1 <= 0)
                        {
                            isOK = false;
                        }
                        else
                        {
                            daeNew.EntryName = pdpCheck.Entries[iBase1 - 1].Name;
                            daeNew.LastBase1 = iBase1;
                        }
                    }
                    dacToCheck.Add(daeNew);
                }
                else if (matchOne.Result("${function}") != "")
                {
                    DefArithTypes datFunction = string.Compare(matchOne.Result("${function}"), "ct", true) == 0
                        ? DefArithTypes.FunctionCount : DefArithTypes.FunctionScore;
                    string strName = TrimName(matchOne.Result("${fentry}"));
                    DefArithEntry daeNew = new DefArithEntry(datFunction, strName);
                    int iBase1 = FindArithEntry(elLog, pdpCheck, strWhatToCheck, indexEntryBase1, strName, true);
                    if (iBase1 <= 0)
                    {
                        isOK = false;
                    }
                    else
                    {
                        daeNew.EntryName = pdpCheck.Entries[iBase1 - 1].Name;
                        daeNew.LastBase1 = iBase1;
                    }
                    dacToCheck.Add(daeNew);
                }
                else if (matchOne.Result("${minmax}") != "")
                {
                    DefArithTypes datFunction = string.Compare(matchOne.Result("${minmax}"), "max", true) == 0
                        ? DefArithTypes.FunctionMax : DefArithTypes.FunctionMin;
                    DefArithMinMax dammNew = new DefArithMinMax(datFunction);
                    foreach (Match matchName in regexName.Matches(matchOne.Result("${names}")))
                    {
                        string strName = TrimName(matchName.Value);
                        DefArithMMEntry dammeNew = new DefArithMMEntry(strName);
                        int iBase1 = FindArithEntry(elLog, pdpCheck, strWhatToCheck, indexEntryBase1, strName, false);
                        if (iBase1 <= 0)
                        {
                            isOK = false;
                        }
                        else
                        {
                            dammeNew.EntryName = pdpCheck.Entries[iBase1 - 1].Name;
                            dammeNew.LastBase1 = iBase1;
                        }
                        dammNew.EntryNames.Add(dammeNew);
                    }
                    dacToCheck.Add(dammNew);
                }
            }

            return isOK;
        }

        // True when the next token must be a value: at the start, after an operator or after an
        // open bracket
        private static bool IsValueDue(DefArithCollection dacSoFar)
        {
            if (dacSoFar.Count == 0)
            {
                return true;
            }

            DefArith daLast = dacSoFar[dacSoFar.Count - 1];
            return daLast.ArithIsOperator || daLast.ArithIsOpen;
        }

        // A name as written, without its brackets or quotes
        private static string TrimName(string strName)
        {
            return strName.Trim(new char[] { '[', ']', ' ', '\'' }).Replace("''", "'");
        }

        // Finds an entry named in an arithmetic definition. It must be a question or variable
        // before the variable itself, answered from a list when used by ct() or score(). Logs a
        // fault and returns 0 when it is not.
        private static int FindArithEntry(EntryLog elLog, ProjectDetailsPortable pdpCheck, string strWhatToCheck, int indexEntryBase1,
            string strName, bool needsList)
        {
            int iBase1 = pdpCheck.Entries.EntryFindEntryBase1(strName, 0);
            if (iBase1 <= 0)
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, strName, AllTexts.ERR_Logic_Missing);
                return 0;
            }
            if (iBase1 == indexEntryBase1)
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, strName, AllTexts.ERR_Logic_Self);
                return 0;
            }
            if (iBase1 > indexEntryBase1)
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, strName, AllTexts.ERR_Logic_After);
                return 0;
            }

            Entry entry = pdpCheck.Entries[iBase1 - 1];
            if (!entry.IsQuestionOrVariable || (needsList && !entry.HasResponseFromList))
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, strName, AllTexts.ERR_Logic_Reference);
                return 0;
            }

            return iBase1;
        }

        // Finds the entries that the filters applied to an entry, and to its responses, name.
        // Logs a fault for each one that is missing or of the wrong kind.
        private static bool CheckFiltersApplied(EntryLog elLog, ProjectDetailsPortable pdpCheck, int indexEntryBase1, QueVarEntry qve)
        {
            bool isOK = true;

            if (qve.HasFiltersApplied)
            {
                foreach (BaseFilter bf in qve.FiltersApplied.BaseList)
                {
                    if (!CheckBaseFilter(elLog, pdpCheck, indexEntryBase1, qve.Name, bf))
                    {
                        isOK = false;
                    }
                }
            }

            if (qve.EntryType == EntryTypes.Question && qve.HasOnePlusResponses)
            {
                foreach (QuestionResponse qr in qve.ResponseList.OfType<QuestionResponse>())
                {
                    if (qr.BaseFilter != null && !CheckBaseFilter(elLog, pdpCheck, indexEntryBase1, qve.Name, qr.BaseFilter))
                    {
                        isOK = false;
                    }
                }
            }

            return isOK;
        }

        // Finds the entry one base filter names and notes its position in LastBase1. A whole-entry
        // filter is read as true or false, so it must name a filter entry; a responses filter is
        // read as the responses chosen, so it must name a question or variable answered from a
        // list.
        private static bool CheckBaseFilter(EntryLog elLog, ProjectDetailsPortable pdpCheck, int indexEntryBase1, string strWhatToCheck,
            BaseFilter bf)
        {
            bf.LastBase1 = pdpCheck.Entries.EntryFindEntryBase1(bf.BaseName, bf.LastBase1);
            if (bf.LastBase1 <= 0)
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, bf.BaseName, AllTexts.ERR_Logic_Missing);
                return false;
            }

            Entry entryBase = pdpCheck.Entries[bf.LastBase1 - 1];
            bool isRightKind = true;
            switch (bf.FilterType)
            {
                case FilterTypes.WholeEntry:
                case FilterTypes.NotWholeEntry:
                    isRightKind = entryBase.EntryType == EntryTypes.Filter;
                    break;
                case FilterTypes.Responses:
                case FilterTypes.NotResponses:
                    isRightKind = entryBase.IsQuestionOrVariable && entryBase.HasResponseFromList;
                    break;
            }
            if (!isRightKind)
            {
                elLog.AddFault(indexEntryBase1, strWhatToCheck, bf.BaseName, AllTexts.ERR_Logic_Reference);
                return false;
            }

            return true;
        }
    }
}
