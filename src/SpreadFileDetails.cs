using System;
using System.Data;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Linq;

namespace VeldaTro.Britenix.Portable.Library
{
#nullable enable
    /// <summary>
    /// Holds the open streams, encoding and layout settings of one spreadsheet or CSV file while it
    /// is loaded; the finalizer closes the file stream.
    /// </summary>
    public class SpreadFileDetails
    {
        public DataSet? DsSpread { get; set; }
        public System.Data.DataTable? DtInUse{ get; set; }
        public EntryLog? ElLogSpread { get; set; }
        public DataLog? DlLogSpread { get; set; }
        public Encoding? EncodingSpread { get; set; }
        public BackgroundWorker? BwSpread { get; set; }
        public FileStream? FsSpread { get; set; } // FileStream object
        public TextReader? TrSpread { get; set; } // TextReader object
        public GZipStream? GzsSpread { get; set; } // GZipStream
        public StreamWriter? SwSpread { get; set; } // StreamWriter
        public DateTime WhenLastChanged { get; set; }  // when file was last changed
        public Regex? RegexCSVSplit { get; set; }    // Regex to split CSV files into sections, takes into account the odd mix of TRUE and "TRUE"
        public MemoryStream? MsSpread { get; set; }
        public ProjectDetailsPortable? PdpForTripleS { get; set; }
        public CSVFileType CftSpread { get; set; }

        // for flexible data reading
        public int[]? EntriesBase1 { get; set; }        // ID or dataTableColumn column index for the real 1,2,3,4,...
        public int[]? EntriesMultiResponse { get; set; }     // Normal V Grid

        public long FileSize { get; set; }
        public long LinesShort { get; set; }
        public int WhichWorksheet { get; set; }         // worksheet number, XLSX files only
        public int HeaderLine { get; set; }       // Row base 1, mostly will be 1, except for BIGSOFT.
        public int MaxColumnsUsed { get; set; }
        public int DataStartRow { get; set; }
        public int LastEntryUsedBase1 { get; set; }

        public bool FromClipboard { get; set; }
        public bool UseTheseSettings { get; set; }
        public bool CombineShort { get; set; }

        public bool WasStopped { get; set; }        // user pressed stop button, so don't load in main method
        public bool MessageEmpty { get; set; }      // if selected file was empty then 'true'
        public bool HasBeenLocked { get; set; }          // file has been locked by the app if code below success
        public bool HasFailedToLock { get; set; }        // file has not been locked as failed
        public bool HasBeenChanged { get; set; }         // dataset was altered i.e. showing bool was changed somewhere
        public bool Extracted { get; set; }          // file has been unzipped i.e. from XLSX

        public bool OutputUTF8BOM { get; set; }
        public bool NoHistory { get; set; }

        public string? StrFullFileName { get; set; }

        public string? StrFromString { get; set; }
        public string? StrSeparator { get; set; }

        public SpreadFileDetails()
        {

        }

        // overload, parameterisd  constructore
        public SpreadFileDetails(bool ClassicUsable)
        {
            // Classic output keeps the platform default encoding and writes no byte order mark;
            // otherwise UTF-8 with a BOM is written, and invalid bytes are not thrown on when
            // decoding.
            if (ClassicUsable)
            {
                EncodingSpread = Encoding.Default;
                StrSeparator = ",";
                OutputUTF8BOM = false;
            }
            else
            {
                EncodingSpread = new UTF8Encoding(true, false);
                StrSeparator = ",";
                OutputUTF8BOM = true;
            }

            WhenLastChanged = DateTime.Now;
            CftSpread = CSVFileType.Unknown;
            // Header on row 1 and data from row 2 is the default layout; DataStartRow should stay
            // after HeaderLine when either is changed.
            HeaderLine = 1;
            DataStartRow = 2;
        }

        /// <summary>
        /// Runs on the finalizer thread, so CloseAll must not depend on other managed objects still
        /// being usable.
        /// </summary>
        ~SpreadFileDetails() // destructor
        {
            CloseAll();
        }

        /// <summary>
        /// Only the file stream is closed here; the reader, writer, zip and memory streams are left
        /// as they are, and the encoding, separator and layout settings are kept.
        /// </summary>
        public void CloseAll()
        {
            // Close failures are swallowed so that the state flags below are always reset,
            // including when called from the finalizer.
            try
            {
                FsSpread?.Close();
            }
            catch
            {
                // bad
            }

            FsSpread = null;
            // Lock, change and stop flags go back to false so the same instance can load another
            // file without stale state.
            HasBeenLocked = false;
            HasFailedToLock = false;
            HasBeenChanged = false;
            WasStopped = false;
            MessageEmpty = false;

            FileSize = 0;
            LinesShort = 0;
        }
    }
}
