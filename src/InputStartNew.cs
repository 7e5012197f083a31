using VeldaTro.Britenix.Portable.Library;
using System;
using System.IO;
using System.Text;


namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Holds the initial static form that lets you choose to restart a data file, continue editing, start a new file or quit
    /// </summary>
    public class InputStartNew 
    {
        /// <summary>
        /// Create a new output data file from scratch, including the file naming 
        /// </summary>
        public static void CreateNewDataFile(StartUpInputDetails suid)
        {
            // The name joins study, user and start time to the second, so two files started by the
            // same user within one second would share a name.
            string strFileNameOnly = suid.Pdp.strStudyName + "_" +
                suid.Iwo.Isd.StrUserName + "_" +
                suid.Iwo.Isd.DtAtStartup.ToString("yyyyMMdd_HHmmss");



            // The file always gets a .csv extension, matching the CSV file type set below.
            string strFileNameFull = Path.Combine( suid.Pdp.ProjectDirectory, strFileNameOnly + ".csv");

            suid.Drb.sfd = new SpreadFileDetails(true)
            {
                CftSpread = CSVFileType.CSV,                        //DRB_DataToTable indexes for SampleID, etc
                StrFullFileName = strFileNameFull,
                EncodingSpread = new UTF8Encoding(true),
            };

            //Reset the logging
            suid.Drb.sfd.DlLogSpread = new DataLog(AllTexts.INF_Log_Save, suid.Drb.sfd.StrFullFileName,
                10000L);
            // Both logs are rebuilt against the new file name so nothing from a previous file
            // carries over.
            suid.Drb.sfd.ElLogSpread = new EntryLog(AllTexts.INF_Log_Save, suid.Drb.sfd.StrFullFileName);

            //Write a CSV with today's data
            try
            {
                // The data is prepared before the save, so the save writes what this call has just
                // produced.
                suid.Drb.OutputCSVData(DataSelected.All, false, suid.Drb.sfd);
                // Any failure here is swallowed, so a caller cannot tell whether the file was
                // written.
                HandleSpread.SaveDataToCSV(suid.Drb.sfd, CSVSaveType.InputStart);
            }
            catch (Exception)
            { }
        }
    }
}
