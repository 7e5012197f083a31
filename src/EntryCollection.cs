/*
 * Holds the ordered list of question, filter, variable and program entries and finds entries by
 * name, ignoring case. Lookups return 1-based positions, with 0 meaning not found. A lookup tries
 * a caller's last-known position first, then a map from upper-cased names to positions, then a
 * full scan that refills the map. Any map hit is rechecked against the list, because the list can
 * be reordered without the map being told. Dependency methods look through filter tests, routing,
 * base filters, arithmetic terms and bracketed carry-forward text to find which entries mention a
 * name. EntryPositionFilterBase1 uses those references to move a filter to the earliest place
 * after everything it depends on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// //////////////////////////////////////////////////////////////////////////
    /// EntryCollection
    /// </summary>

    [DataContract]
    [XmlSerializerFormat]
    public class EntryCollection : List<Entry>
    {
        /// <summary>
        /// dictBase1
        /// </summary>
        private readonly Dictionary<string, int> dictBase1; // Dict of entrys containing upper case & Base1 - If deleted, may not be rebuilt, so might point to no entry - Check name length

        /// <summary>
        /// EntryCollection
        /// </summary>
        public EntryCollection() : base()
        {
            // Keys are entry names upper-cased with ToUpper, and values are 1-based positions.
            // Entries can move without this map being updated, so each hit is checked against the
            // list before use.
            dictBase1 = new Dictionary<string, int>();
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public EntryCollection Clone()
        {
            // The clone starts with an empty name map, which fills as lookups run or when
            // AddAllToDict is called.
            EntryCollection ec = new EntryCollection();

            foreach (Entry e in this)
            {
                ec.Add(e.Clone());
            }
            return ec;
        }

        /// <summary>
        /// AddAllToDict
        /// </summary>
        public void AddAllToDict()
        {
            // Clearing first drops stale positions. AddToDict keeps the first key it sees, so when
            // two names differ only by case the earlier entry wins.
            dictBase1.Clear();
            for (int ib = 0; ib < Count; ib++)
            {
                // Positions are stored 1-based, matching what the lookup methods return.
                AddToDict(this[ib], ib + 1);
            }
        }

        /// <summary>
        /// AddToDict
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="indexBase1"></param>
        public void AddToDict(Entry entry, int indexBase1)
        {
            // Null entries, program entries and blank names are never cached. An existing key is
            // left alone, so the first position recorded for a name stays.
            if (entry != null && entry.EntryType != EntryTypes.Program)
            {
                if (!String.IsNullOrWhiteSpace(entry.Name))
                {
                    string ucasename = entry.Name.ToUpper();
                    if (!dictBase1.TryGetValue(ucasename, out _))
                    {
                        dictBase1.Add(ucasename, indexBase1);
                    }
                }
            }
        }

        /// <summary>
        /// GetEntry
        /// </summary>
        /// <param name="nameToFind"></param>
        /// <returns></returns>
        public Entry GetEntry(string nameToFind)
        {
            // A lookup result of 0 means not found and becomes null. Any other value is turned
            // from a 1-based position into the list index.
            int buf = EntryFindEntryBase1(nameToFind, 0);
            if (buf <= 0)
            {
                return null;
            }
            return this[buf - 1];
        }

        /// <summary>
        /// GetEntry
        /// </summary>
        /// <param name="nameToFind"></param>
        /// <param name="lastKnownBase1"></param>
        /// <returns></returns>
        public Entry GetEntry(string nameToFind, int lastKnownBase1)
        {
            // The hint is the caller's last known 1-based position; 0 skips the direct check.
            int buf = EntryFindEntryBase1(nameToFind, lastKnownBase1);
            if (buf <= 0)
            {
                return null;
            }
            return this[buf - 1];
        }

        /// <summary>
        /// EntryFindEntryBase1
        /// </summary>
        /// <param name="nameToFind"></param>
        /// <returns></returns>
        public int EntryFindEntryBase1(string nameToFind)
        {
            return EntryFindEntryBase1(nameToFind, 0);
        }

        /// <summary>
        /// EntryFindEntryBase1
        /// </summary>
        /// <param name="nameToFind"></param>
        /// <param name="lastKnownBase1"></param>
        /// <returns></returns>
        public int EntryFindEntryBase1(string nameToFind, int lastKnownBase1)
        {
            try
            {
                // First check for any out of range problems/invalids
                if (String.IsNullOrEmpty(nameToFind))
                {
                    // Null or empty names return 0 without touching the map.
                    return 0;
                }

                // See if fast answer - last index in range, we only need to test for right name
                if (lastKnownBase1 > 0 && lastKnownBase1 <= Count)
                {
                    // Example: name "age" with hint 3 returns 3 at once if the third entry is
                    // named "AGE". A hint of 0, or one beyond Count, is ignored.
                    if (String.Compare(this[lastKnownBase1 - 1].Name, nameToFind, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        return lastKnownBase1;
                    }
                }

                // Next fastest, go to dictionary
                string ucasename = nameToFind.ToUpper();
                if (dictBase1.TryGetValue(ucasename, out int index))
                {
                    // Check in range & right name - Quick
                    if (index > 0 && index <= Count)
                    {
                        // A cached position past the end, or one that now holds another name, is
                        // stale, as happens after inserts or removals shift entries.
                        if (String.Compare(this[index - 1].Name, nameToFind, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            return index;
                        }
                    }
                    // Found but has been amended since
                    dictBase1.Remove(ucasename);    // No longer in list
                }

                // Not in our fast Dict, so go search - This can be slower, but rare
                for (int ii = 0; ii < Count; ii++)
                {
                    // The scan returns the first match. Example: after an insert at the front, a
                    // cached 4 for "Q3" is stale, so the scan finds Q3 at 5 and caches 5.
                    if (String.Compare(this[ii].Name, nameToFind, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        if (this[ii].EntryType != EntryTypes.Program)   // Cannot go in dict
                        {
                            // The key is absent at this point: either the map never had it or the
                            // stale entry was just removed. Add therefore cannot hit a duplicate
                            // key.
                            dictBase1.Add(ucasename, ii + 1); // Not there already, or we would not have got here
                        }
                        // Program entries are still returned here, just not cached, so each lookup
                        // finds them by this slower scan.
                        return ii + 1;
                    }
                }

                // Some Universes put arithmetic on multihop answer names - Look for that
                int len = nameToFind.Length;
                // Example: "Q5%A" is looked up as "Q5_A". The length test needs at least one
                // character before the '%'. A match is returned but not cached.
                if (len > 2 && char.IsLetter(nameToFind[len - 1]) && nameToFind[len - 2] == '%')
                {
                    string sb = nameToFind.Substring(0, len - 2) + "_" + nameToFind[len - 1];
                    for (int ij = 0; ij < Count; ij++)
                    {
                        if (string.Compare(this[ij].Name, sb, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            return ij + 1;
                        }
                    }
                }
            }
            catch
            {
                // Any exception during the lookup surfaces as an ArgumentException carrying the
                // program-fail text instead of its original type.
                throw new ArgumentException(AllTexts.ERR_Program_Fail + " - EntryFindEntryBase1");
            }
            return 0;   // Not found
        }

        /// <summary>
        /// IsNameUsed
        /// </summary>
        /// <param name="nameToFind"></param>
        /// <returns></returns>
        public bool IsNameUsed(string nameToFind)
        {
            // A plain scan of every entry, program entries included, that does not use the map.
            // Exceptions are swallowed and read as not used.
            try
            {
                for (int ii = 0; ii < Count; ii++)
                {
                    if (String.Compare(this[ii].Name, nameToFind, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;   // Not found
        }

        /// <summary>
        /// HasVerbatimEntries
        /// </summary>
        /// <returns></returns>
        public bool HasVerbatimEntries()
        {
            try
            {
                for (int ii = 0; ii < Count; ii++)
                {
                    // Stops at the first entry with a verbatim answer type. An empty list or an
                    // exception gives false.
                    if (this[ii].AnswerType == AnswerType.Verbatim)
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// WhereToPutQuestionBase1
        /// </summary>
        /// <param name="suggestedBase1"></param>
        /// <returns></returns>
        public int WhereToPutQuestionBase1(int suggestedBase1)
        {
            // Clamps the suggestion to the range 1 to Count+1, then returns the first non-filter
            // position at or after it. Example: with Count 5 and filters at 3 and 4, suggestion 3
            // returns 5 and suggestion 10 returns 6.
            int workingBase0 = suggestedBase1 - 1;
            if (workingBase0 > Count)
            {
                workingBase0 = Count;
            }
            if (workingBase0 < 0)
            {
                workingBase0 = 0;   // No negative
            }
            for (int i = workingBase0; i < Count; i++)
            {
                Entry eCheck = this[i];
                if (eCheck.EntryType != EntryTypes.Filter)
                {
                    return (i + 1);
                }
            }
            return Count + 1;   // After the last question
        }

        /// <summary>
        /// EntryPositionFilterBase1
        /// </summary>
        /// <param name="feToMove"></param>
        /// <returns></returns>
        public int EntryPositionFilterBase1(FilterEntry feToMove)      // Returns new position
        {
            // Returns 0 when the filter is not in this list; otherwise returns the filter's
            // 1-based position after any move.
            int moveFrom1 = IndexOf(feToMove) + 1;
            if (moveFrom1 <= 0)
            {
                return 0;
            }

            DefTestEntry dteHigh = null;        // Highest we can go
            // Lower bound for the new position: one past the latest entry the filter's tests name,
            // or 1 when they name none.
            int whereToGoNotBefore = 1;

            // First see what filter depends on most recently
            if (feToMove.dtc != null)
            {
                foreach (DefTest defTest in feToMove.dtc)
                {
                    if (defTest.TestRefersToEntry || defTest.TestRefersToEntryCompare)
                    {
                        DefTestEntry dte = (DefTestEntry)defTest;
                        // Each test's stored position is refreshed as a side effect, so later
                        // lookups from that test start with a current hint.
                        dte.LastBase1 = EntryFindEntryBase1(dte.EntryName, dte.LastBase1);
                        if (dte.LastBase1 + 1 > whereToGoNotBefore)
                        {
                            whereToGoNotBefore = dte.LastBase1 + 1;  // Before here NOT Allowed
                        }
                    }
                    if (defTest.TestRefersToEntryCompare)
                    {
                        // Compare tests are also entry tests. Both the tested entry and the entry
                        // it is compared against raise the lower bound.
                        DefTestValueCompare dte = (DefTestValueCompare)defTest;
                        dte.CompareLastBase1 = EntryFindEntryBase1(dte.CompareEntryName, dte.CompareLastBase1);
                        if (dte.CompareLastBase1 + 1 > whereToGoNotBefore)
                        {
                            whereToGoNotBefore = dte.CompareLastBase1 + 1;  // Before here NOT Allowed
                        }
                    }
                }
                // The moving filter's first entry test, used below to order it against
                // neighbouring filters; null when it has none.
                dteHigh = feToMove.dtc.GetFirstWithEntry();
            }

            // Now see, in descending order, so long as everything else below also depends - Allow multiple jumps
            bool filterShouldRemainInSameSpot = false;

            // Walks forward from the lower bound through a run of filters. The target is pushed
            // past each filter the moving filter should follow, and reaching its own position
            // means it stays.
            for (int i = whereToGoNotBefore; i <= Count; i++)
            {
                if (i == moveFrom1)
                {
                    filterShouldRemainInSameSpot = true;
                    break;      // Should stay
                }

                Entry entryHere = this[i - 1];
                if (entryHere.EntryType != EntryTypes.Filter)
                {
                    // A non-filter entry ends the run, so the filter goes just before that entry.
                    break;
                }

                FilterEntry feHere = (FilterEntry)entryHere;        // Other filter
                DefTestEntry dteThis = null;
                if (feHere.dtc != null)
                {
                    dteThis = feHere.dtc.GetFirstWithEntry();
                }

                // If no responses but previous do
                if (dteHigh == null && dteThis != null)
                {
                    // A filter without entry tests goes ahead of a filter that has them.
                    break;
                }   // Sorted

                if (dteThis == null)
                {
                    // Filters without entry tests are stepped over, whatever tests the moving
                    // filter has.
                    whereToGoNotBefore = i + 1;
                    continue;
                }     // No tests - So never used - Go above it
                // The other filter's first entry test gets a fresh position before the comparison.
                dteThis.LastBase1 = EntryFindEntryBase1(dteThis.EntryName, dteThis.LastBase1);

                // A negative result means the moving filter belongs before this one. Zero or
                // positive moves the target past it.
                int iSame = DefTest.DoCompare(dteHigh, dteThis);
                if (iSame < 0)
                {
                    break;
                }     // Should be below it - So exit

                whereToGoNotBefore = i + 1; // This filter can be not below this one, so we change index before moving on - This is NOT insert
            }

            // If staying here, then change what is effectively position to put back here
            if (filterShouldRemainInSameSpot)
            {
                // Every filter between the lower bound and this filter should stay ahead of it, so
                // it does not move.
                whereToGoNotBefore = moveFrom1;
            }

            if (whereToGoNotBefore != moveFrom1)     // Did we move it
            {
                // For insert, force it above it if not already
                if (whereToGoNotBefore > moveFrom1)
                {
                    // Removing the filter shifts every later entry up by one, so a forward target
                    // drops by one. Example: a filter at 2 depends on the entry at 6, and a
                    // question sits at 7. The target becomes 7, then 6, and the filter lands right
                    // after that entry, which is now at 5.
                    whereToGoNotBefore--;
                }

                Remove(feToMove);
                // Insert takes a 0-based index, so one is subtracted from the 1-based position.
                Insert(whereToGoNotBefore - 1, feToMove);
            }
            return whereToGoNotBefore;
        }

        /// <summary>
        /// GetDependantEntries
        /// </summary>
        /// <param name="ecTo"></param>
        /// <returns></returns>
        public EntryCollection GetDependantEntries(EntryCollection ecTo)
        {
            // Starts from the given entries and scans this list from last to first. An entry is
            // added when something already collected refers to its name, and added entries join
            // the set checked for earlier positions. Example: with target Q3 referring to Q2, and
            // Q2 referring to Q1, one pass collects Q3, Q2 and Q1.
            EntryCollection ecDependant = new EntryCollection();

            foreach (Entry e in ecTo)
            {
                ecDependant.Add(e);
            }

            for (int i = Count - 1; i >= 0; i--)
            {
                foreach (Entry e in ecDependant)
                {
                    if (DoesEntryReferToName(this[i].Name, e))    // Entry depends on its name
                    {
                        ecDependant.Add(this[i]);
                        // The foreach enumerates the list that was just added to, so it must stop
                        // at once. Continuing the loop after Add would throw
                        // InvalidOperationException.
                        break;  // From below loop
                    }
                }
            }

            return ecDependant;
        }

        /// <summary>
        /// GetDependantEntries
        /// </summary>
        /// <param name="entryTo"></param>
        /// <returns></returns>
        public EntryCollection GetDependantEntries(Entry entryTo, bool Indirect)
        {
            // The same backward scan for one entry. A direct reference from entryTo always adds
            // the entry, and with Indirect set, a reference from anything already collected also
            // counts.
            EntryCollection ecDependant = new EntryCollection
            {
                entryTo
            };

            for (int i = Count - 1; i >= 0; i--)
            {
                if (DoesEntryReferToName(this[i].Name, entryTo))    // Entry depends on its name
                {
                    ecDependant.Add(this[i]);
                }
                else if (Indirect)
                {
                    foreach (Entry e in ecDependant)
                    {
                        if (DoesEntryReferToName(this[i].Name, e))    // Entry depends on its name
                        {
                            ecDependant.Add(this[i]);
                            // Stops enumerating the list it has just grown, for the same reason as
                            // in the overload above.
                            break;  // From below loop
                        }
                    }
                }
            }
            return ecDependant;
        }

        /// <summary>
        /// DoesEntryReferToName - Need to be able to detect renaming to avoid conflicting result names
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="entryFrom"></param>
        /// <returns></returns>
        public bool DoesEntryReferToName(string Name, Entry entryFrom)
        {
            // Any exception while inspecting the entry is swallowed and reads as no reference.
            // Program entries and unlisted types give false.
            try
            {
                switch (entryFrom.EntryType)
                {
                    case EntryTypes.Filter:
                        FilterEntry fe = (FilterEntry)entryFrom;

                        if (fe.dtc != null)
                        {
                            foreach (DefTest defTest in fe.dtc)
                            {
                                // Entry tests name one entry. Compare tests are cast both ways so
                                // that the entry they compare against is checked too.
                                if (defTest.TestRefersToEntry || defTest.TestRefersToEntryCompare)
                                {
                                    DefTestEntry dte = (DefTestEntry)defTest;
                                    if (String.Compare(dte.EntryName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        return true;
                                    }
                                }
                                if (defTest.TestRefersToEntryCompare)
                                {
                                    DefTestValueCompare dtv = (DefTestValueCompare)defTest;
                                    if (String.Compare(dtv.CompareEntryName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }

                        // Bracketed references in the filter's own text also count.
                        if (DoesTextReferToName(Name, fe.Text))
                        {
                            return true;
                        }
                        break;
                    case EntryTypes.Question:
                        QuestionEntry qe = (QuestionEntry)entryFrom;

                        // Question checks, in order: code-to entry, preselect source, applied
                        // bases, question and instruction text, routing to a question, then each
                        // listed response's text, routing and base filter.
                        if (String.Compare(qe.strCodeToEntryName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            return true;
                        }

                        if (qe.EntryPreSelect != null && qe.EntryPreSelect.RefersToEntry)
                        {
                            if (String.Compare(qe.EntryPreSelect.SelectFromEntryName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                return true;
                            }
                        }

                        if (qe.HasFiltersApplied)
                        {
                            foreach (BaseFilter bfCheck in qe.FiltersApplied.BaseList)
                            {
                                if (String.Compare(bfCheck.BaseName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    return true;
                                }
                            }
                        }

                        if (DoesTextReferToName(Name, qe.Text))
                        {
                            return true;
                        }
                        if (qe.Instruct != null)
                        {
                            if (DoesTextReferToName(Name, qe.Instruct.Text))
                            {
                                return true;
                            }
                        }

                        if (qe.RoutingAfter != null && qe.RoutingAfter.RoutingType == RoutingTypes.Question)
                        {
                            if (String.Compare(qe.RoutingAfter.RoutingText, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                return true;
                            }
                        }

                        if (qe.HasResponseFromList && qe.ResponseList != null)
                        {
                            // Runs 1-based and reads item i - 1, so it covers every response.
                            for (int i = 1; i <= qe.ResponseList.Count; i++)
                            {
                                QuestionResponse qr = (QuestionResponse)qe.ResponseList[i - 1];

                                if (DoesTextReferToName(Name, qr.Text))
                                {
                                    return true;
                                }
                                if (qr.RoutingAfter != null && qr.RoutingAfter.RoutingType == RoutingTypes.Question)
                                {
                                    if (String.Compare(qr.RoutingAfter.RoutingText, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        return true;
                                    }
                                }
                                if (qr.BaseFilter != null)
                                {
                                    if (String.Compare(qr.BaseFilter.BaseName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        break;
                    case EntryTypes.Variable:
                        VariableEntry ve = (VariableEntry)entryFrom;

                        // Variable checks, in order: applied bases, text, arithmetic terms naming
                        // an entry, then each listed response's text and tests.
                        if (ve.HasFiltersApplied)
                        {
                            foreach (BaseFilter bfCheck in ve.FiltersApplied.BaseList)
                            {
                                if (String.Compare(bfCheck.BaseName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    return true;
                                }
                            }
                        }

                        if (DoesTextReferToName(Name, ve.Text))
                        {
                            return true;
                        }

                        if (ve.HasResponseAsValue && ve.dac != null)
                        {
                            foreach (DefArith da in ve.dac)
                            {
                                // Only value-entry, count and score terms carry an entry name;
                                // other arithmetic terms are skipped.
                                if (da.ArithType == DefArithTypes.ValueEntry || da.ArithType == DefArithTypes.FunctionCount || da.ArithType == DefArithTypes.FunctionScore)
                                {
                                    DefArithEntry dae = (DefArithEntry)da;
                                    if (String.Compare(dae.EntryName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }

                        if (ve.HasResponseFromList && ve.ResponseList != null)
                        {
                            for (int i = 1; i <= ve.ResponseList.Count; i++)
                            {
                                VariableResponse vr = (VariableResponse)ve.ResponseList[i - 1];

                                if (DoesTextReferToName(Name, vr.Text))
                                {
                                    return true;
                                }

                                if (vr.dtc != null)
                                {
                                    foreach (DefTest defTest in vr.dtc)
                                    {
                                        if (defTest.TestRefersToEntry || defTest.TestRefersToEntryCompare)
                                        {
                                            DefTestEntry dte = (DefTestEntry)defTest;
                                            if (String.Compare(dte.EntryName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                            {
                                                return true;
                                            }
                                        }
                                        if (defTest.TestRefersToEntryCompare)
                                        {
                                            DefTestValueCompare dtv = (DefTestValueCompare)defTest;
                                            if (String.Compare(dtv.CompareEntryName, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // Ignore Program entry
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// DoesTextReferToName
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="TextToScan"></param>
        /// <returns></returns>
        public bool DoesTextReferToName(string Name, string TextToScan)
        {
            try
            {
                if (TextToScan != null)
                {
                    // Text without '[' cannot hold a carry-forward reference, so the regex is not
                    // run.
                    if (TextToScan.IndexOf('[') >= 0)
                    {
                        MatchCollection mc = RegexStore.regexCarryForwardCheck.Matches(TextToScan);
                        foreach (Match m in mc)
                        {
                            // The first and last characters of the "carry" group are dropped as
                            // brackets, and anything after the first space is cut off. Example:
                            // "[Q12 total]" reduces to "Q12".
                            string matchString = m.Result("${carry}");
                            string matchStringNoBracket = matchString.Substring(1, matchString.Length - 2);  // Without brackets
                            int p = matchStringNoBracket.IndexOf(' ');
                            if (p >= 0)
                            {
                                matchStringNoBracket = matchStringNoBracket.Substring(0, p);    // Remove Any text after name
                            }
                            if (String.Compare(matchStringNoBracket, Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// BaseTextUse
        /// </summary>
        /// <param name="fab"></param>
        /// <returns></returns>
        public string BaseTextUse(FiltersAppliedBlock fab)
        {
            // An explicit base text wins. Otherwise one is built from the whole-entry base filters
            // after their positions are refreshed.
            if (String.IsNullOrEmpty(fab.BaseText))
            {
                string s = "";

                BaseSetAllBase1(fab.BaseList);
                // Each qualifying filter overwrites s, so the last whole-entry filter whose entry
                // has non-blank text decides the result. Example: NotWholeEntry on an entry with
                // text "Adults" gives the logic-not text, a space, then "Adults".
                foreach (BaseFilter bf in fab.BaseList)
                {
                    if (bf.FilterType == FilterTypes.WholeEntry || bf.FilterType == FilterTypes.NotWholeEntry)
                    {
                        // Position 0 means the base name was not found, so that filter adds
                        // nothing.
                        if (bf.LastBase1 > 0)
                        {
                            Entry e = this[bf.LastBase1 - 1];
                            if (!string.IsNullOrWhiteSpace(e.Text))
                            {
                                if (bf.FilterType == FilterTypes.NotWholeEntry)
                                {
                                    s = AllTexts.INF_Logic_Not + " " + e.Text;
                                }
                                else
                                {
                                    s = e.Text;
                                }
                            }
                        }
                    }
                }
                return s;
            }
            else
            {
                return fab.BaseText;
            }
        }

        /// <summary>
        /// BasesTidy
        /// </summary>
        /// <param name="fab"></param>
        public void BasesTidy(FiltersAppliedBlock fab)
        {
            // Tidies the block's base list with allowBoth set to false.
            BasesTidy(fab.BaseList, false);
        }

        /// <summary>
        /// BasesTidy
        /// </summary>
        /// <param name="bfc"></param>
        public void BasesTidy(BaseFilterCollection bfc, bool allowBoth)
        {
            // Base positions are refreshed before the collection tidies itself.
            BaseSetAllBase1(bfc);
            bfc.BasesTidy(allowBoth);
        }

        /// <summary>
        /// BaseSetAllBase1
        /// </summary>
        /// <param name="bfc"></param>
        public void BaseSetAllBase1(BaseFilterCollection bfc)
        {
            foreach (BaseFilter bf in bfc)
            {
                // Only whole-entry filter types name an entry; other filters keep their LastBase1
                // unchanged.
                if (bf.FilterType == FilterTypes.WholeEntry || bf.FilterType == FilterTypes.NotWholeEntry)
                {
                    // The stored position serves as the hint, and 0 is stored when the name no
                    // longer exists.
                    bf.LastBase1 = EntryFindEntryBase1(bf.BaseName, bf.LastBase1);
                }
            }
        }

        /// <summary>
        /// GetAllSpecialResponseNumbers
        /// </summary>
        public void GetAllSpecialResponseNumbers()
        {
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    // Entries that are not questions give null from the cast and are skipped.
                    QuestionEntry q = this[i] as QuestionEntry;
                    if (q != null)
                    {
                        // The try wraps the whole loop, so an exception from one question quietly
                        // stops the questions after it from being processed.
                        q.GetSpecialResponseNumbers();
                    }
                }
            }
            catch
            { }
        }
    }
}
