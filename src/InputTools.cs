/*
 * Helpers for the data input window. Five checks decide whether an entry on the current screen
 * depends on another entry placed earlier on that same screen, through carry-forward [name] text,
 * base filters, preselection, filter tests, or variable tests and arithmetic. Each check finds the
 * entry through IweiListRandomDo, takes the screen's first position from
 * IweAll[0].IndexRandomEntry, shares IsEntryOnScreen for the name lookup and returns true at the
 * first hit. Other helpers collect an entry's selected responses, classify input statuses and
 * create an empty data file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;


namespace VeldaTro.Britenix.Portable.Library
{
    public class InputTools
    {

        /// <summary>
        /// Check given entry for need to carry-forward and a current [notation].
        /// </summary>
        /// <param name="iwi">Entire input window state.</param>
        /// <param name="indexRandomToCheck">Entry in random list to check.</param>
        /// <returns>Flag denoting whether carry-forward action is required.</returns>
        public static bool CarryForwardCheck(InputWindowInfo iwi, int indexRandomToCheck)
        {
            // With no entries on the screen, there is nothing earlier to depend on.
            if (iwi.IweAll == null || iwi.IweAll.Count == 0)
            {
                return false;
            }
            bool Result = false;
            // indexRandomToCheck is a position in the randomised display order, not an entry
            // index; IndexEntry maps it back into Pdp.Entries. Unlike the other checks, this
            // lookup is outside any try, so an out-of-range position throws to the caller.
            InputWindowEntryInfo iweiE = iwi.IweiListRandomDo[indexRandomToCheck];
            // Hidden entries never need carry-forward handling.
            if (!iweiE.ShowEntry)
            {
                return Result;
            }
            Entry entry = iwi.Pdp.Entries[iweiE.IndexEntry];

            // Position of the first entry on this screen. IsEntryOnScreen searches from here up
            // to, but not including, the checked position.
            int First = iwi.IweAll[0].IndexRandomEntry;

            // Check main text.
            string strText = entry.Text;
            // Contains("[") is a cheap test before the regular expression runs. Texts are checked
            // in this order: main text, question instruction, then response texts, and the first
            // hit returns.
            if (!string.IsNullOrEmpty(strText) && strText.Contains("["))
            {
                if (CarryForwardCheckText(iwi, indexRandomToCheck, First, strText))
                {
                    return true;
                }
            }

            if (entry.EntryType == EntryTypes.Question)
            {
                // Only questions carry an instruction text.
                QuestionEntry qe = (QuestionEntry)entry;
                if (qe.Instruct != null && !string.IsNullOrEmpty(qe.Instruct.Text))
                {
                    if (qe.Instruct.Text.Contains("["))
                    {
                        if (CarryForwardCheckText(iwi, indexRandomToCheck, First, qe.Instruct.Text))
                        {
                            return true;
                        }
                    }
                }
            }

            // Response texts are checked for questions and variables alike; IsQuestionOrVariable
            // guards the cast to QueVarEntry.
            if (entry.IsQuestionOrVariable)
            {
                QueVarEntry qve = (QueVarEntry)entry;
                if (qve.HasOnePlusResponses)
                {
                    foreach (Response resp in qve.ResponseList)
                    {
                        if (!string.IsNullOrEmpty(resp.Text) && resp.Text.Contains("["))
                        {
                            if (CarryForwardCheckText(iwi, indexRandomToCheck, First, resp.Text))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return Result;
        }


        /// <summary>
        /// Specific check of a text string for need to carry-forward and a current [notation].
        /// </summary>
        private static bool CarryForwardCheckText(InputWindowInfo iwi, int indexRandomToCheck, int First, string strText)
        {
            // Each match's carry group is expected to hold a bracketed name. The first and last
            // characters are dropped, and everything from the first space on is ignored. Example:
            // "[Q5 total]" becomes "Q5 total", then "Q5", which is looked up among earlier entries
            // on the screen. Any exception, such as a capture shorter than two characters, ends
            // the scan with false.
            try
            {
                // Search for all carry-forward values in the source text.
                MatchCollection mc = RegexStore.regexCarryForwardAll.Matches(strText);
                foreach (System.Text.RegularExpressions.Match match in mc)
                {
                    // Result gives an empty string when the carry group did not take part in the
                    // match, so such matches are skipped.
                    if (match.Result("${carry}") != "")
                    {
                        string strEntryName = match.Result("${carry}");
                        // Strip out the [] characters.
                        string strCarryName = strEntryName.Substring(1, strEntryName.Length - 2);
                        // Prune any extraneous material past the next space character first.
                        int pos = strCarryName.IndexOf(' ');
                        if (pos >= 0)
                        {
                            strCarryName = strCarryName.Substring(0, pos);
                        }

                        if (IsEntryOnScreen(iwi, indexRandomToCheck, First, strCarryName))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Check given entry for need to use a Filters settings.
        /// </summary>
        /// <param name="iwi">Entire input window state.</param>
        /// <param name="indexRandomToCheck">Entry in random list to check.</param>
        /// <returns>Flag denoting whether Filters action is required.</returns>
        public static bool FilterUsedCheck(InputWindowInfo iwi, int indexRandomToCheck)
        {
            if (iwi.IweAll == null || iwi.IweAll.Count == 0)
            {
                return false;
            }
            // Same early exits and lookups as CarryForwardCheck, but inside a try, so any
            // exception makes this check return false.
            try
            {
                InputWindowEntryInfo iweiE = iwi.IweiListRandomDo[indexRandomToCheck];
                if (!iweiE.ShowEntry)
                {
                    return false;
                }
                Entry entry = iwi.Pdp.Entries[iweiE.IndexEntry];

                int First = iwi.IweAll[0].IndexRandomEntry;

                if (entry.EntryType == EntryTypes.Question)
                {
                    QuestionEntry qe = (QuestionEntry)entry;
                    // Each applied base filter names an entry by BaseName; a match with an earlier
                    // entry on this screen counts as a dependency.
                    if (qe.HasFiltersApplied)
                    {
                        foreach (BaseFilter bse in qe.FiltersApplied.BaseList)
                        {
                            if (IsEntryOnScreen(iwi, indexRandomToCheck, First, bse.BaseName))
                            {
                                return true;
                            }
                        }
                    }

                    // Each response may carry its own base filter. Every response is cast to
                    // QuestionResponse, so a response of another type throws and the check returns
                    // false.
                    if (qe.HasOnePlusResponses)
                    {
                        foreach (Response resp in qe.ResponseList)
                        {
                            QuestionResponse Qresp = (QuestionResponse)resp;
                            if (Qresp.BaseFilter != null)
                            {
                                if (IsEntryOnScreen(iwi, indexRandomToCheck, First, Qresp.BaseFilter.BaseName))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Check given entry for need to use a Prechoose settings.
        /// </summary>
        /// <param name="iwi">Entire input window state.</param>
        /// <param name="indexRandomToCheck">Entry in random list to check.</param>
        /// <returns>Flag denoting whether Prechoose action is required.</returns>
        public static bool PreSelectCheck(InputWindowInfo iwi, int indexRandomToCheck)
        {
            if (iwi.IweAll == null || iwi.IweAll.Count == 0)
            {
                return false;
            }
            try
            {
                InputWindowEntryInfo iweiE = iwi.IweiListRandomDo[indexRandomToCheck];
                if (!iweiE.ShowEntry)
                {
                    return false;
                }
                Entry entry = iwi.Pdp.Entries[iweiE.IndexEntry];

                int First = iwi.IweAll[0].IndexRandomEntry;

                if (entry.EntryType == EntryTypes.Question)
                {
                    QuestionEntry qe = (QuestionEntry)entry;
                    // Only a preselection that refers to another entry can depend on the screen,
                    // and SelectFromEntryName gives that entry's name.
                    if (qe.EntryPreSelect != null && qe.EntryPreSelect.RefersToEntry)
                    {
                        // Prechoose from an Entries array.
                        if (IsEntryOnScreen(iwi, indexRandomToCheck, First, qe.EntryPreSelect.SelectFromEntryName))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Check given entry for need to use a Filters settings from another Entry reference.
        /// </summary>
        /// <param name="iwi">Entire input window state.</param>
        /// <param name="indexRandomToCheck">Entry in random list to check.</param>
        /// <returns>Flag denoting whether Filters action is required.</returns>
        public static bool FilterRefersCheck(InputWindowInfo iwi, int indexRandomToCheck)
        {
            if (iwi.IweAll == null || iwi.IweAll.Count == 0)
            {
                return false;
            }
            try
            {
                InputWindowEntryInfo iweiE = iwi.IweiListRandomDo[indexRandomToCheck];
                if (!iweiE.ShowEntry)
                {
                    return false;
                }
                Entry entry = iwi.Pdp.Entries[iweiE.IndexEntry];

                int First = iwi.IweAll[0].IndexRandomEntry;

                // Only filter entries carry the dtc tests checked here, and tests that refer to no
                // entry are skipped.
                if (entry.EntryType == EntryTypes.Filter)
                {
                    FilterEntry qe = (FilterEntry)entry;
                    if (qe.dtc != null)
                    {
                        foreach (DefTest dte in qe.dtc)
                        {
                            if (dte.TestRefersToEntry || dte.TestRefersToEntryCompare)
                            {
                                // Every entry-referring test is read as DefTestEntry for its
                                // EntryName. A compare test is also read as DefTestValueCompare
                                // for the second name, CompareEntryName. A failed cast throws, and
                                // the check returns false.
                                DefTestEntry dtef = (DefTestEntry)dte;
                                if (IsEntryOnScreen(iwi, indexRandomToCheck, First, dtef.EntryName))
                                {
                                    return true;
                                }
                                if (dte.TestRefersToEntryCompare)
                                {
                                    DefTestValueCompare dtvc = (DefTestValueCompare)dte;
                                    if (IsEntryOnScreen(iwi, indexRandomToCheck, First, dtvc.CompareEntryName))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Check given entry for need to use a Filters settings from another Entry reference.
        /// </summary>
        /// <param name="iwi">Entire input window state.</param>
        /// <param name="indexRandomToCheck">Entry in random list to check.</param>
        /// <returns>Flag denoting whether Filters action is required.</returns>
        public static bool VariableRefersCheck(InputWindowInfo iwi, int indexRandomToCheck)
        {
            if (iwi.IweAll == null || iwi.IweAll.Count == 0)
            {
                return false;
            }
            try
            {
                InputWindowEntryInfo iweiE = iwi.IweiListRandomDo[indexRandomToCheck];
                if (!iweiE.ShowEntry)
                {
                    return false;
                }
                Entry entry = iwi.Pdp.Entries[iweiE.IndexEntry];

                int First = iwi.IweAll[0].IndexRandomEntry;

                if (entry.EntryType == EntryTypes.Variable)
                {
                    VariableEntry qe = (VariableEntry)entry;
                    // A variable is defined either by responses, each with its own tests, or, when
                    // it has a value instead, by arithmetic; both forms name the entries they
                    // read.
                    if (qe.HasOnePlusResponses)
                    {
                        // Cast<VariableResponse>() throws on any response of another type, and the
                        // catch then returns false.
                        foreach (VariableResponse resp in qe.ResponseList.Cast<VariableResponse>())
                        {
                            if (resp.dtc != null)
                            {
                                foreach (DefTest dte in resp.dtc)
                                {
                                    // Entry-referring tests are handled the same way as in
                                    // FilterRefersCheck.
                                    if (dte.TestRefersToEntry || dte.TestRefersToEntryCompare)
                                    {
                                        DefTestEntry dtef = (DefTestEntry)dte;
                                        if (IsEntryOnScreen(iwi, indexRandomToCheck, First, dtef.EntryName))
                                        {
                                            return true;
                                        }
                                        if (dte.TestRefersToEntryCompare)
                                        {
                                            DefTestValueCompare dtvc = (DefTestValueCompare)dte;
                                            if (IsEntryOnScreen(iwi, indexRandomToCheck, First, dtvc.CompareEntryName))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (qe.HasResponseAsValue)
                    {
                        // Variable is defined via arithmetic.
                        if (qe.dac != null)
                        {
                            foreach (DefArith da in qe.dac)
                            {
                                // These three arithmetic kinds each read a single named entry.
                                if (da.ArithType == DefArithTypes.ValueEntry
                                    || da.ArithType == DefArithTypes.FunctionCount
                                    || da.ArithType == DefArithTypes.FunctionScore)
                                {
                                    DefArithEntry dae = (DefArithEntry)da;
                                    if (IsEntryOnScreen(iwi, indexRandomToCheck, First, dae.EntryName))
                                    {
                                        return true;
                                    }
                                }
                                else if (da.ArithType == DefArithTypes.FunctionMin || da.ArithType == DefArithTypes.FunctionMax)
                                {
                                    // Min and max read a list of entry names, and each name is
                                    // checked in turn.
                                    DefArithMinMax dame = (DefArithMinMax)da;
                                    foreach (DefArithMMEntry name in dame.EntryNames)
                                    {
                                        if (IsEntryOnScreen(iwi, indexRandomToCheck, First, name.EntryName))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Has an entry already been seen on the current screen.
        /// </summary>
        /// <param name="iwi">Entire input window state.</param>
        /// <param name="indexRandomToCheck">Entry in random list to check.</param>
        /// <param name="First">First index of entry in list.</param>
        /// <param name="strName">Name of entry to check.</param>
        private static bool IsEntryOnScreen(InputWindowInfo iwi, int indexRandomToCheck, int First, string strName)
        {
            // Scans positions First to indexRandomToCheck - 1 in display order and compares names
            // case-insensitively using the current culture. Example: First 4 and position 7 check
            // positions 4, 5 and 6, while position 4 itself checks nothing and returns false.
            // Hidden entries in that range still count.
            for (int index = First; index < indexRandomToCheck; index++)
            {
                InputWindowEntryInfo iweiToCompare = iwi.IweiListRandomDo[index];
                Entry entryStore = iwi.Pdp.Entries[iweiToCompare.IndexEntry];
                if (string.Compare(entryStore.Name, strName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get all of the selected responses for a given entry.
        /// </summary>
        /// <param name="iwe">Windows input entry.</param>
        public static void GetSelectedResponses(InputWindowEntry iwe)
        {
            // The list is replaced before anything else, so the caller gets an empty list when the
            // entry has no list answer or no old value.
            iwe.SelectedResps = new List<int>();
            try
            {
                // Single adds one number and Multi adds the array in order. Other answer types add
                // nothing, yet still go through the reject removals below.
                if (iwe.Entry.HasResponseFromList && iwe.IevOld.ObjectValue != null)
                {
                    if (iwe.Entry.AnswerType == AnswerType.Single)
                    {
                        iwe.SelectedResps.Add((int)iwe.IevOld.ObjectValue);
                    }
                    else if (iwe.Entry.AnswerType == AnswerType.Multi)
                    {
                        iwe.SelectedResps.AddRange((int[])iwe.IevOld.ObjectValue);
                    }

                    // Take special note of Information - reject codes.
                    QuestionEntry Qve = iwe.Qve as QuestionEntry;
                    if (Qve != null)
                    {
                        int intFilterRejectIndex = Qve.SupplementalRejectNumber;
                        if (intFilterRejectIndex >= 0)
                        {
                            // Remove the base reject response - done because an InformationReject could be set.
                            iwe.SelectedResps.Remove(intFilterRejectIndex);
                        }
                        // Example: SupplementalRejectNumber 3, RejectResponseBase1 5, status
                        // RejectAdded and selected {1, 3, 5} give {1}. With RejectResponseBase1 4,
                        // 4 - 1 equals 3, so only 3 is removed. The test uses RejectResponseBase1
                        // - 1, but the value removed is RejectResponseBase1 itself.
                        if (Qve.RejectResponseBase1 > 0 && Qve.RejectResponseBase1 - 1 != intFilterRejectIndex)
                        {
                            // Remove the base reject response - done only if one is set and not the same as
                            //  an information reject.
                            if (iwe.IevOld.Ies == InputEntryStatus.RejectAdded)
                            {
                                iwe.SelectedResps.Remove(Qve.RejectResponseBase1);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Check the status of a value is as a manually set.
        /// </summary>
        /// <param name="ies">Status to check.</param>
        /// <returns>True if a manually set</returns>
        public static bool EntryValueManualSet(InputEntryStatus ies)
        {
            // Existing, existing-empty and answer-locked values count as manual, along with the
            // four Manual statuses; every other status gives false.
            if (ies == InputEntryStatus.ManualDontKnow 
                || ies == InputEntryStatus.ManualEmpty 
                || ies == InputEntryStatus.ManualRefused 
                || ies == InputEntryStatus.ManualValue
                || ies == InputEntryStatus.Existing
                || ies == InputEntryStatus.ExistingEmpty
                || ies == InputEntryStatus.AnswerLock
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check the status of a value is as a pre-set.
        /// </summary>
        /// <param name="ies">Status to check.</param>
        /// <returns>True if a pre-set</returns>
        public static bool EntryValuePreSet(InputEntryStatus ies)
        {
            // Only SetAsZZZ, Calculated and Preset count; a status such as RejectAdded gives false
            // from both this method and EntryValueManualSet.
            if (ies == InputEntryStatus.SetAsZZZ || ies == InputEntryStatus.Calculated || ies == InputEntryStatus.Preset)
            {
                return true;
            }
            return false;
        }

        public static void CreateNewDataFileFTP(StartUpInputDetails suid)
        {
            // The name joins study, user and the startup time in yyyyMMdd_HHmmss form with
            // underscores, so each startup second gives a different name for the same user and
            // study. The .csv extension sends CreateNewDataFile down its CSV branch. Its true or
            // false result is not passed on, so failures show only through its message boxes.
            string strFileName = suid.Pdp.strStudyName + "_" + suid.Iwo.Isd.StrUserName +
            "_" + suid.Iwo.Isd.DtAtStartup.ToString("yyyyMMdd_HHmmss");
            string strFullFileName = Path.Combine(suid.Pdp.ProjectDirectory, strFileName + ".csv");
            CreateNewDataFile(suid, strFullFileName);
        }

        public static bool CreateNewDataFile(StartUpInputDetails suid, string strFileName)
        {
            try
            {
                // A missing folder is reported and nothing is created; the folder itself is not
                // made here.
                string strFolder = Path.GetDirectoryName(strFileName);
                if (!Directory.Exists(strFolder))
                {
                    MessageBox.Show(strFolder + Environment.NewLine + AllTexts.ERR_Folder_Missing,
                        AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                string strExt = Path.GetExtension(strFileName);
                // The extension test is case-sensitive, so ".CSV" falls through to the branches
                // chosen by the current Idft.
                if (strExt == ".csv")
                {
                    suid.Iwo.Ifo.Idft = InputDataFileType.UTF8_CSV;
                    suid.Iwo.Ifo.Idfe = InputDataFileEncoding.UTF8;

                    // CSV path: new spread details and save and entry logs are tied to this file
                    // name, then all rows are prepared through OutputCSVData and written with
                    // SaveDataToCSV.
                    suid.Drb.sfd = new SpreadFileDetails(false);
                    suid.Drb.sfd.CftSpread = CSVFileType.CSV;
                    suid.Drb.sfd.StrFullFileName = strFileName;

                    suid.Drb.sfd.DlLogSpread = new DataLog(AllTexts.INF_Log_Save,
                        suid.Drb.sfd.StrFullFileName, 10000L);
                    suid.Drb.sfd.ElLogSpread = new EntryLog(AllTexts.INF_Log_Save,
                        suid.Drb.sfd.StrFullFileName);
                    suid.Drb.OutputCSVData(DataSelected.All, false, suid.Drb.sfd);

                    long FileCSVSize = HandleSpread.SaveDataToCSV(suid.Drb.sfd, CSVSaveType.InputStart);
                    // A negative size from the save means it failed; the user is told and false is
                    // returned.
                    if (FileCSVSize < 0)
                    {
                        FileCSVSize = 0;
                        MessageBox.Show(AllTexts.ERR_File_OpenUpdate + Environment.NewLine +
                             suid.Drb.sfd.StrFullFileName, AllTexts.INF_Banner_Unable,
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                else if (suid.Iwo.Ifo.Idft == InputDataFileType.MBCS_ASC)
                {
                    // A locale-encoded plain file starts out completely empty.
                    suid.Iwo.Ifo.Idfe = InputDataFileEncoding.Locale;
                    // Just create the file.
                    FileStream FStream = File.Create(strFileName);
                    FStream.Close();
                }
                else if (suid.Iwo.Ifo.Idft == InputDataFileType.UTF8_UNI)
                {
                    suid.Iwo.Ifo.Idfe = InputDataFileEncoding.UTF8BOM;
                    FileStream FStream = File.Create(strFileName);
                    // A UTF-8 plain file starts with only the UTF-8 byte-order mark, so readers
                    // can detect the encoding from its first bytes.
                    byte[] preamble = System.Text.Encoding.UTF8.GetPreamble();
                    FStream.Write(preamble, 0, preamble.Length);
                    FStream.Close();
                }
                // A non-CSV name with any other Idft creates no file but still returns true.
                return true;
            }
            catch (Exception e)
            {
                // Any exception, for example from File.Create, is shown to the user and gives
                // false.
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

    }
}
