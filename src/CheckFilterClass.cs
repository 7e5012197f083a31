/*
 * Converts the text of a filter definition into a list of DefTest objects and validates it in four
 * stages: syntax, entry references, entry order, and tidying. The stages share one
 * DefTestCollection. Each stage writes its result to DefinitionStatus, and each later stage checks
 * that status before doing anything: references need at least SyntaxOK, order needs at least
 * RefsOK, and tidying needs exactly AllOK. So the stages must run in that order. Faults and
 * warnings go to the EntryLog, tagged with the entry position and label passed in. Entries are
 * looked up by name in the project's entry list, and their 1-based positions are cached on the
 * tests.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace VeldaTro.Britenix.Portable.Library {
    //TOP LEVEL CLASS - used by UIs
    public class CheckFilterClass
    {
        //Syntax checker - converts a string to a definition
        //Checks syntax, references and order
        //If no problems, then tidies the definition
        public static void CheckBuildFilter(EntryLog elLog, ProjectDetailsPortable pdpCheck, DefTestCollection dtcToCheck)
        {
            // The position passed is Entries.Count + 1, one past the last entry. With 10 entries
            // the definition counts as entry 11, so any found entry (positions 1 to 10) lies
            // before it. The order stage therefore never reports such a reference as a self or
            // forward reference. The boolean results are ignored here because each later stage
            // reads DefinitionStatus and stops if an earlier stage failed.
            CheckBuildFilterSyntax(elLog, pdpCheck, "", pdpCheck.Entries.Count + 1, dtcToCheck);
            // pdpCheck is passed again as the main project. The fallback lookups and the
            // warning-setting override in the reference stage therefore search and read the same
            // project a second time.
            CheckBuildFilterRefs(elLog, pdpCheck, "", pdpCheck.Entries.Count + 1, dtcToCheck, pdpCheck);
            // AllowForward is false, so a reference to an entry positioned after indexEntryBase1
            // is a fault. With the Count + 1 position used here, no found entry can be after it.
            CheckBuildFilterOrder(elLog, pdpCheck, "", pdpCheck.Entries.Count + 1, false, dtcToCheck);
            // Tidying runs last because it only acts when the order stage has left the status at
            // AllOK. It then rewrites some tests into ranges.
            CheckBuildFilterTidy(elLog, pdpCheck, "", pdpCheck.Entries.Count + 1, dtcToCheck);
        }

        /// <summary>
        /// Parses dtcToCheck.DefinitionTestSyntax into tests in the same collection, then walks the
        /// token sequence to check that operators and parentheses are in a valid order. It returns
        /// true with SyntaxOK on success. The early return paths set Faulty and return false.
        /// </summary>
        public static bool CheckBuildFilterSyntax(EntryLog elLog, ProjectDetailsPortable pdpCheck, string strWhatToCheck, int indexEntryBase1,
            DefTestCollection dtcToCheck)
        {
            //Assumes:
            //  logging - uses elLog.AddFault

            string strToProcess;


            // The first try block covers the reset and the whole-definition special cases, T, F
            // and R. An exception here is logged with its details and leaves the status Faulty.
            try
            {
                // preset
                dtcToCheck.Clear();
                // Clearing first means a collection can be checked again: tests from an earlier
                // run are discarded, and the status starts from NotChecked before any branch sets
                // it.
                dtcToCheck.DefinitionStatus = DefStatus.NotChecked;

                // A null, empty or whitespace-only definition passes the syntax check with zero
                // tests. The reference stage then rejects an empty collection with ERR_Logic_None,
                // so through CheckBuildFilter a blank definition still ends up Faulty.
                if (string.IsNullOrWhiteSpace(dtcToCheck.DefinitionTestSyntax))
                {
                    dtcToCheck.DefinitionStatus = DefStatus.SyntaxOK;
                    return true;
                }


                // All matching below works on the string returned by
                // CheckDefinitionsClass.StripExceptQuoted, not on the raw DefinitionTestSyntax.
                // Fault messages that quote strToProcess show this processed form.
                strToProcess = CheckDefinitionsClass.StripExceptQuoted(dtcToCheck.DefinitionTestSyntax);


                //special cases - what we have now is 
                if (string.Compare(strToProcess, "T", true) == 0)
                {
                    // The comparison is case-insensitive and covers the whole processed string, so
                    // "t" alone becomes a single ControlSpecialTrue test. "T & [a]=1" does not
                    // take this path.
                    DefTest OneDefTest = new DefTest(DefTestTypes.ControlSpecialTrue);
                    dtcToCheck.Add(OneDefTest);
                    dtcToCheck.DefinitionStatus = DefStatus.SyntaxOK;
                    return true;
                }

                // The same whole-string, case-insensitive rule applies: "F" or "f" gives a single
                // ControlSpecialFalse test.
                if (string.Compare(strToProcess, "F", true) == 0)
                {
                    DefTest OneDefTest = new DefTest(DefTestTypes.ControlSpecialFalse);
                    dtcToCheck.Add(OneDefTest);
                    dtcToCheck.DefinitionStatus = DefStatus.SyntaxOK;
                    return true;
                }

                // "R" or "r" gives a single ControlSpecialReject test and returns straight away.
                if (string.Compare(strToProcess, "R", true) == 0)
                {
                    DefTest OneDefTest = new DefTest(DefTestTypes.ControlSpecialReject);
                    dtcToCheck.Add(OneDefTest);
                    dtcToCheck.DefinitionStatus = DefStatus.SyntaxOK;
                    return true;
                }
            }
            catch (Exception ex)
            {
                //fall through
                //prepare 'bad' definition
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_Syntax, ex);
                // The catch for the first block marks the definition Faulty so the later stages
                // refuse it through their status gates.
                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                return false;
            }

            //complex one
            try
            {
                // The shared pattern from RegexStore exposes the named groups read below: control,
                // entry, neg, special, compare, low, high and compvar. Each match is treated as
                // one token.
                Regex rxToCheck = RegexStore.regexLogic;
                MatchCollection MatchOnce = rxToCheck.Matches(strToProcess);
                // Replace removes every matched piece. Whatever remains is text the pattern could
                // not account for. Any leftover characters are logged as the fault detail, and
                // parsing stops before any test is built.
                String rxRemove = rxToCheck.Replace(strToProcess, "");
                //good check, but not perfect?
                if (rxRemove.Length > 0)
                {
                    // The leftover text, not the whole definition, is passed to the log, so the
                    // message points at the part that failed to match.
                    elLog.AddFault(indexEntryBase1, strWhatToCheck, rxRemove, AllTexts.ERR_Logic_Syntax);
                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                    return false;
                }
                // Matches are turned into tests in their textual order and appended to the
                // collection. The consistency pass below relies on that order.
                foreach (Match matchOne in MatchOnce)
                {
                    // dttControl is reset to Unknown for each match. The branches below only
                    // succeed once it has been mapped to a known type.
                    DefTestTypes dttControl = DefTestTypes.Unknown;
                    // A failed or empty match goes to the final else branch, which logs
                    // ERR_Logic_Syntax against the whole processed string.
                    if (matchOne.Success && matchOne.Value != "")
                    {
                        //got a control entry
                        if (matchOne.Result("${control}") != "")
                        {
                            String strControl;
                            strControl = matchOne.Result("${control}");
                            // Control tokens map as follows: "(" and ")" must match exactly; "N("
                            // or "NOT(" opens a negated group; "." or AND is an and; "+" or OR is
                            // an or. The word forms are compared case-insensitively, so "and",
                            // "Or" and "not(" are accepted.
                            if (strControl == "(")
                                dttControl = DefTestTypes.ControlOpen;
                            else if ((string.Compare(strControl, "N(", true) == 0) || (string.Compare(strControl, "NOT(", true) == 0))
                                dttControl = DefTestTypes.ControlNotOpen;
                            else if (strControl == ")")
                                dttControl = DefTestTypes.ControlClose;
                            else if ((strControl == ".") || (string.Compare(strControl, "AND", true) == 0))
                                dttControl = DefTestTypes.ControlAnd;
                            else if ((strControl == "+") || (string.Compare(strControl, "OR", true) == 0))
                                dttControl = DefTestTypes.ControlOr;

                            // A control token that matches none of the forms leaves dttControl
                            // Unknown. That path returns false with status Faulty, but it adds no
                            // log entry.
                            if (dttControl != DefTestTypes.Unknown)
                            {
                                //finished
                                //almost impossible for any of these comparisons to fail
                                //but they could fail if entry refers to (say) a nonexistent missing
                                DefTest LastDefTest = new DefTest(dttControl);
                                dtcToCheck.Add(LastDefTest);
                            }
                            else
                            {
                                //Failed!
                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                return false;
                            }
                        }
                        else if (matchOne.Result("${entry}") != "")
                        {                            
                            //only entry -> own class
                            string entryName = matchOne.Result("${entry}").Trim(new char[] { '[', ']', ' ', '\'' });
                            //reverse normal TestIsNegative
                            bool reverseDefinition = false;
                            // A non-empty neg group sets reverseDefinition, which is passed to
                            // every test constructor below as its negation flag.
                            if (matchOne.Result("${neg}") != "")
                            {
                                reverseDefinition = true;
                            }


                            //TESTS with Special - specials are exclusive with compare types
                            if (matchOne.Result("${special}") != "")
                            {
                                String strSpecial;
                                strSpecial = matchOne.Result("${special}");
                                // The single-letter specials B, S, M and U are case-insensitive
                                // and map to Empty, SingleCoded, MultiCoded and NotValid. They
                                // take no value, so the test is added and the loop moves on with
                                // continue.
                                if ((string.Compare(strSpecial, "B", true) == 0))
                                    dttControl = DefTestTypes.Empty;
                                else if ((string.Compare(strSpecial, "S", true) == 0))
                                    dttControl = DefTestTypes.SingleCoded;
                                else if ((string.Compare(strSpecial, "M", true) == 0))
                                    dttControl = DefTestTypes.MultiCoded;
                                else if ((string.Compare(strSpecial, "U", true) == 0))
                                    dttControl = DefTestTypes.NotValid;

                                if (dttControl != DefTestTypes.Unknown)
                                {
                                    // Special tests are built as a plain DefTestEntry carrying
                                    // only the entry name, the negation and the type. No value is
                                    // stored.
                                    DefTest OneDefTest = new DefTestEntry(entryName, reverseDefinition, dttControl);
                                    dtcToCheck.Add(OneDefTest);
                                    continue;
                                }
                                else
                                {
                                    // A special that is not one of the four letters must be a
                                    // quoted string. The group is non-empty at this point, so
                                    // reading the first character is safe. Any other first
                                    // character fails with status Faulty and no log entry.
                                    string toCheck = strSpecial;
                                    if (toCheck[0] == '\'')
                                    {
                                        int len = toCheck.Length;
                                        // Remove the ' at either end, convert '' to '                            
                                        toCheck = toCheck.Substring(1, len - 2).Replace("''", "'");
                                        // A quoted string becomes a DefTestCharacter. Its type is
                                        // set by that class, and the reference stage later
                                        // requires it to be OneValue for character and verbatim
                                        // answers.
                                        DefTestCharacter OneDefCharacter = new DefTestCharacter(entryName, reverseDefinition, toCheck);
                                        dtcToCheck.Add(OneDefCharacter);
                                        continue;
                                    }
                                    else
                                    {
                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                        return false;
                                    }
                                }
                            }
                            //"normal" 
                            else if (matchOne.Result("${compare}") != "")
                            {
                                // The operators ">", "<" and "=" become GreaterThan, LessThan and
                                // OneValue. Any other captured operator fails with status Faulty
                                // and no log entry. With no operator at all, the test defaults to
                                // OneValue.
                                String strCompare;
                                strCompare = matchOne.Result("${compare}");
                                //convert operators to types
                                if (string.Compare(strCompare, ">", true) == 0)
                                    dttControl = DefTestTypes.GreaterThan;
                                else if (string.Compare(strCompare, "<", true) == 0)
                                    dttControl = DefTestTypes.LessThan;
                                else if (string.Compare(strCompare, "=", true) == 0)
                                    dttControl = DefTestTypes.OneValue;
                                else
                                {
                                    //Failed!
                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                    return false;
                                }
                            }
                            else
                                dttControl = DefTestTypes.OneValue;

                            // A low value is parsed as a double using the current culture's number
                            // format, so the decimal separator depends on the machine's culture.
                            // If parsing fails, ERR_Logic_Number is logged and this match is
                            // skipped with continue, so no test is added for it.
                            if (matchOne.Result("${low}") != "")
                            {
                                // got low value
                                string numberLow = matchOne.Result("${low}");
                                double lowValue;
                                if (!double.TryParse(numberLow, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out lowValue))
                                {
                                    //Failed!
                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, numberLow, AllTexts.ERR_Logic_Number);
                                    continue;
                                }
                                // A high value turns the test into a Range, whatever operator was
                                // captured. For example, a low of 2 and a high of 5 add
                                // DefTestValue(2, 5).
                                if (matchOne.Result("${high}") != "")
                                {
                                    // got high value                                
                                    dttControl = DefTestTypes.Range;
                                    String numberHigh = matchOne.Result("${high}");
                                    double highValue;
                                    // A high value that does not parse is logged with
                                    // ERR_Logic_Number, and no test is added for this match.
                                    if (!double.TryParse(numberHigh, NumberStyles.Float, NumberFormatInfo.CurrentInfo,
                                        out highValue))
                                    {
                                        //Failed!
                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, numberHigh, AllTexts.ERR_Logic_Number);
                                    }
                                    else
                                    {
                                        //check that high > low
                                        if (lowValue > highValue)
                                        {
                                            // A low above the high, such as 5 and 2, is logged as
                                            // ERR_Range_Backwards, and no test is added. Equal
                                            // ends, such as 3 and 3, are accepted.
                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, numberHigh, AllTexts.ERR_Range_Backwards);
                                        }
                                        else
                                        {
                                            DefTestValue OneDefValue = new DefTestValue(entryName, reverseDefinition, lowValue, highValue);
                                            dtcToCheck.Add(OneDefValue);
                                        }
                                    }
                                }
                                else
                                {
                                    //No high value                                    
                                    DefTestValue OneDefValue = new DefTestValue(entryName, reverseDefinition, dttControl, lowValue);
                                    // Without a high value, the test keeps the operator type from
                                    // above (GreaterThan, LessThan or OneValue) together with the
                                    // single low value.
                                    dtcToCheck.Add(OneDefValue);
                                }
                            }
                            //or compare entry
                            else if (matchOne.Result("${compvar}") != "")
                            {
                                //got compare entry
                                string entryCompare = matchOne.Result("${compvar}").Trim(new char[] { '[', ']', ' ', '\'' });
                                // When the right-hand side is another entry instead of a number,
                                // the operator type is converted into its compare form. For
                                // example, ">" with a compvar becomes CompareGreaterThan. The
                                // second name is trimmed of brackets, spaces and quotes in the
                                // same way as the first.
                                if (dttControl == DefTestTypes.GreaterThan)
                                    dttControl = DefTestTypes.CompareGreaterThan;
                                else if (dttControl == DefTestTypes.LessThan)
                                    dttControl = DefTestTypes.CompareLessThan;
                                else if (dttControl == DefTestTypes.OneValue)
                                    dttControl = DefTestTypes.CompareEqualTo;
                                // The compare test holds both entry names. The reference stage
                                // resolves each name separately, and the order stage checks each
                                // position separately.
                                DefTestValueCompare OneDefValue = new DefTestValueCompare(entryName, reverseDefinition, dttControl, entryCompare);
                                dtcToCheck.Add(OneDefValue);

                            }
                        }
                        else
                        {
                            //unknown
                            elLog.AddFault(indexEntryBase1, strWhatToCheck, strToProcess.ToString(), AllTexts.ERR_Logic_Syntax);
                            // An entry-less, control-less match is logged against the whole
                            // processed string and marks the status Faulty. The loop carries on
                            // with the next match.
                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                        }
                    }
                    else
                    {
                        //BAD BAD BAD
                        elLog.AddFault(indexEntryBase1, strWhatToCheck, strToProcess.ToString(), AllTexts.ERR_Logic_Syntax);
                        // The status is set to Faulty here, but the method does not return at this
                        // point.
                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                    }
                }
                //now parse for consistency

                DefTestTypes dttLast = DefTestTypes.Unknown;
                // parensMiss counts opens minus closes seen so far. Opens raise it and closes
                // lower it, and it is checked for going negative on each close and for zero at the
                // end.
                int parensMiss = 0;   // Ok parens is zero, -1 is close missing, +1 is one too many closes
                // lastWasEntry records whether the previous token was an entry or compare test.
                // Closes and operators are only valid after an entry test or after another close.
                bool lastWasEntry = false;

                // The consistency pass is a small state machine over the token sequence. It uses
                // the previous token's type, which is Unknown before the first token, and whether
                // that token referred to an entry.
                foreach (DefTest deq in dtcToCheck)
                {
                    switch (deq.TestType)
                    {
                        case DefTestTypes.ControlSpecialFalse:
                        case DefTestTypes.ControlSpecialReject:
                        case DefTestTypes.ControlSpecialTrue:
                            // T, F and R are only accepted as the very first token. Any earlier
                            // token makes the definition fault with ERR_Logic_TFR.
                            if (dttLast != DefTestTypes.Unknown)
                            {
                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deq.ToString(), AllTexts.ERR_Logic_TFR);
                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                return false;
                            }
                            break;
                        case DefTestTypes.ControlOpen:
                        case DefTestTypes.ControlNotOpen:
                            // An open, plain or negated, may come at the start, after an and/or,
                            // or after another open. For example, "((" is fine, but an open
                            // straight after an entry test or a close is an ERR_Logic_Parens
                            // fault.
                            switch (dttLast)
                            {
                                case DefTestTypes.Unknown:      //OK for start
                                case DefTestTypes.ControlAnd:   //OK after & or |
                                case DefTestTypes.ControlOr:
                                    break;
                                default: //all else an error
                                    if ((dttLast != DefTestTypes.ControlNotOpen) && (dttLast != DefTestTypes.ControlOpen))
                                    {
                                        //problem
                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deq.ToString(), AllTexts.ERR_Logic_Parens);
                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                        return false;
                                    }
                                    break;
                            }
                            // Every accepted open raises the depth by one. For example, "N(("
                            // leaves parensMiss at 2 until two closes arrive.
                            parensMiss++;
                            break;
                        case DefTestTypes.ControlClose:
                        case DefTestTypes.ControlNotClose:
                            //check last was entry|dttControl
                            if (!lastWasEntry)
                            {
                                // A close is only valid after an entry test or after another
                                // close. For example, "()" and "+)" fail here.
                                if ((dttLast != DefTestTypes.ControlClose) && (dttLast != DefTestTypes.ControlNotClose))
                                {
                                    //problem
                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deq.ToString(), AllTexts.ERR_Logic_Parens);
                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                    return false;
                                }
                            }
                            // A close without a matching open drives the count below zero. For
                            // example, in "[a]=1)" the count goes to -1 and the fault is reported
                            // at that token, not at the end.
                            parensMiss--;
                            if (parensMiss < 0)
                            {
                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deq.ToString(), AllTexts.ERR_Logic_Parens);
                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                return false;
                            }
                            break;
                        case DefTestTypes.ControlAnd:
                        case DefTestTypes.ControlOr:
                            //check last was entry|)
                            if (!lastWasEntry)
                            {
                                // And/or needs an entry test or a close before it. A leading
                                // operator, a doubled operator, or an operator right after an open
                                // is an ERR_Logic_Operator fault.
                                if ((dttLast != DefTestTypes.ControlClose) && (dttLast != DefTestTypes.ControlNotClose))
                                {
                                    //problem
                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deq.ToString(), AllTexts.ERR_Logic_Operator);
                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                    return false;
                                }
                            }
                            break;
                        default:
                            // An entry or compare test may start the definition or follow an
                            // and/or or an open. Two entry tests in a row, or an entry test after
                            // a close, fail with ERR_Logic_Operator.
                            if (deq.TestRefersToEntry || deq.TestRefersToEntryCompare)
                            {
                                switch (dttLast)
                                {
                                    case DefTestTypes.Unknown:   //Unknown if at start
                                        break;
                                    case DefTestTypes.ControlAnd:   //after & or |
                                    case DefTestTypes.ControlOr:
                                        break;   //OK so step through
                                    default:  //all else an error
                                        if ((dttLast == DefTestTypes.ControlNotOpen) || (dttLast == DefTestTypes.ControlOpen))
                                        {
                                            break;
                                        }

                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deq.ToString(), AllTexts.ERR_Logic_Operator);
                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                        return false;
                                }
                            }
                            else
                            {
                                // bug!
                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deq.ToString(), AllTexts.ERR_Logic_Syntax);
                                // Any token that is neither a control nor an entry-referring test
                                // fails the syntax check.
                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                return false;
                            }
                            break;
                    }
                    // Both trackers are updated after each accepted token, so the next iteration
                    // judges its token against this one.
                    lastWasEntry = deq.TestRefersToEntry || deq.TestRefersToEntryCompare;
                    dttLast = deq.TestType;
                }
                // A non-zero count at the end means opens were left unclosed. For example,
                // "([a]=1" ends at 1. Negative counts have already returned above.
                if (parensMiss != 0)
                {
                    elLog.AddFault(indexEntryBase1, strWhatToCheck, dtcToCheck.ToString(), AllTexts.ERR_Logic_Parens);
                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                    return false;
                }
                else
                {
                    //final after check
                    switch (dttLast)
                    {
                        // The definition may not end in a dangling and/or or an open. Any other
                        // last token passes this final check.
                        case DefTestTypes.ControlAnd:
                        case DefTestTypes.ControlOr:
                            elLog.AddFault(indexEntryBase1, strWhatToCheck, dtcToCheck.ToString(), AllTexts.ERR_Logic_Operator);
                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                            return false;
                        case DefTestTypes.ControlNotOpen:
                        case DefTestTypes.ControlOpen:
                            elLog.AddFault(indexEntryBase1, strWhatToCheck, dtcToCheck.ToString(), AllTexts.ERR_Logic_Parens);
                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                //fall through
                //prepare 'bad' definition
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_Syntax, ex);
                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                return false;
            }
            // The status is set to SyntaxOK on this path, after the whole match loop and the
            // consistency pass have run.
            dtcToCheck.DefinitionStatus = DefStatus.SyntaxOK;
            return true;
        }

        // See if any references point to a null entry
        // Warnings can be suppressed with NoShow
        public static bool CheckBuildFilterRefs(EntryLog elLog, ProjectDetailsPortable pdpCheck, string strWhatToCheck, int indexEntryBase1,
            DefTestCollection dtcToCheck, ProjectDetailsPortable pdpMain)
        {
            // Assume we are correctly tagged from syntax checker
            // Can either be in inline or link
            // If it has come in from link, we are given the main questionnaire too

            // Warnings that are on all the time
            //  Verbatim quote warning for text question in a "full" check
            //  Using blank old [a]='' reference - use B or ''
            //  Using blank but has Supplemental response input using B or '' - don't know about pipes

            // We are going to tag the references with the actual null check that should be carried out
            // Through checks just do when you load

            if ((dtcToCheck == null) || (dtcToCheck.Count == 0))
            {
                // A null or empty collection is logged as ERR_Logic_None. The status can only be
                // set when the collection exists.
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_None);
                if (dtcToCheck != null)
                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                return false;
            }

            // The main project, when given, supplies both warning levels, replacing the checked
            // project's own. A NoSet value on either level is then treated as NotAsked.
            try
            {

                //What sort of warning to show
                WarningsToShow wtsSupplemental = pdpCheck.WarningSupplemental;
                WarningsToShow wtsVerbatim = pdpCheck.WarningVerbatim;
                //override with local settings if we have a separate Questionnaire at the moment
                if (pdpMain != null)
                {
                    wtsSupplemental = pdpMain.WarningSupplemental;
                    wtsVerbatim = pdpMain.WarningVerbatim;
                }
                if (wtsSupplemental == WarningsToShow.NoSet)
                    wtsSupplemental = WarningsToShow.NotAsked;
                if (wtsVerbatim == WarningsToShow.NoSet)
                    wtsVerbatim = WarningsToShow.NotAsked;


                // The status gate relies on the DefStatus ordering. Anything below SyntaxOK,
                // including NotChecked, is rejected without a log entry.
                if (dtcToCheck.DefinitionStatus < DefStatus.SyntaxOK)
                {
                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                    return false;
                }

                // see if we have to change any from a list [X] refs to entry
                for (int i = 0; i < dtcToCheck.Count; i++)
                {
                    // This loop rewrites value tests whose TestValueFloat is 0, but only when the
                    // named entry (looked up in the checked project first, then the main one) has
                    // HasResponseFromList set. Such a test is replaced by an ItemValue
                    // DefTestEntry. The replacement keeps the name and negation but no number.
                    if (dtcToCheck[i] is DefTestValue)
                    {
                        DefTestValue dtvOne = dtcToCheck[i] as DefTestValue;
                        if (dtvOne.TestValueFloat == 0)
                        {
                            //OK, see if we are allowed to change this into entry based - by looking at the entry referred to by the name
                            Entry entryOne = pdpCheck.Entries.GetEntry(dtvOne.EntryName, dtvOne.LastBase1);
                            //if we haven't got brief, then try to see if we are enabled
                            if (entryOne == null && pdpMain != null)
                                entryOne = pdpMain.Entries.GetEntry(dtvOne.EntryName, dtvOne.LastBase1);
                            if (entryOne != null && entryOne.HasResponseFromList == true)
                            {
                                // we are the go!
                                dtcToCheck[i] = new DefTestEntry(dtvOne.EntryName, dtvOne.NegativeTest, DefTestTypes.ItemValue);
                            }
                        }
                    }
                }

                //say we're OK
                dtcToCheck.DefinitionStatus = DefStatus.RefsOK;
                // The status is set to RefsOK before the loop, and any problem below sets it to
                // Faulty and moves to the next test with continue. All reference problems in one
                // pass are logged together.
                foreach (DefTest deTest in dtcToCheck)
                {
                    if ((deTest.TestRefersToEntry) || (deTest.TestRefersToEntryCompare))
                    {
                        // Entry and compare tests are both handled through DefTestEntry here.
                        // Compare tests are also cast to DefTestValueCompare further down.
                        DefTestEntry deTestEntry = (DefTestEntry)deTest;
                        Entry eOne = null;
                        Entry eTwo = null;

                        // A serial name does not need to exist in the entry list: a synthetic
                        // entry from MakeSerialEntry stands for it. A blank test (B) on a serial
                        // reference is rejected with ERR_Logic_Reference.
                        if (General.IsSerialName(deTestEntry.EntryName))
                        {
                            eOne = pdpCheck.MakeSerialEntry();
                            if (deTest.TestType == DefTestTypes.Empty)
                            {
                                //have to address pipe names as well
                                //They are allowed in most places but are, so to speak, write-only.
                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                continue;
                            }
                        }
                        else
                        {
                            // The cached LastBase1 is passed into the lookup together with the
                            // name, and the returned position replaces it. A result of zero or
                            // less means the name was not found.
                            deTestEntry.LastBase1 = pdpCheck.Entries.EntryFindEntryBase1(deTestEntry.EntryName, deTestEntry.LastBase1);
                            if (deTestEntry.LastBase1 <= 0)
                            {
                                if (pdpMain != null)
                                {
                                    // When the name is missing from the checked project, the main
                                    // project is searched next. An entry found there is read from
                                    // the main project's list.
                                    deTestEntry.LastBase1 = pdpMain.Entries.EntryFindEntryBase1(deTestEntry.EntryName, deTestEntry.LastBase1);
                                    if (deTestEntry.LastBase1 <= 0)
                                    {
                                        // A missing name is logged with ERR_Logic_Missing. The
                                        // type-name test matches only the exact DefTestValue
                                        // class, not subclasses; DefToInteger is called on such
                                        // tests before moving on.
                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTestEntry.EntryName, AllTexts.ERR_Logic_Missing);
                                        // Make this DefIntTest
                                        if (deTestEntry.GetType().Name == "DefTestValue")
                                        { ((DefTestValue)deTestEntry).DefToInteger(); }

                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                        continue;
                                    }
                                    else
                                    {
                                        eOne = pdpMain.Entries[deTestEntry.LastBase1 - 1];
                                    }
                                }
                                else
                                {
                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTestEntry.EntryName, AllTexts.ERR_Logic_Missing);
                                    // Make this DefIntTest
                                    if (deTestEntry.GetType().Name == "DefTestValue")
                                    { ((DefTestValue)deTestEntry).DefToInteger(); }
                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                    continue;
                                }
                            }
                            else
                            {
                                // The list is indexed from 0, so position n is read at index n -
                                // 1. For example, LastBase1 3 reads Entries[2].
                                eOne = pdpCheck.Entries[deTestEntry.LastBase1 - 1];
                            }

                        }
                        //put base in
                        deTestEntry.EntryName = eOne.Name;
                        // Just before this, the test's name is overwritten with the resolved
                        // entry's own Name, so later stages work with the stored form. The compare
                        // test's second entry is then resolved in the same way: serial first, then
                        // the checked project, then the main project.
                        if (deTest.TestRefersToEntryCompare)
                        {
                            //also, get updated
                            DefTestValueCompare deTestCompare = (DefTestValueCompare)deTest;
                            if (General.IsSerialName(deTestCompare.CompareEntryName))
                            {
                                eTwo = pdpCheck.MakeSerialEntry();
                            }
                            else
                            {
                                deTestCompare.CompareLastBase1 = pdpCheck.Entries.EntryFindEntryBase1(deTestCompare.CompareEntryName, deTestCompare.CompareLastBase1);
                                if (deTestCompare.CompareLastBase1 <= 0)
                                {
                                    if (pdpMain != null)
                                    {
                                        deTestCompare.CompareLastBase1 = pdpMain.Entries.EntryFindEntryBase1(deTestCompare.CompareEntryName, deTestCompare.CompareLastBase1);
                                        if (deTestCompare.CompareLastBase1 <= 0)
                                        {
                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTestCompare.CompareEntryName, AllTexts.ERR_Logic_Missing);
                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                            // A missing second entry skips the type checks below
                                            // for this test, because of the continue.
                                            continue;
                                        }
                                        else
                                        {
                                            eTwo = pdpMain.Entries[deTestCompare.CompareLastBase1 - 1];
                                        }
                                    }
                                    else
                                    {
                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTestCompare.CompareEntryName, AllTexts.ERR_Logic_Missing);
                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                        continue;
                                    }

                                }
                                else
                                {
                                    eTwo = pdpCheck.Entries[deTestCompare.CompareLastBase1 - 1];
                                }

                            }
                            // The compare test's second name is replaced with the resolved entry's
                            // Name, matching what was done for the first name.
                            deTestCompare.CompareEntryName = eTwo.Name;
                        }
                        // What a test may ask depends on the type of the referred entry. Filters,
                        // questions and variables are handled; any other entry type is a reference
                        // fault.
                        switch (eOne.EntryType)
                        {
                            case EntryTypes.Filter:
                                // A filter reference must be an = test whose value converts to the
                                // integer 0 or 1. Specials, ranges, other operators, and a value
                                // such as 2 are rejected. A special test cast to DefTestValue
                                // would throw and end in the catch block below.
                                if ((deTest.TestType != DefTestTypes.OneValue) ||
                                    ((!(((DefTestValue)deTestEntry).DefToInteger())) ||
                                    ((((DefTestValue)deTestEntry).TestValue < 0) || ((DefTestValue)deTestEntry).TestValue > 1)))
                                {
                                    //creep in unknown value
                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                    continue;
                                }
                                else
                                {
                                    //make sure not 0 is entered, change a 0x to be a 1xN
                                    DefTestValue dtvOne = (DefTestValue)deTestEntry;
                                    // A test against 0 becomes a test against 1 with the negation
                                    // flipped. For example, [f]=0 is stored as NOT [f]=1, so
                                    // filters are only ever tested against 1.
                                    if (dtvOne.TestValue == 0)
                                    {
                                        dtvOne.TestValue = 1;
                                        dtvOne.NegativeTest = !dtvOne.NegativeTest;
                                    }
                                }
                                break;
                            case EntryTypes.Question:
                            case EntryTypes.Variable:
                                // Questions and variables share QueVarEntry, and their rules
                                // depend on AnswerType.
                                QueVarEntry queVarOne = (QueVarEntry)eOne;
                                switch (queVarOne.AnswerType)
                                {
                                    // An entry with no answer type cannot be tested at all.
                                    case AnswerType.None:
                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                        continue;
                                    case AnswerType.Verbatim:
                                        // Verbatim references warn unless the level is NoShow. The
                                        // level itself is also passed to AddWarningVerbatim.
                                        if (wtsVerbatim != WarningsToShow.NoShow)
                                        {
                                            elLog.AddWarning(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.WAR_Reference_Verbatim);
                                            elLog.AddWarningVerbatim(wtsVerbatim);
                                        }
                                        //can be blank - don't know about S or M
                                        if (deTest.TestType != DefTestTypes.Empty)
                                        {
                                            // Apart from B, a verbatim test must be = with a
                                            // non-null string. A numeric test fails the
                                            // DefTestCharacter cast and is reported through the
                                            // catch block instead.
                                            if ((deTest.TestType != DefTestTypes.OneValue) ||
                                                (((DefTestCharacter)deTestEntry).TestString == null))
                                            {
                                                //creep in unknown value eg wrong data type
                                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                continue;
                                            }
                                        }
                                        break;
                                    case AnswerType.Character:
                                        if (deTest.TestType != DefTestTypes.Empty)
                                        {
                                            // Character answers accept B, or else only an = test
                                            // built as a DefTestCharacter. The exact type
                                            // comparison rejects numeric tests without risking a
                                            // cast.
                                            if ((deTest.TestType != DefTestTypes.OneValue) || (deTestEntry.GetType() != typeof(DefTestCharacter)))
                                            {
                                                //creep in unknown value eg wrong data type
                                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                continue;
                                            }
                                            else
                                            {
                                                //extra checks to see if is an empty string
                                                if (((DefTestCharacter)deTestEntry).TestString == null)
                                                {
                                                    //creep in unknown value eg wrong data type
                                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                    continue;
                                                }
                                                //set length
                                                ((DefTestCharacter)deTestEntry).SetLength(queVarOne.DataWidth);
                                            }
                                        }
                                        break;
                                    case AnswerType.Integer:
                                    case AnswerType.Date:
                                    case AnswerType.Time:
                                        // Integer, date and time answers reject S and M. U is
                                        // allowed. Value tests must convert to an integer, while
                                        // compare tests skip the value checks.
                                        if (deTest.TestType != DefTestTypes.Empty)
                                        {
                                            //only one value is accepted
                                            if ((deTest.TestType == DefTestTypes.SingleCoded) || (deTest.TestType == DefTestTypes.MultiCoded))
                                            {
                                                //can't have this!
                                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                continue;
                                            }
                                            else if (deTest.TestType != DefTestTypes.NotValid)
                                            {
                                                if (deTest.TestRefersToEntry)
                                                {
                                                    if (queVarOne.AnswerType == AnswerType.Integer)
                                                    {
                                                        // Under ClassicInput, an integer answer also needs
                                                        // IsDefInteger15 to hold, while a date or time
                                                        // answer needs IsDefInteger9. Otherwise only the
                                                        // integer conversion is required.
                                                        if (((!(((DefTestValue)deTestEntry).DefToInteger()))
                                                            || ((pdpCheck.ClassicInput) && (!((DefTestValue)deTestEntry).IsDefInteger15()))))
                                                        {
                                                            //creep in unknown value eg wrong data type
                                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                            continue;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        if (!(((DefTestValue)deTestEntry).DefToInteger())
                                                            || ((pdpCheck.ClassicInput) && (!((DefTestValue)deTestEntry).IsDefInteger9())))
                                                        {
                                                            //creep in unknown value eg wrong data type
                                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case AnswerType.Float:
                                        // Float answers only reject S and M. Any numeric value is
                                        // accepted, because no conversion to integer is made.
                                        if (deTest.TestType != DefTestTypes.Empty)
                                        {
                                            //only one value is accepted
                                            if ((deTest.TestType == DefTestTypes.SingleCoded) || (deTest.TestType == DefTestTypes.MultiCoded))
                                            {
                                                //can't have this!
                                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                continue;
                                            }
                                        }
                                        break;
                                    case AnswerType.Single:
                                        // A single-choice answer tested with B only produces a
                                        // warning, and only when the question
                                        // HasSupplementalReject. It is never a fault.
                                        if (deTest.TestType == DefTestTypes.Empty)
                                        {
                                            //can only do B for''
                                            if (queVarOne.HasSupplementalReject)
                                            {
                                                //include hack for "not answered" followed by "not answered (partial)
                                                //make warning - old one would be equivalent to no Sup response, so warn
                                                elLog.AddWarning(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.WAR_Reference_Blank);
                                            }
                                        }
                                        else
                                        {
                                            // S, M and U are all faults on a single-choice answer.
                                            // Only numeric value tests (and compares) get further
                                            // checks.
                                            if ((deTest.TestType == DefTestTypes.SingleCoded) || (deTest.TestType == DefTestTypes.MultiCoded))
                                            {
                                                //can't have this!
                                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                continue;
                                            }
                                            else if (deTest.TestType == DefTestTypes.NotValid)
                                            {
                                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                continue;
                                            }
                                            else if (deTest.TestRefersToEntry)
                                            {
                                                DefTestValue dtvOne = deTestEntry as DefTestValue;
                                                if (dtvOne != null)
                                                {
                                                    if (!(dtvOne.DefToInteger()))
                                                    {
                                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                        continue;
                                                    }
                                                    // The value must be a response number from 1 to
                                                    // ResponseList.Count. With 4 responses, =0 and =5
                                                    // are both faults, while =1 to =4 pass.
                                                    if ((dtvOne.TestValue < 1) || (dtvOne.TestValue > queVarOne.ResponseList.Count))
                                                    {
                                                        //creep in unknown value eg wrong data type
                                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                        continue;
                                                    }
                                                    //extra checks for supplementaries
                                                    if (pdpCheck.ClassicInput)
                                                        if (wtsSupplemental != WarningsToShow.NoShow)
                                                            if (queVarOne.IsResponseSupplemental((int)dtvOne.TestValue))
                                                            {
                                                                //don't supress warnings for supplemental entries
                                                                elLog.AddWarning(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.WAR_Reference_Supplemental);
                                                                // The supplemental warning is given only under
                                                                // ClassicInput, only when the level is not NoShow,
                                                                // and only when the low value is a supplemental
                                                                // response. The level is also passed to
                                                                // AddWarningSupplemental.
                                                                elLog.AddWarningSupplemental(wtsSupplemental);
                                                            }
                                                    if (deTest.TestType == DefTestTypes.Range)
                                                    {
                                                        // A range must end at or below Count and may not run
                                                        // backwards. The print-only warning looks only at
                                                        // the high end of the range.
                                                        if (dtvOne.TestValueHigh > queVarOne.ResponseList.Count)
                                                        {
                                                            //creep in unknown value eg wrong data type
                                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                            continue;
                                                        }
                                                        if (dtvOne.TestValueHigh < dtvOne.TestValue)
                                                        {
                                                            //creep in unknown value eg wrong data type
                                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Range);
                                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                            continue;
                                                        }
                                                        //extra checks for print onlies
                                                        if (queVarOne.IsResponsePrintOnly((int)dtvOne.TestValueHigh))
                                                        {
                                                            elLog.AddWarning(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.WAR_Reference_PrintOnly);
                                                        }
                                                    }
                                                    //check in range - must be at least 2 options
                                                    //        " -        two special codes have no meaning - their range is not contiguous
                                                    if ((deTest.TestType == DefTestTypes.LessThan) && (dtvOne.TestValue <= 1))
                                                    {
                                                        //creep in unknown value eg wrong data type
                                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                        continue;
                                                    }
                                                    if ((deTest.TestType == DefTestTypes.GreaterThan) && (dtvOne.TestValue >= queVarOne.ResponseList.Count))
                                                    {
                                                        //creep in unknown value eg wrong data type
                                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                        continue;
                                                    }
                                                }
                                                else
                                                {
                                                    //creep in unknown value eg wrong data type
                                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                    // A numeric-looking test that is not a DefTestValue
                                                    // cannot be checked against the response list, so it
                                                    // is reported as a fault.
                                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                    continue;
                                                }
                                            }
                                        }
                                        break;
                                    case AnswerType.Multi:
                                        //only one value is accepted
                                        //can only be used on =
                                        // but can use >=<, give supp etc etc
                                        if (deTest.TestRefersToEntryCompare)
                                        {
                                            // can't use this with
                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Compare);
                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                            continue;

                                        }
                                        if ((deTest.TestType == DefTestTypes.SingleCoded) || (deTest.TestType == DefTestTypes.MultiCoded))
                                        {
                                            //can't have this!
                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                            continue;
                                        }
                                        else if (deTest.TestType == DefTestTypes.Empty)
                                        {
                                            //can only do B for''
                                            // warning if did B for '' and blank was later used
                                            // assume h or was used           
                                            if (queVarOne.HasSupplementalReject)
                                            {
                                                //make warning
                                                elLog.AddWarning(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.WAR_Reference_Blank);
                                            }
                                        }
                                        else if (deTest.TestType == DefTestTypes.NotValid)
                                        {
                                            //can't have this!
                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                            continue;
                                        }
                                        else
                                        {
                                            DefTestValue dtvOne = deTestEntry as DefTestValue;
                                            if (dtvOne != null)
                                            {
                                                if (!(dtvOne.DefToInteger()))
                                                {
                                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                    continue;
                                                }
                                                // Multi-choice value tests follow the same
                                                // numbered-response rules as single choice. The
                                                // value must be 1 to Count, ranges must end at or
                                                // below Count and run forwards, and < and > must
                                                // leave at least one response on the far side.
                                                if ((dtvOne.TestValue < 1) || (dtvOne.TestValue > queVarOne.ResponseList.Count))
                                                {
                                                    //creep in unknown value eg wrong data type
                                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                    continue;
                                                }
                                                //extra checks for supplementaries
                                                if (pdpCheck.ClassicInput)
                                                    if (wtsSupplemental != WarningsToShow.NoShow)
                                                        if (queVarOne.IsResponseSupplemental((int)dtvOne.TestValue))
                                                        {
                                                            elLog.AddWarning(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.WAR_Reference_Supplemental);
                                                            elLog.AddWarningSupplemental(wtsSupplemental);
                                                        }
                                                if (deTest.TestType == DefTestTypes.Range)
                                                {
                                                    if (dtvOne.TestValueHigh > queVarOne.ResponseList.Count)
                                                    {
                                                        //creep in unknown value eg wrong data type
                                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                        continue;
                                                    }
                                                    if (dtvOne.TestValueHigh < dtvOne.TestValue)
                                                    {
                                                        //creep in unknown value eg wrong data type
                                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Range);
                                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                        continue;

                                                    }
                                                    //extra checks for print onlies
                                                    if (queVarOne.IsResponsePrintOnly((int)dtvOne.TestValueHigh))
                                                    {
                                                        elLog.AddWarning(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.WAR_Reference_PrintOnly);
                                                    }
                                                }

                                                //check in range - must be at least 2 options
                                                //        " -        two special codes have no meaning - their range is not contiguous
                                                if ((deTest.TestType == DefTestTypes.LessThan) && (dtvOne.TestValue <= 1))
                                                {
                                                    //creep in unknown value eg wrong data type
                                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                    continue;
                                                }
                                                //check in range - can't reference upper coded
                                                if ((deTest.TestType == DefTestTypes.GreaterThan) && (dtvOne.TestValue >= queVarOne.ResponseList.Count))
                                                {
                                                    //creep in unknown value eg wrong data type
                                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                    continue;
                                                }
                                                //OK, nothing out of range, so don't do anything
                                            }
                                            else
                                            {
                                                //creep in unknown value eg wrong data type
                                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                                continue;
                                            }
                                        }
                                        break;
                                    // Any answer type not listed above is a reference fault.
                                    default:
                                        //unknown
                                        elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                        dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                        continue;
                                }
                                break;
                            // Entries that are neither filters, questions nor variables cannot be
                            // referenced.
                            default:
                                //unknown
                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Reference);
                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                continue;
                        }
                        // Now do compares in two tests
                        // ony allowed if (a) =, (b) of Q or V
                        if (deTest.TestRefersToEntryCompare)
                        {
                            // The second entry of a compare must be a question or variable
                            // answered as single, integer, float, date or time. For example,
                            // comparing against a multi-choice or character answer is an
                            // ERR_Logic_Compare fault.
                            switch (eTwo.EntryType)
                            {
                                case EntryTypes.Question:
                                case EntryTypes.Variable:
                                    QueVarEntry queVarTwo = (QueVarEntry)eTwo;
                                    switch (queVarTwo.AnswerType)
                                    {
                                        case AnswerType.Single:
                                        case AnswerType.Integer:
                                        case AnswerType.Float:
                                        case AnswerType.Date:
                                        case AnswerType.Time:
                                            break;
                                        default:
                                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Compare);
                                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                            // This continue leaves the inner switch and moves on
                                            // to the next test, like the other fault paths.
                                            continue;
                                    }
                                    break;
                                default:
                                    // can't compare, e.g. to Range
                                    elLog.AddFault(indexEntryBase1, strWhatToCheck, deTest.ToString(), AllTexts.ERR_Logic_Compare);
                                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                    continue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //BAD BAD BAD
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_Reference, ex);
                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                return false;
            }
            // This return is reached whenever no exception occurred, even if a test set Faulty.
            // Callers and the next stage must read DefinitionStatus to know whether the references
            // passed.
            return true;
        }

        /// <summary>
        /// Checks that every referenced entry is neither the entry being defined nor, unless
        /// AllowForward is set, one that comes after it. Lookups here use only pdpCheck; a name
        /// that cannot be found returns false at once, and if every check passes the status becomes
        /// AllOK.
        /// </summary>
        public static bool CheckBuildFilterOrder(EntryLog elLog, ProjectDetailsPortable pdpCheck, string strWhatToCheck, int indexEntryBase1,
            bool AllowForward, DefTestCollection dtcToCheck)
        {

            try
            {
                // Check on status flag as can't tell in other checks if there was an underlying field error
                if (dtcToCheck.DefinitionStatus < DefStatus.RefsOK)
                {
                    // The status gate catches any fault left by the reference stage, including
                    // those logged without an early return. A definition that failed there never
                    // reaches AllOK.
                    dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                    return false;
                }
                foreach (DefTest deToCheck in dtcToCheck)
                {
                    if ((deToCheck.TestRefersToEntry) || (deToCheck.TestRefersToEntryCompare))
                    {
                        DefTestEntry OneDefTestEntry = (DefTestEntry)deToCheck;
                        int calcBase1 = 0;
                        // Serial references are given position 0. With a definition position of 1
                        // or more they never count as self or forward references.
                        if (General.IsSerialName(OneDefTestEntry.EntryName))
                        {
                            // Oddity here is that Serial would get a reference to this var
                            calcBase1 = 0;
                        }
                        else
                        {
                            // Positions are looked up again rather than trusted from the last
                            // stage. Unlike the reference stage, no main project is searched, so
                            // the name must exist in pdpCheck.
                            OneDefTestEntry.LastBase1 = pdpCheck.Entries.EntryFindEntryBase1(OneDefTestEntry.EntryName, OneDefTestEntry.LastBase1);
                            if (OneDefTestEntry.LastBase1 <= 0)
                            {
                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deToCheck.ToString(), AllTexts.ERR_Logic_Missing);
                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                return false;
                            }
                            calcBase1 = OneDefTestEntry.LastBase1;
                        }

                        //make sure we do not test on ourselves
                        if (calcBase1 == indexEntryBase1)
                        {
                            // A definition may not test itself. For example, the definition for
                            // entry 7 referring to entry 7 fails with ERR_Logic_Self.
                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deToCheck.ToString(), AllTexts.ERR_Logic_Self);
                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                            return false;
                        }

                        //make sure we test on a previous entry. Comment out for subject routing system
                        if ((calcBase1 > indexEntryBase1) && (!AllowForward))
                        {
                            // When AllowForward is false, references must point backwards. For
                            // example, the definition for entry 7 may use entry 3 but not entry 9.
                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deToCheck.ToString(), AllTexts.ERR_Logic_After);
                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                            return false;
                        }
                    }
                    // Can't add reference to yourself I think
                    if (deToCheck.TestRefersToEntryCompare)
                    {
                        // For compare tests, the second entry gets the same lookup, self and
                        // forward checks. The first entry of a compare was already checked in the
                        // block above.
                        DefTestValueCompare OneDefTestValueCompare = (DefTestValueCompare)deToCheck;
                        int calcBase1 = 0;
                        if (General.IsSerialName(OneDefTestValueCompare.CompareEntryName))
                        {
                            calcBase1 = 0;
                        }
                        else
                        {
                            OneDefTestValueCompare.CompareLastBase1 = pdpCheck.Entries.EntryFindEntryBase1(OneDefTestValueCompare.CompareEntryName, OneDefTestValueCompare.CompareLastBase1);
                            if (OneDefTestValueCompare.CompareLastBase1 <= 0)
                            {
                                //creep in unknown value eg wrong data type
                                elLog.AddFault(indexEntryBase1, strWhatToCheck, deToCheck.ToString(), AllTexts.ERR_Logic_Missing);
                                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                                return false;
                            }
                            calcBase1 = OneDefTestValueCompare.CompareLastBase1;
                        }
                        //make sure we do not test on ourselves
                        if (calcBase1 == indexEntryBase1)
                        {
                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deToCheck.ToString(), AllTexts.ERR_Logic_Self);
                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                            return false;
                        }

                        //make sure we test on a previous entry. Comment out for subject routing system
                        if ((calcBase1 > indexEntryBase1) && (!AllowForward))
                        {
                            elLog.AddFault(indexEntryBase1, strWhatToCheck, deToCheck.ToString(), AllTexts.ERR_Logic_After);
                            dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //BAD BAD BAD
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_Missing, ex);
                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                return false;
            }
            // The status reaches AllOK only after every reference passed both checks. Tidying
            // requires exactly this value.
            dtcToCheck.DefinitionStatus = DefStatus.AllOK;
            return true;
        }

        /// <summary>
        /// Rewrites a fully checked definition into a simpler form. First TidyUpDefinition is
        /// called on the collection, then less-than and greater-than tests on list-response
        /// questions or variables are turned into explicit ranges of response numbers.
        /// </summary>
        public static bool CheckBuildFilterTidy(EntryLog elLog, ProjectDetailsPortable pdpCheck, string strWhatToCheck,
            int indexEntryBase1, DefTestCollection dtcToCheck)
        {
            try
            {
                // Anything short of AllOK is left untouched, and false is returned without a log
                // entry or a status change.
                if (dtcToCheck.DefinitionStatus != DefStatus.AllOK)
                    return false;

                // first the easy one - compress stuff
                dtcToCheck.TidyUpDefinition();

                // Now look for entry references and see if we can address them as item positions
                for (int i = 0; i < dtcToCheck.Count; i++)
                {
                    DefTest deToCheck = dtcToCheck[i];
                    if ((deToCheck.TestRefersToEntry) || (deToCheck.TestRefersToEntryCompare))
                    {
                        DefTestEntry deTestEntry = (DefTestEntry)deToCheck;
                        Entry eOne = null;

                        if (General.IsSerialName(deTestEntry.EntryName))
                        {
                            eOne = pdpCheck.MakeSerialEntry();
                        }
                        else
                        {
                            // Names are looked up again in pdpCheck only. A name that is not found
                            // leaves eOne null, and the test is kept as it is.
                            deTestEntry.LastBase1 = pdpCheck.Entries.EntryFindEntryBase1(deTestEntry.EntryName, deTestEntry.LastBase1);
                            if (deTestEntry.LastBase1 > 0)
                            {
                                eOne = pdpCheck.Entries[deTestEntry.LastBase1 - 1];
                            }
                        }
                        if ((eOne != null) && (eOne.IsQuestionOrVariable))
                        {
                            QueVarEntry queVarOne = (QueVarEntry)eOne;
                            if (eOne.HasResponseFromList)
                            {
                                // A less-than test on a list answer becomes a range from 1 up to
                                // one below the value. For example, <3 becomes 1 to 2, keeping the
                                // test's negation.
                                if (deTestEntry.TestType == DefTestTypes.LessThan)
                                {
                                    DefTestValue OneDefTestValue = (DefTestValue)deTestEntry;
                                    DefTestValue OneDefTestValueII = new DefTestValue(OneDefTestValue.EntryName, OneDefTestValue.TestIsNegative,
                                        1.0, OneDefTestValue.TestValue - 1);
                                    //no need to check, but pretty him up
                                    OneDefTestValueII.DefToInteger();
                                    dtcToCheck[i] = OneDefTestValueII;
                                }
                                // A greater-than test becomes a range from one above the value up
                                // to the number of responses. For example, with 5 responses, >3
                                // becomes 4 to 5.
                                if (deTestEntry.TestType == DefTestTypes.GreaterThan)
                                {
                                    DefTestValue OneDefTestValue = (DefTestValue)deTestEntry;
                                    DefTestValue OneDefTestValueII = new DefTestValue(OneDefTestValue.EntryName, OneDefTestValue.TestIsNegative,
                                        OneDefTestValue.TestValue + 1, queVarOne.ResponseList.Count);
                                    OneDefTestValueII.DefToInteger();
                                    // The original test is replaced in place at the same index, so
                                    // the token order and the surrounding operators and
                                    // parentheses are unchanged.
                                    dtcToCheck[i] = OneDefTestValueII;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //BAD BAD BAD
                elLog.AddFault(indexEntryBase1, strWhatToCheck, null, AllTexts.ERR_Logic_Reference, ex);
                // An exception during tidying marks the definition Faulty, so a partly rewritten
                // collection is not left at AllOK.
                dtcToCheck.DefinitionStatus = DefStatus.Faulty;
                return false;
            }
            // Success leaves the status at AllOK, the same value that was required on entry.
            dtcToCheck.DefinitionStatus = DefStatus.AllOK;

            return true;
        }

    }
}
