using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Threading;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Holds the data read from input file
    /// </summary>
    public class RawDataDetails : IDisposable
    {
        // Background worker contained in the calling Form
        private BackgroundWorker bwRaw;
        // The maximum size to read to assess the type of file - 100 Kb.
        private const int MaxFirstBlock = 100000;

        // One file's data
        private RawFileDetailsCollection rfdc;
        // List of lines in the raw data
        private RawLinePositionCollection rlpc;
        // List of the serial numbers in the raw data and pointers to the line positions
        private RawSerialDetailCollection rsdc;
        DataLog dlLogCurrent;

        // The actual length of the longest line
        private int maxLineLength;
        // The total count of serial numbers
        private int serialsInTotal;
        // The actual length of the longest serial and card combination
        private int maxSerialLength;
        // Number of serial numbers that are faulty
        private int faultySerials;
        // Number of cards that are faulty
        private int faultyCards;
        // Index to current file
        private short indexCurrentFile;
        // Index to memory file
        private short indexMemory;

        // True if the current input file is binary
        private bool isBinary;
        // True if there have been changes since the raw data was loaded or saved
        private bool hasBeenChanged;
        // True if the display should show the encoding / font for each line
        private bool showHowType;
        // True if the raw data collection was stopped before completion - for example, by the user
        private bool wasStopped;

        // Locations and widths of the character questions
        private readonly ListLongCountCollection llcc;

        #region "Constructors and Operators"
        public RawDataDetails(ProjectDetailsPortable pdpIn)
        {
            indexCurrentFile = -1;
            indexMemory = -1;
            Pdp = pdpIn;
            SetMaxSerialLength();
            // The column map is built once from the project, so later entry changes are not picked
            // up.
            llcc = GetCharacterQuestionsList(Pdp);
        }

        // Ensure the character streams are shut down
        ~RawDataDetails()
        {
            // The finalizer closes any streams still open if Dispose was not called.
            ClearAllFiles();
        }


        // Used to monitor how the background raw data file collection is progressing
        public DataRefreshReason drr { get; set; }
        // Does this data have the same length lines?
        public bool FixedLength { get; set; }
        #endregion "Constructors and Operators"

        #region "Simple Properties"
        public ProjectDetailsPortable Pdp { get; set; }

        // Actual length of the longest line in the original input file - updated as record processed
        public int MaxLineLength
        {
            get
            {
                return maxLineLength;
            }
        }

        // The total count of serial numbers
        public int SerialsInTotal
        {
            get
            {
                return serialsInTotal;
            }
        }

        // Actual length of the longest serial number and card combination in the original input file - updated as record processed
        public int MaxSerialLength
        {
            get
            {
                return maxSerialLength;
            }
        }

        // Number of serial numbers that could not be read
        public int FaultySerials
        {
            get
            {
                return faultySerials;
            }
        }

        // Number of cards that are either zero, too large or not numeric
        public int FaultyCards
        {
            get
            {
                return faultyCards;
            }
        }

        // True if we found this was a binary file
        public bool IsBinary
        {
            get
            {
                return isBinary;
            }
        }

        // True if there has been a change to the raw data since load or last save
        public bool HasBeenChanged
        {
            get
            {
                return hasBeenChanged;
            }
        }

        // True if the background worker was stopped before completion
        public bool WasStopped
        {
            get
            {
                return wasStopped;
            }
        }

        // True if the user wants to show the type of each line
        public bool ShowHowType
        {
            get
            {
                return showHowType;
            }
        }

        // List of serial details and the line position pointers
        public RawSerialDetailCollection RawSerialDetailCollection
        {
            get
            {
                return rsdc;
            }
        }

        // The list of lines
        public RawLinePositionCollection RawLinePositions
        {
            get
            {
                return rlpc;
            }
        }

        // Gets the count of all the lines
        public int LinesInTotal
        {
            get
            {
                if (rlpc == null)
                {
                    return 0;
                }
                return rlpc.Count;
            }
        }

        // True if lines longer than the fixed width are split
        public bool SplitLines
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return false;
                }
                return rfdc[indexCurrentFile].SplitLines;
            }
        }

        // True if blank lines are kept
        public bool AcceptBlankLines
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return false;
                }
                return rfdc[indexCurrentFile].AcceptBlankLines;
            }
        }

        // Are the lines the same size?
        public bool IsFixedLineSize
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return false;
                }
                return rfdc[indexCurrentFile].IsFixedLineSize;
            }
        }

        // True if short lines are combined with the next
        public bool CombineShortLines
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return false;
                }
                return rfdc[indexCurrentFile].CombineShortLines;
            }
        }

        // The fixed width of each line
        public int FixedColumnWidth
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return 0;
                }
                return rfdc[indexCurrentFile].FixedColumnWidth;
            }
        }

        // Bytes of padding after each line
        public int PaddingAfter
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return 0;
                }
                return rfdc[indexCurrentFile].PaddingAfter;
            }
        }

        // Columns in each line
        public int ColumnsPerLine
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return 0;
                }
                return rfdc[indexCurrentFile].ColumnsPerLine;
            }
        }

        // The raw data type being treated
        public RawDataTypes RawDataType
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return RawDataTypes.Unknown;
                }
                return rfdc[indexCurrentFile].RawDataType;
            }
        }

        // The raw data type of the extension
        public RawDataTypes RawDataTypeExtension
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return RawDataTypes.Unknown;
                }
                return rfdc[indexCurrentFile].RawDataTypeExtension;
            }
        }

        // Full name of current input file
        public string FullFileName
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return null;
                }
                return rfdc[indexCurrentFile].FullFileName;
            }
        }

        // Name of current input file
        public string FileName
        {
            get
            {
                if (indexCurrentFile < 0)
                {
                    return null;
                }
                return rfdc[indexCurrentFile].FileName;
            }
        }

        // Get the RawLinePositionOrder
        public RawLinePositionOrders RawLinePositionOrder
        {
            get
            {
                if (rlpc != null)
                {
                    return rlpc.RawLinePositionOrder;
                }
                else
                {
                    return RawLinePositionOrders.Position;
                }
            }
        }

        public DataLog DataLogCurrent
        {
            get
            {
                return dlLogCurrent;
            }
            set
            {
                dlLogCurrent = value;
            }
        }
        #endregion

        #region "Reset"
        // Clear out all the raw data arrays and set variables to initial values
        public void ClearAllFiles()
        {
            // Close the character streams
            try
            {
                CloseAllFiles();

                // Point to no current file
                indexCurrentFile = -1;
                indexMemory = -1;

                if (rfdc != null)
                {
                    rfdc.Clear();
                    rfdc = null;
                }
            }
            catch
            {

            }
            return;
        }

        // Close and dispose of open character streams
        public void CloseAllFiles()
        {
            try
            {
                // Close the character I/O streams
                if (rfdc != null)
                {
                    foreach (RawFileDetails rfd in rfdc)
                    {
                        rfd.CloseAll();
                    }
                }
            }
            catch 
            {
            }
            return;
        }

        #endregion

        #region "OpenAndRead"
        // Close the linked raw data file
        // If there is a stream open for this file, close and discard
        public void Dispose()
        {
            ClearAllFiles();
        }

        /// <summary>
        /// Return a pointer to the first raw file
        /// </summary>
        /// <returns></returns>
        public RawFileDetails FirstRawFile()
        {
            if ((rfdc != null) && (rfdc.Count > 0))
            {
                return rfdc[0];
            }
            return null;
        }

        // Go through the card numbers and decide what is the maximum and its width
        public void SetMaxSerialLength()
        {
            // The starting value is the last column the project uses; card slots can only widen
            // it.
            maxSerialLength = Pdp.LocationLastUsed();
            if ((Pdp.CardDataFormat) && (Pdp.CardNumberCollection != null))
            {
                int sLen;
                foreach (CardNumber card in Pdp.CardNumberCollection)
                {
                    // This is the last column of this card's slot in the combined record. For
                    // example, card 3 with divisor 100 gives 3 * 100 + 99 = 399.
                    sLen = card.CardNumberValue * Pdp.DigitsForCardDivisor + Pdp.DigitsForCardDivisor - 1;
                    if (sLen > maxSerialLength)
                    {
                        maxSerialLength = sLen;
                    }
                }
            }
        }

        // Using the worker, read in a chunk of data from the input file as a binary stream and work out what type of data record it is by reading the extension
        public bool RawDataOpenReadPrepare(bool restart, RawFileDetails rfd, bool ShowHow, bool DoCollate, BackgroundWorker bwRawIn)
        {
            bwRaw = bwRawIn;
            wasStopped = false;
            showHowType = ShowHow;
            if (restart)
            {
                // Reset the max serial length
                SetMaxSerialLength();

                rlpc = null;
                maxLineLength = 0;
                if (Pdp.LocationJobEnd > maxLineLength)
                {
                    maxLineLength = Pdp.LocationJobEnd;
                }
                if (Pdp.LocationSerialEnd > maxLineLength)
                {
                    maxLineLength = Pdp.LocationSerialEnd;
                }
                if (Pdp.LocationCardEnd > maxLineLength)
                {
                    maxLineLength = Pdp.LocationCardEnd;
                }
                serialsInTotal = 0;

                if (rfdc != null)
                {
                    ClearAllFiles();
                }
                // A restart drops every open file, the memory file included, and indexMemory is
                // reset by ClearAllFiles.
                rfdc = new RawFileDetailsCollection();
            }

            rfd.DoRead = true;
            rfd.DoCollate = DoCollate;
            rfd.RawDataTypeExtension = RawDataConvert.RawDataTypeFromExtension(Path.GetExtension(rfd.FullFileName));
            // These are the default layout settings for a new read: 80 columns, no padding, no
            // blank lines and no splitting.
            rfd.ColumnsPerLine = 80;
            rfd.PaddingAfter = 0;
            rfd.AcceptBlankLines = false;
            rfd.IsFixedLineSize = false;
            rfd.SplitLines = false;
            rfd.FixedColumnWidth = 80;
            // The new file's index is taken before Add, so it equals its position in rfdc.
            indexCurrentFile = (short)rfdc.Count;
            rfdc.Add(rfd);

            return true;
        }

        /// <summary>
        /// Use the worker to collate all the lines, use RawCollate to make the final checks
        /// </summary>
        /// <param name="bwRawIn"></param>
        /// <returns></returns>
        public bool RawDataCollatePrepare(BackgroundWorker bwRawIn)
        {
            bwRaw = bwRawIn;
            wasStopped = false;
            RawFileDetails rfd = rfdc[indexCurrentFile];
            rfd.DoRead = false;
            rfd.DoCollate = true;
            return true;
        }

        /// <summary>
        /// Prepares the RawDataDetails ready for (re)treatment as a different format
        /// </summary>
        /// <param name="rdtNew"></param>
        /// <param name="ColumnsPerLineNew"></param>
        /// <param name="PaddingAfterNew"></param>
        /// <param name="IsAcceptBlankLinesNew"></param>
        /// <param name="IsFixedLineSizeNew"></param>
        /// <param name="CombineShortLinesNew"></param>
        /// <param name="SplitLinesNew"></param>
        /// <param name="FixedColumnWidthNew"></param>
        /// <returns></returns>
        public bool RawDataTreatmentPrepare(bool DoCollate,
            BackgroundWorker bwRawIn,
            RawDataTypes rdtNew,
            int ColumnsPerLineNew,
            int PaddingAfterNew,
            bool IsAcceptBlankLinesNew,
            bool IsFixedLineSizeNew,
            bool CombineShortLinesNew,
            bool SplitLinesNew,
            int FixedColumnWidthNew)
        {
            bwRaw = bwRawIn;
            wasStopped = false;
            RawFileDetails rfd = rfdc[indexCurrentFile];
            rfd.DoRead = true;
            rfd.DoCollate = DoCollate;
            rfd.ColumnsPerLine = ColumnsPerLineNew;
            rfd.PaddingAfter = PaddingAfterNew;
            rfd.AcceptBlankLines = IsAcceptBlankLinesNew;
            rfd.IsFixedLineSize = IsFixedLineSizeNew;
            rfd.CombineShortLines = CombineShortLinesNew;
            rfd.SplitLines = SplitLinesNew;
            rfd.FixedColumnWidth = FixedColumnWidthNew;


            // Only the five file formats can be forced. Any other value leaves the type Unknown,
            // so the next read guesses it again.
            switch (rdtNew)
            {
                case RawDataTypes.ASC:
                case RawDataTypes.UNI:
                case RawDataTypes.CBA:
                case RawDataTypes.CBE:
                case RawDataTypes.CSI:
                    rfd.RawDataType = rdtNew;
                    break;
                default:
                    rfd.RawDataType = RawDataTypes.Unknown;
                    break;
            }
            return true;
        }

        // Using the background worker, open the specified input file and process its contents
        public void RawDataBackground()
        {
            try
            {
                RawFileDetails rfd = rfdc[indexCurrentFile];

                if (rfd.DoRead)
                {
                    RawSetType(dlLogCurrent);
                    // After a fresh read, the fixed width becomes the longest line found, so later
                    // padding uses that width.
                    rfd.FixedColumnWidth = maxLineLength;
                }

                // Collate using this index - continues from RawSetType
                if (rfd.DoCollate)
                {
                    RawCollate(dlLogCurrent);
                }
                else
                {
                    // RawCollate perforce sorts the table - here have to sort it here
                    bwRaw?.ReportProgress(0, RawDataProgress.SortingLines);
                    SortDo();
                    bwRaw?.ReportProgress(100);
                }
            }
            catch
            {

            }
            finally
            {
                bwRaw?.ReportProgress(100);
            }

            return;
        }

        // Remap the current file by its extension
        public void RawSetType(DataLog dlLog)
        {
            bwRaw?.ReportProgress(0, RawDataProgress.CheckingType);
            short FileIndex = indexCurrentFile;
            RawFileDetails rfd = rfdc[FileIndex];

            // Take the type from the extension if it is a known one
            if ((rfd.RawDataTypeExtension == RawDataTypes.ASC) ||
                (rfd.RawDataTypeExtension == RawDataTypes.UNI) || 
                (rfd.RawDataTypeExtension == RawDataTypes.CBA) ||
                (rfd.RawDataTypeExtension == RawDataTypes.CBE) ||
                (rfd.RawDataTypeExtension == RawDataTypes.CSI))
            {
                rfd.RawDataType = rfd.RawDataTypeExtension;
            }
            else
            {
                rfd.RawDataType = RawDataTypes.Unknown;
            }

            // Start by clearing out all existing line positions
            rlpc = null;
            maxLineLength = 0;
            if (Pdp.LocationJobEnd > maxLineLength)
            {
                maxLineLength = Pdp.LocationJobEnd;
            }
            if (Pdp.LocationSerialEnd > maxLineLength)
            {
                maxLineLength = Pdp.LocationSerialEnd;
            }
            if (Pdp.LocationCardEnd > maxLineLength)
            {
                maxLineLength = Pdp.LocationCardEnd;
            }
            serialsInTotal = 0;

            // Reset the max serial length
            SetMaxSerialLength();

            // Now treat the different types
            bwRaw?.ReportProgress(50, RawDataProgress.CheckingType);
            if ((rfd.RawDataType != RawDataTypes.ASC) && (rfd.RawDataType != RawDataTypes.UNI))
            {
                if ((rfd.RawDataType == RawDataTypes.CBA) ||
                    (rfd.RawDataType == RawDataTypes.CBE) ||
                    (rfd.RawDataType == RawDataTypes.CSI))
                {
                    rfd.Encoding = System.Text.Encoding.Default;
                }
            }

            // Do not guess at the type if it is already known
            if (rfd.RawDataType == RawDataTypes.Unknown)
            {
                try
                {
                    rfd.StreamRawData.Position = 0;

                    // Read up to the first block - in case the file is smaller in total
                    System.Char[] achs = new System.Char[MaxFirstBlock];

                    // Detection reads with the default encoding but lets a byte order mark
                    // override it. The encoding the reader ends up with is kept for the file.
                    StreamReader srInput = new StreamReader(rfd.StreamRawData, System.Text.Encoding.Default, true);
                    int chs = srInput.Read(achs, 0, MaxFirstBlock);
                    // Keep the encoding the reader detected
                    rfd.Encoding = srInput.CurrentEncoding;

                    // Identify counts of spaces, letters and weird characters
                    int chSpace = 0;
                    int chLetter = 0;
                    int chCRLF = 0;
                    int chAsterix = 0;
                    int chDelete = 0;
                    int chPunctSymbol = 0;
                    int chOther = 0;

                    // Decide what type this is - either by it being unicode or determining whether it's ASCII print or binary
                    for (int ich = 0; ich < chs; ich++)
                    {
                        char ch = achs[ich];
                        if (ch == '\n')
                        {
                            chCRLF++;
                        }
                        else if (char.IsWhiteSpace(ch))
                        {
                            chSpace++;
                        }
                        else if (char.IsLetterOrDigit(ch))
                        {
                            chLetter++;
                        }
                        else if (ch == '*')
                        {
                            chAsterix++;
                        }
                        else if (ch == 127)
                        {
                            chDelete++;
                        }
                        else if (char.IsPunctuation(ch) || char.IsSymbol(ch))
                        {
                            chPunctSymbol++;
                        }
                        else
                        {
                            chOther++;
                        }
                    }

                    // If the extension is unknown, have to guess at the file type
                    if (rfd.RawDataType == RawDataTypes.Unknown)
                    {
                        // No readings yet, must be a blank file
                        if (chs <= 0)
                        {
                            // Set this as ASC
                            rfd.RawDataType = RawDataTypes.ASC;
                        }
                        // Firstly determine if it is a character type
                        else if (chCRLF > 0)
                        {
                            if ((chOther == 0) && (chDelete == 0) && (chAsterix == 0) && (chPunctSymbol > chLetter) && (chSpace > 0))
                            {
                                rfd.RawDataType = RawDataTypes.CBA;
                            }
                            else if ((chDelete > 0) && (chAsterix > 0) && (chPunctSymbol == 0))
                            {
                                rfd.RawDataType = RawDataTypes.CBE;
                            }
                            else if ((chOther == 0) && (chDelete == 0) && (chPunctSymbol == 0) && (chAsterix == 0) && (chLetter > 0))
                            {
                                rfd.RawDataType = RawDataTypes.ASC;
                            }
                            // Ok, now look to see if punctuation is pre-dominant, or spaces and letters predominate over gibberish
                            if ((chOther == 0) && (chDelete == 0) && (chPunctSymbol > chLetter))
                            {
                                rfd.RawDataType = RawDataTypes.CBA;
                            }
                            else if ((chDelete > 0) && (chAsterix > 0))
                            {
                                rfd.RawDataType = RawDataTypes.CBE;
                            }
                            else if (chOther > chLetter && chOther > chCRLF)
                            {
                                rfd.RawDataType = RawDataTypes.CSI;
                            }
                            else
                            {
                                rfd.RawDataType = RawDataTypes.ASC;
                            }
                        }
                        else
                        {
                            // Get it down to the basics that it is not binary
                            if ((chOther == 0) && (chDelete == 0) && (chAsterix == 0) && (chPunctSymbol > chLetter))
                            {
                                rfd.RawDataType = RawDataTypes.CBA;
                            }
                            else if ((chDelete == 1) && (chAsterix > 0) && (chPunctSymbol == 0))
                            {
                                rfd.RawDataType = RawDataTypes.CBE;
                            }
                            else if ((chDelete == 0) && (chOther == 0) && (chLetter > 0))
                            {
                                rfd.RawDataType = RawDataTypes.ASC;
                            }
                            else
                            {
                                rfd.RawDataType = RawDataTypes.CSI;
                            }
                        }
                    }

                    // In case the first characters were unicode and the file has been treated as ANSI
                    if (rfd.Encoding == System.Text.Encoding.Unicode)
                    {
                        dlLog.AddItem(DataLogItemTypes.WarningFileIsUnicode, null, null, " ");
                        rfd.RawDataType = RawDataTypes.UNI;
                    }
                }
                catch (Exception ex)
                {
                    // A failed detection leaves StreamRawData null, and the scan then lists no
                    // lines.
                    dlLog.AddItem(DataLogItemTypes.ErrorRawRead, null, null, ex);
                    rfd.StreamRawData = null;
                    return;
                }
            }

            // CBA, CBE and CSI are held as column values rather than text; this flag picks binary
            // handling for edits and the memory file.
            isBinary = ((rfd.RawDataType == RawDataTypes.CBA) || (rfd.RawDataType == RawDataTypes.CBE) || (rfd.RawDataType == RawDataTypes.CSI));

            // The reader must use the same encoding that detection settled on. The position is
            // reset because detection read ahead.
            rfd.BinaryReader = new BinaryReader(rfd.StreamRawData, rfd.Encoding);
            rfd.StreamRawData.Position = 0;
            bwRaw?.ReportProgress(100, RawDataProgress.CheckingType);

            // The memory file has to exist before scanning, because edits made later are appended
            // to it.
            RawMemoryStart();

            // Get the details of each line in the file
            RawDataScanLines(FileIndex, dlLog);
        }

        // Go through the raw data opened above and read every line, logging the line positions in rlpc
        // Make initial serial number and card checks
        private void RawDataScanLines(short FileIndex, DataLog dlLog)
        {
            try
            {
                rlpc = new RawLinePositionCollection();
                RawFileDetails rfd = rfdc[FileIndex];
                if ((rfd.StreamRawData == null) || (rfd.FileSize <= 0))
                {
                    return;
                }
                long NextPercentPosition = 0;

                bwRaw?.ReportProgress(0, RawDataProgress.ScanningFile);
                // Get positioned to start
                rfd.StreamRawData.Position = 0;

                bool eof = false;
                bool ignoreOnes = false;
                bool atLineStart = false;

                if (rfd.IsFixedLineSize && rfd.FixedColumnWidth > maxLineLength)
                {
                    maxLineLength = rfd.FixedColumnWidth;
                }

                if (rfd.RawDataType == RawDataTypes.ASC)
                {
                    // Check for the preamble
                    byte[] abPreamble = rfd.Encoding.GetPreamble();
                    // A leading byte order mark that matches the encoding is skipped. Any other
                    // bytes are rewound and treated as data.
                    if ((abPreamble != null) && (abPreamble.Length > 0))
                    {
                        // Read ahead for the preamble size
                        byte[] abReadPreamble = rfd.BinaryReader.ReadBytes(abPreamble.Length);

                        if ((abReadPreamble != null) && (abReadPreamble.Length == abPreamble.Length))
                        {
                            // Compare what we read to the preamble
                            bool isMatchPreamble = true;
                            for (int iPreamble = 0; iPreamble < abPreamble.Length; iPreamble++)
                            {
                                if (abReadPreamble[iPreamble] != abPreamble[iPreamble])
                                {
                                    isMatchPreamble = false;
                                    rfd.StreamRawData.Position = 0;
                                    break;
                                }
                            }
                            if (isMatchPreamble)
                            {
                                rfd.StreamRawData.Position = abPreamble.Length;
                            }
                        }
                    }

                    atLineStart = false;
                    while (true)
                    {
                        if (rfd.StreamRawData.Position >= rfd.FileSize)
                        {
                            eof = true;
                            break;
                        }
                        // Check for the cancel
                        if (bwRaw != null && bwRaw.CancellationPending)
                        {
                            wasStopped = true;
                            dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                            break;
                        }
                        // Do not update all the time
                        if (rfd.StreamRawData.Position > NextPercentPosition)
                        {
                            // Progress is only reported when the stream passes the next whole
                            // percent. For example, 1000 bytes at position 37 reports 3% and waits
                            // until byte 40.
                            int percentSoFar = (int)(rfd.StreamRawData.Position * 100 / rfd.FileSize);
                            bwRaw?.ReportProgress(percentSoFar);
                            NextPercentPosition = rfd.FileSize * (percentSoFar + 1) / 100;
                            Thread.Sleep(0);
                        }

                        StringBuilder sb = new StringBuilder();
                        // Read one complete line to count the characters
                        // Log the position and the length when this is found
                        MemoryStream MS = new MemoryStream();
                        BinaryWriter BW = new BinaryWriter(MS);

                        // Read to the next CR or LF, ensure the next line pointer is placed properly
                        long Pos = rfd.StreamRawData.Position;
                        long lenRecord = 0;
                        bool isBlankRow = true;
                        bool AtWasLineStart = atLineStart;
                        while (true)
                        {
                            byte b = 0;
                            try
                            {
                                b = rfd.BinaryReader.ReadByte();
                                BW.Write(b);
                            }
                            catch (EndOfStreamException)
                            {
                                b = 0;
                                eof = true;
                            }
                            catch (Exception ex)
                            {
                                // A read failure is only tolerated for files named "…
                                // Partial.asc". The record is then skipped by jumping one record
                                // length plus two bytes past its start, and it is not listed.
                                if (rfd.FileName.EndsWith(" Partial.asc"))
                                {
                                    dlLog.AddItem(DataLogItemTypes.WarningRecordLocked, null, null, ex);
                                    rfd.StreamRawData.Position = Pos + Pdp.RecordLength + 2;
                                    ignoreOnes = true;
                                }
                            }

                            // A line feed ends the line unless short lines are combined
                            if (b == 10)
                            {
                                atLineStart = false;
                                // With CombineShortLines, a line feed is kept inside the record
                                // until the record reaches one short of the fixed width. Only then
                                // does a line feed end the record.
                                if (!rfd.CombineShortLines || lenRecord >= rfd.FixedColumnWidth - 1)
                                {
                                    break;
                                }
                                lenRecord += 1;
                            }
                            // A carriage return, possibly followed by a line feed
                            else if (b == 13)
                            {
                                atLineStart = false;
                                // Read ahead to LF
                                long NextByte = rfd.StreamRawData.Position;
                                try
                                {
                                    b = rfd.BinaryReader.ReadByte();
                                    BW.Write(b);
                                }
                                catch (EndOfStreamException)
                                {
                                    eof = true;
                                }
                                if (b == 10)
                                {
                                    if (!rfd.CombineShortLines || lenRecord >= rfd.FixedColumnWidth - 1)
                                    {
                                        break;
                                    }
                                    // A combined CRLF counts as two characters; the ", " appended
                                    // to sb stands in for it.
                                    lenRecord += 2;
                                    sb.Append(", ");
                                    continue;
                                }
                                // A lone CR ends the line, and the byte read after it is given
                                // back to the next line.
                                rfd.StreamRawData.Position = NextByte;
                                break;
                            }
                            else
                            {
                                // Spaces and zero bytes do not stop a row from counting as blank.
                                if ((b != 32) && (b != 0))
                                {
                                    isBlankRow = false;
                                }
                                if (eof)
                                {  // Will drop out of the while below in a second
                                    break;
                                }
                                lenRecord += 1;
                                // Check the length of the line if wrapping is limited
                                // So must keep this routine fast
                                if (rfd.IsFixedLineSize && lenRecord >= rfd.FixedColumnWidth)
                                {
                                    atLineStart = true;
                                    break;
                                }
                            }
                        }

                        if (ignoreOnes)
                        {
                            ignoreOnes = false;
                        }
                        else if (!(!rfd.AcceptBlankLines && isBlankRow))
                        {
                            // After a forced split, skip an empty remainder unless lines are split
                            if (AtWasLineStart && ((lenRecord == 0) || !rfd.SplitLines))
                            {
                                if (eof)
                                {
                                    break;
                                }
                                continue;
                            }
                            // Add this line to the line list
                            if (lenRecord > Int32.MaxValue)
                            {
                                lenRecord = Int32.MaxValue;
                            }
                            // Rewind and read the line
                            BinaryReader BR = new BinaryReader(MS, rfd.Encoding);
                            MS.Position = 0;

                            // Only lenRecord characters are decoded from the start of the buffered
                            // bytes. This drops the terminator bytes that were written after the
                            // content.
                            char[] achs = BR.ReadChars((int)lenRecord);
                            string RecordAsString = new string(achs);
                            long SerialNumber;
                            short CardNumber;
                            RawGetID(RecordAsString, out SerialNumber, out CardNumber);
                            // Position is the byte offset of the line start. Length counts content
                            // bytes only, with combined terminators included.
                            RawLinePosition rlp = new RawLinePosition(FileIndex, Pos, (int)lenRecord, SerialNumber, CardNumber);
                            rlpc.Add(rlp);
                            // maxLineLength only ever grows during a scan. It started at the last
                            // column of the job, serial or card field.
                            if (lenRecord > maxLineLength)
                            {
                                maxLineLength = (int)lenRecord;
                            }

                            if (eof)
                            {
                                break;
                            }
                        }
                    }
                }
                // 
                // Get details from the UNI file
                //
                else if (rfd.RawDataType == RawDataTypes.UNI)
                {
                    long PosNextLine = 0;

                    // Check for the preamble
                    byte[] abPreamble = rfd.Encoding.GetPreamble();
                    if ((abPreamble != null) && (abPreamble.Length > 0))
                    {
                        // Read ahead for the preamble size
                        byte[] abReadPreamble = rfd.BinaryReader.ReadBytes(abPreamble.Length);

                        if ((abReadPreamble != null) && (abReadPreamble.Length == abPreamble.Length))
                        {
                            // Compare what we read to the preamble
                            bool isMatchPreamble = true;
                            for (int iPreamble = 0; iPreamble < abPreamble.Length; iPreamble++)
                            {
                                if (abReadPreamble[iPreamble] != abPreamble[iPreamble])
                                {
                                    isMatchPreamble = false;
                                    rfd.StreamRawData.Position = 0;
                                    break;
                                }
                            }

                            if (isMatchPreamble == true)
                            {
                                // For UNI, the line start after a matching preamble is recorded in
                                // PosNextLine instead of by moving the stream.
                                PosNextLine = abPreamble.Length;
                            }
                        }
                    }

                    StringBuilder sb = new StringBuilder();
                    while (true)
                    {
                        if (rfd.StreamRawData.Position >= rfd.FileSize)
                        {
                            eof = true;
                            break;
                        }
                        // Check for the cancel
                        if (bwRaw != null && bwRaw.CancellationPending)
                        {
                            wasStopped = true;
                            dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                            break;
                        }
                        // Do not update all the time
                        if (rfd.StreamRawData.Position > NextPercentPosition)
                        {
                            int percentSoFar = (int)(rfd.StreamRawData.Position * 100L / rfd.FileSize);
                            bwRaw?.ReportProgress(percentSoFar);
                            NextPercentPosition = rfd.FileSize * (percentSoFar + 1) / 100;
                            Thread.Sleep(0);
                        }

                        sb.Clear();
                        // Read one complete line to count the characters
                        // Log the position and the length when this is found
                        long Pos = PosNextLine;
                        bool isBlankRow = true;
                        bool IsCR = false;

                        while (true)
                        {
                            if (rfd.StreamRawData.Position >= rfd.FileSize)
                            {
                                eof = true;
                                break;
                            }
                            long BeforeRead = rfd.StreamRawData.Position;
                            try
                            {
                                // ReadChars(1) throws ArgumentException when one char cannot be
                                // formed, for example half of a surrogate pair. The code then
                                // retries with 2, 3 and 4 characters from the same start.
                                char[] ach = rfd.BinaryReader.ReadChars(1);
                                char ch = ach[0];
                                if ((ch == '\r') || (ch == '\n'))
                                {
                                    // A line feed before any content of this line, such as the LF
                                    // of a CRLF pair, only moves the line start past itself.
                                    if (!IsCR && (ch == '\n'))
                                    {
                                        PosNextLine = rfd.StreamRawData.Position;
                                        Pos = PosNextLine;
                                        continue;
                                    }
                                    else
                                    {
                                        // With CombineShortLines, a terminator inside a short
                                        // record is swallowed, and reading carries on with the
                                        // next physical line.
                                        if ((rfd.CombineShortLines && sb.Length < rfd.FixedColumnWidth - 1))
                                        {
                                            IsCR = true;
                                            continue;
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    if (ch != ' ')
                                    {
                                        isBlankRow = false;
                                    }
                                    sb.Append(ch);
                                }
                            }
                            catch (ArgumentException)
                            {
                                try
                                {
                                    rfd.StreamRawData.Position = BeforeRead;
                                    char[] ach = rfd.BinaryReader.ReadChars(2);
                                    sb.Append(ach);
                                    isBlankRow = false;
                                }
                                catch (ArgumentException)
                                {
                                    try
                                    {
                                        rfd.StreamRawData.Position = BeforeRead;
                                        char[] ach = rfd.BinaryReader.ReadChars(3);
                                        sb.Append(ach);
                                        isBlankRow = false;
                                    }
                                    catch (ArgumentException)
                                    {
                                        rfd.StreamRawData.Position = BeforeRead;
                                        char[] ach = rfd.BinaryReader.ReadChars(4);
                                        sb.Append(ach);
                                        isBlankRow = false;
                                    }
                                }
                            }
                            // IsCR is set after any content character, so a later LF ends the line
                            // instead of being skipped as a leading one.
                            IsCR = true;

                            // Pos tracks the byte just after the last content character, so the
                            // recorded length excludes the terminator.
                            Pos = rfd.StreamRawData.Position;
                        }

                        // Ignore blank lines
                        if (!rfd.AcceptBlankLines && isBlankRow)
                        {
                            // A blank line is skipped by moving the line start past it.
                            PosNextLine = rfd.StreamRawData.Position;
                            Pos = PosNextLine;
                            continue;
                        }
                        long SerialNumber;
                        short CardNumber;
                        RawGetID(sb.ToString(), out SerialNumber, out CardNumber);
                        // This length is in bytes of the file encoding, while maxLineLength below
                        // is in characters.
                        int lenRecord = (int)(Pos - PosNextLine);
                        RawLinePosition rlp = new RawLinePosition(FileIndex, PosNextLine, lenRecord, SerialNumber, CardNumber);
                        rlpc.Add(rlp);
                        if (sb.Length > maxLineLength)
                        {
                            maxLineLength = sb.Length;
                        }

                        // If this is the last line in the file then stop
                        if (eof)
                        {
                            break;
                        }

                        // Now advance the pointer - the file may end with a CRLF or a CR or an LF
                        PosNextLine = rfd.StreamRawData.Position;
                    }
                }
                else if (rfd.RawDataType == RawDataTypes.CBA | rfd.RawDataType == RawDataTypes.CBE)
                {
                    bool atInitialLineStart = false;

                    while (true)
                    {

                        if (rfd.StreamRawData.Position >= rfd.FileSize)
                        {
                            eof = true;
                            break;
                        }
                        // Check for the cancel
                        if (bwRaw != null && bwRaw.CancellationPending)
                        {
                            wasStopped = true;
                            dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                            break;
                        }
                        // Do not update all the time
                        if (rfd.StreamRawData.Position > NextPercentPosition)
                        {
                            if (bwRaw != null)
                            {
                                int percentSoFar = (int)(rfd.StreamRawData.Position * 100 / rfd.FileSize);
                                // The post-increment reports the current percent, then sets the
                                // next threshold one percent further on.
                                bwRaw.ReportProgress(percentSoFar++);
                                NextPercentPosition = rfd.FileSize * percentSoFar / 100;
                            }
                            // This yields the thread so the UI can pick up the progress report.
                            Thread.Sleep(0);
                        }

                        ArrayList alLine = new ArrayList();
                        // Read one complete line to count the characters
                        // Log the position and the length when this is found
                        long Pos = rfd.StreamRawData.Position;
                        long PosStartDelete = -1;
                        long lenRecord = 0;
                        long lenRead = 0;
                        bool isBlankRow = true;
                        bool AtWasLineStart = atInitialLineStart;

                        // Read to the next CR or LF, ensure the next line pointer is placed properly
                        do
                        {
                            byte b = 0;
                            if (rfd.StreamRawData.Position >= rfd.FileSize)
                            {
                                atInitialLineStart = false;
                                eof = true;
                                break;
                            }

                            try
                            {
                                b = rfd.BinaryReader.ReadByte();
                            }
                            catch
                            {
                                atInitialLineStart = false;
                                eof = true;
                                break;
                            }

                            lenRead += 1;
                            // The offset just after the first 127 byte on the line is kept. For
                            // CBE, the column count is measured up to it.
                            if (PosStartDelete < 0 && b == 127)
                            {
                                PosStartDelete = rfd.StreamRawData.Position;
                            }

                            if (b == 10)
                            {
                                atInitialLineStart = false;
                                break;
                            }
                            else if (b == 13)
                            {
                                atInitialLineStart = false;
                                // Read ahead to LF
                                long NextByte = rfd.StreamRawData.Position;
                                b = rfd.BinaryReader.ReadByte();
                                // A byte can never be negative.
                                if (b < 0)
                                {
                                    eof = true;
                                    break;
                                }
                                // A line feed after a CR is consumed as part of the same line end.
                                // Any other byte is given back by rewinding.
                                switch (b)
                                {
                                    // A line feed after the CR belongs to this line end
                                    case 10:
                                        break;
                                    // Next iteration of the repeat...until will deal with it if it is a new line char
                                    default:
                                        rfd.StreamRawData.Position = NextByte;
                                        break;
                                }
                                break;
                            }
                            else
                            {
                                if (b != 32)
                                {
                                    isBlankRow = false;
                                }
                                lenRecord += 1;
                                alLine.Add(b);
                                // Check the length of the line if wrapping is limited
                                // So must keep this routine fast
                                if ((rfd.RawDataType == RawDataTypes.CBA) &
                                    (rfd.IsFixedLineSize && lenRecord >= rfd.FixedColumnWidth * 2))
                                {
                                    atInitialLineStart = true;
                                    break;
                                }
                            }
                        } while (true);
                        // CR enters here
                        // So does newline, so does eof
                        if (lenRead < 0)
                        {
                            eof = true;
                            break;
                        }
                        // Ignore blank lines
                        if (!rfd.AcceptBlankLines && isBlankRow)
                        {
                            continue;
                        }
                        // As for ASC, a remainder after a forced split is dropped unless
                        // SplitLines is set.
                        if (AtWasLineStart && ((lenRecord == 0) || !rfd.SplitLines))
                        {
                            if (eof)
                            {
                                break;
                            }
                            continue;
                        }
                        // Add this line to the line list - read it as binary
                        if (lenRecord > Int32.MaxValue - 1)
                        {
                            lenRecord = Int32.MaxValue - 1;
                        }
                        // The line bytes are copied into an array so the CBA/CBE converter can
                        // turn them into column values. The serial and card are then read from
                        // those values.
                        byte[] asBytes = new byte[lenRecord];
                        alLine.CopyTo(0, asBytes, 0, (int)lenRecord);
                        short[] asBinary;
                        if (rfd.RawDataType == RawDataTypes.CBA)
                        {
                            asBinary = RawDataConvert.CBAtoBinary(asBytes);
                        }
                        else
                        {
                            asBinary = RawDataConvert.CBEtoBinary(asBytes);
                        }

                        string RecordAsString = RawDataConvert.BinaryToString(asBinary);
                        long SerialNumber;
                        short CardNumber;
                        RawGetID(RecordAsString, out SerialNumber, out CardNumber);
                        RawLinePosition rlp = new RawLinePosition(FileIndex, Pos, (int)lenRecord, SerialNumber, CardNumber);
                        rlpc.Add(rlp);

                        long AdjustedLen = 0;
                        if (rfd.RawDataType == RawDataTypes.CBA)
                        {
                            // CBA columns are byte pairs, rounded up. For example, 161 bytes gives
                            // 81 columns.
                            AdjustedLen = (lenRecord + 1) / 2;
                        }
                        else
                        {
                            if ((rfd.RawDataType == RawDataTypes.CBE) &
                                (PosStartDelete >= 0))
                            {
                                // CBE columns run from the line start to just before the first 127
                                // byte. A line without one gives 0 and does not widen
                                // maxLineLength.
                                AdjustedLen = PosStartDelete - Pos - 1;
                            }
                        }
                        if (AdjustedLen > maxLineLength)
                        {
                            maxLineLength = (int)AdjustedLen;
                        }

                        if (eof)
                        {
                            break;
                        }
                    }
                }
                // Get details from the CSI file
                else if (rfd.RawDataType == RawDataTypes.CSI)
                {
                    // CSI has no terminators. Each record is ColumnsPerLine columns of two bytes,
                    // so the minimum line width is the record width.
                    if (!rfd.IsFixedLineSize && rfd.ColumnsPerLine > maxLineLength)
                    {
                        maxLineLength = rfd.ColumnsPerLine;
                    }
                    while (true)
                    {
                        if (rfd.StreamRawData.Position >= rfd.FileSize)
                        {
                            eof = true;
                            break;
                        }
                        // Check for the cancel
                        if (bwRaw != null && bwRaw.CancellationPending)
                        {
                            wasStopped = true;
                            dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                            break;
                        }
                        // Do not update all the time
                        if (rfd.StreamRawData.Position > NextPercentPosition)
                        {
                            if (bwRaw != null)
                            {
                                int percentSoFar = (int)(rfd.StreamRawData.Position * 100 / rfd.FileSize);
                                bwRaw.ReportProgress(percentSoFar++);
                                NextPercentPosition = rfd.FileSize * percentSoFar / 100;
                            }
                            Thread.Sleep(0);
                        }

                        // Read one complete line to count the characters
                        // Log the position and the length when this is found
                        long Pos = rfd.StreamRawData.Position;
                        // Two bytes per column. For example, 80 columns read 160 bytes; the last
                        // record may be shorter.
                        byte[] abBinary = rfd.BinaryReader.ReadBytes(rfd.ColumnsPerLine * 2);
                        short[] asBinary;
                        asBinary = RawDataConvert.CSItoBinary(abBinary);

                        bool isBlankRow = true;
                        foreach (short ch in asBinary)
                        {
                            if (ch != 0)
                            {
                                isBlankRow = false;
                                break;
                            }
                        }
                        // Ignore blank lines
                        if (!rfd.AcceptBlankLines && isBlankRow)
                        {
                            // Padding bytes after each record are skipped even when the record is
                            // blank.
                            rfd.StreamRawData.Position += rfd.PaddingAfter;
                            continue;
                        }
                        string RecordAsString = RawDataConvert.BinaryToString(asBinary);
                        // Log the line position
                        long PosAfter = rfd.StreamRawData.Position;
                        long lenRecord = PosAfter - Pos;
                        // Limit the length to the fixed width unless lines are to be split
                        if (rfd.IsFixedLineSize && lenRecord > rfd.FixedColumnWidth * 2 && !rfd.SplitLines)
                        {
                            lenRecord = rfd.FixedColumnWidth * 2;
                        }

                        if (rfd.IsFixedLineSize && lenRecord > rfd.FixedColumnWidth * 2)
                        {
                            int posString = 0;
                            long lenWhole = lenRecord;
                            // Each chunk is FixedColumnWidth * 2 bytes and becomes its own line.
                            // For example, width 40 and a 160-byte record give two 80-byte lines,
                            // at Pos and at Pos + 80.
                            do
                            {
                                if (Pos >= PosAfter)
                                {
                                    break;
                                }
                                if (lenWhole < 0)
                                {
                                    break;
                                }
                                lenRecord = lenWhole;
                                if (lenRecord > rfd.FixedColumnWidth * 2)
                                {
                                    lenRecord = rfd.FixedColumnWidth * 2;
                                }
                                long SerialNumber;
                                short CardNumber;
                                // The string index moves by half the byte length, because each
                                // column is two bytes.
                                RawGetID(RecordAsString.Substring(posString, (int)lenRecord / 2), out SerialNumber, out CardNumber);
                                RawLinePosition rlp = new RawLinePosition(FileIndex, Pos, (int)lenRecord, SerialNumber, CardNumber);
                                rlpc.Add(rlp);
                                Pos += rfd.FixedColumnWidth * 2;
                                lenWhole -= rfd.FixedColumnWidth * 2;
                                posString += (int)lenRecord / 2;
                            } while (true);
                        }
                        else
                        {
                            long SerialNumber;
                            short CardNumber;
                            RawGetID(RecordAsString, out SerialNumber, out CardNumber);
                            RawLinePosition rlp = new RawLinePosition(FileIndex, Pos, (int)lenRecord, SerialNumber, CardNumber);
                            rlpc.Add(rlp);
                        }

                        if (eof)
                        {
                            break;
                        }

                        // The stream is moved past the padding only after the record has been
                        // listed, so Pos stays at the record start.
                        rfd.StreamRawData.Position += rfd.PaddingAfter;
                    }
                }
                // Ensure the progress bar gets to the top if the total file length was different to the calculated file length
                bwRaw?.ReportProgress(100);
            }
            catch (Exception e)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawRead, null, null, e);
            }
        }
        #endregion

        #region "MemoryStream"
        // Set up a stream in memory to use to operate on the raw data
        // If the stream exists, close it and rebuild
        private void RawMemoryStart()
        {
            if (rfdc == null)
            {
                return;
            }
            // The memory file is added to rfdc once and its index reused. On later calls the old
            // stream is closed, although the fresh details object made here is not the one stored.
            RawFileDetails rfd = new RawFileDetails(AllTexts.CON_File_Memory);

            if (indexMemory < 0)
            {
                indexMemory = (short)rfdc.Count;
                rfdc.Add(rfd);
            }
            else
            {
                RawFileDetails rfdOld = rfdc[indexMemory];
                rfdOld.CloseAll();
            }

            // Create a memory stream
            MemoryStream mem = new MemoryStream();
            rfd.StreamRawData = mem;
            // Binary edits use the default encoding and text edits UTF-16, so text keeps any
            // character.
            if (isBinary)
            {
                rfd.Encoding = System.Text.Encoding.Default;
            }
            else
            {
                rfd.Encoding = System.Text.Encoding.Unicode;
            }
            rfd.BinaryWriter = new BinaryWriter(rfd.StreamRawData, rfd.Encoding);
            rfd.BinaryReader = new BinaryReader(rfd.StreamRawData, rfd.Encoding);
            rfd.StreamRawData.Position = 0;
            // The MRDATA type makes line reads use the record intro instead of a file format.
            rfd.RawDataType = RawDataTypes.MRDATA;
        }

        // Using line information kept in rsdc,  get back a serial number, its card records combined together and its line position records
        public bool RawDataGetSerial(DataNeeded dn, int SerialToGet, out string RecordAsString, out short[] BinaryRecord, out RawSerialDetail rsd)
        {
            BinaryRecord = null;
            RecordAsString = null;
            rsd = null;

            if (rsdc == null)
            {
                return false;
            }
            // The index is a position in rsdc, not a serial number.
            if (SerialToGet < 0 || SerialToGet >= serialsInTotal)
            {
                return false;
            }

            try
            {
                // The serial record shows whether this is a new serial number and what lines relate to it
                rsd = rsdc[SerialToGet];

                if (Pdp.CardDataFormat)
                {
                    StringBuilder sb = null;
                    if (dn != DataNeeded.BinaryOnly)
                    {
                        // The combined record starts as all spaces (or zeros), so missing or
                        // invalid cards leave blank slots.
                        sb = new StringBuilder(maxSerialLength);
                        sb.Append(' ', maxSerialLength);
                    }
                    if (dn != DataNeeded.StringOnly)
                    {
                        BinaryRecord = new short[maxSerialLength];
                        BinaryRecord.Initialize();
                    }

                    // Get the card numbers in turn: the list is sorted by card number for a given serial number
                    foreach (RawLinePosition rlpCard in rsd.RawLinePositionCollection)
                    {
                        // Cards the project does not define are left out of the combined record.
                        if (Pdp.CardNumberCollection.IsThisCardValid(rlpCard.Card))
                        {
                            // The order is sequential by the detail stored in rsdc
                            string CardAsString;
                            short[] CardAsBinary;
                            RawDataGetLine(dn, rlpCard, out CardAsString, out CardAsBinary);
                            // Each card occupies its own slot in the combined record, starting at
                            // card × divisor. For example, card 2 with divisor 100 starts at 200.
                            int PosStart = rlpCard.Card * Pdp.DigitsForCardDivisor;
                            if (dn != DataNeeded.BinaryOnly)
                            {
                                sb.Remove(PosStart, CardAsString.Length);
                                sb.Insert(PosStart, CardAsString);
                            }
                            if (dn != DataNeeded.StringOnly)
                            {
                                CardAsBinary.CopyTo(BinaryRecord, PosStart);
                            }
                        }
                    }

                    if (dn != DataNeeded.BinaryOnly)
                    {
                        RecordAsString = sb.ToString();
                    }
                }
                else
                {
                    // Without cards, a serial has a single line, and that line is the record.
                    RawLinePosition rlp = rsd.RawLinePositionCollection[0];
                    RawDataGetLine(dn, rlp, out RecordAsString, out BinaryRecord);
                }
                return true;
            }
            catch
            {
            }

            return false;
        }

        // Using line information kept in rlpc,  get back a string that's', getting it back from the requested input file
        public bool RawDataGetLine(DataNeeded dn, int LineToGet, out string RecordAsString, out short[] BinaryRecord, out RawLinePosition rlp)
        {
            BinaryRecord = null;
            RecordAsString = null;
            rlp = null;

            if (rlpc == null)
            {
                return false;
            }
            if (LineToGet < 0 || LineToGet >= rlpc.Count)
            {
                return false;
            }

            rlp = rlpc[LineToGet];

            return RawDataGetLine(dn, rlp, out RecordAsString, out BinaryRecord);
        }

        // Using line information kept in rlpc,  get back a string that's', getting it back from the requested input file
        public bool RawDataGetLine(DataNeeded dn, RawLinePosition rlp, out string RecordAsString, out short[] BinaryRecord)
        {
            BinaryRecord = null;
            RecordAsString = null;

            if (rlp == null)
            {
                return false;
            }

            short FileIndex = rlp.FileIndex;
            RawFileDetails rfd = rfdc[FileIndex];
            if (rfd.StreamRawData == null || rfd.BinaryReader == null)
            {
                return false;
            }

            try
            {
                // The stream is shared by every line of a file, so it is positioned before each
                // read.
                if (rfd.StreamRawData.Position != rlp.Position)
                {
                    rfd.StreamRawData.Position = rlp.Position;
                }

                if (rfd.RawDataType == RawDataTypes.MRDATA)
                {
                    // Read the length
                    int lenRecord;
                    bool isBinary;
                    // Each memory record starts with a 12-byte intro giving its length and whether
                    // it is binary.
                    MRDATA.InterpretIntro(rfd.BinaryReader.ReadBytes(MRDATA.BytesForMRDATAIntro), out lenRecord, out isBinary);

                    if (isBinary)
                    {
                        // Binary - return both string and binary
                        BinaryRecord = MRDATA.RawDataBinaryIn(rfd.BinaryReader.ReadBytes(lenRecord));
                        // Short records are padded with zero columns up to the fixed width.
                        if ((rfd.IsFixedLineSize) && (BinaryRecord.Length < rfd.FixedColumnWidth))
                        {
                            short[] BinaryRecordOriginal = (short[])BinaryRecord.Clone();
                            BinaryRecord = new short[rfd.FixedColumnWidth];
                            BinaryRecordOriginal.CopyTo(BinaryRecord, 0);
                        }
                        if (dn != DataNeeded.BinaryOnly)
                        {
                            RecordAsString = RawDataConvert.BinaryToString(BinaryRecord);
                        }
                    }
                    else
                    {
                        // Text, Unicode - return both string and binary
                        StringBuilder sb = new StringBuilder(lenRecord / 2);
                        sb.Append(MRDATA.RawDataUnicodeIn(rfd.BinaryReader.ReadBytes(lenRecord)));
                        if ((rfd.IsFixedLineSize) && (sb.Length < rfd.FixedColumnWidth))
                        {
                            sb.Append(' ', rfd.FixedColumnWidth - sb.Length);
                        }
                        RecordAsString = sb.ToString();
                        if (dn != DataNeeded.StringOnly)
                        {
                            BinaryRecord = RawDataConvert.StringToBinary(RecordAsString);
                        }
                        return true;
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.ASC)
                {
                    byte[] abBytes = rfd.BinaryReader.ReadBytes(rlp.Length);
                    RawDataLineASC(rfd, abBytes, rlp.Length, out RecordAsString);
                    if (rfd.CombineShortLines)
                    {
                        // In combined lines, the terminators kept inside the record become commas
                        // for display.
                        RecordAsString = RecordAsString.Replace("\r\n", ", ");
                        RecordAsString = RecordAsString.Replace('\n', ',');
                    }
                    if (dn != DataNeeded.StringOnly)
                    {
                        BinaryRecord = RawDataConvert.StringToBinary(RecordAsString);
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.UNI)
                {
                    byte[] abBytes = rfd.BinaryReader.ReadBytes(rlp.Length);
                    RecordAsString = rfd.Encoding.GetString(abBytes);
                    if ((rfd.IsFixedLineSize) && (RecordAsString.Length < rfd.FixedColumnWidth))
                    {
                        RecordAsString = RecordAsString.PadRight(rfd.FixedColumnWidth);
                    }
                    if (dn != DataNeeded.StringOnly)
                    {
                        BinaryRecord = RawDataConvert.StringToBinary(RecordAsString);
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.CBA)
                {
                    BinaryRecord = RawDataConvert.CBAtoBinary(rfd.BinaryReader.ReadBytes(rlp.Length));
                    if ((rfd.IsFixedLineSize) && (BinaryRecord.Length < rfd.FixedColumnWidth))
                    {
                        short[] archsOriginal = (short[])BinaryRecord.Clone();
                        BinaryRecord = new short[rfd.FixedColumnWidth];
                        archsOriginal.CopyTo(BinaryRecord, 0);
                    }
                    if (dn != DataNeeded.BinaryOnly)
                    {
                        RecordAsString = RawDataConvert.BinaryToString(BinaryRecord);
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.CBE)
                {
                    BinaryRecord = RawDataConvert.CBEtoBinary(rfd.BinaryReader.ReadBytes(rlp.Length));
                    if (dn != DataNeeded.BinaryOnly)
                    {
                        RecordAsString = RawDataConvert.BinaryToString(BinaryRecord);
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.CSI)
                {
                    BinaryRecord = RawDataConvert.CSItoBinary(rfd.BinaryReader.ReadBytes(rlp.Length));
                    if ((rfd.IsFixedLineSize) && (BinaryRecord.Length < rfd.FixedColumnWidth))
                    {
                        short[] asOriginal = (short[])BinaryRecord.Clone();
                        BinaryRecord = new short[rfd.FixedColumnWidth];
                        asOriginal.CopyTo(BinaryRecord, 0);
                    }
                    if (dn != DataNeeded.BinaryOnly)
                    {
                        RecordAsString = RawDataConvert.BinaryToString(BinaryRecord);
                    }
                    return true;
                }

            }
            catch
            {
            }
            return false;
        }

        // Turn a record into ASCII text
        public bool RawDataLineASC(RawFileDetails rfd, byte[] asBytes, int lenBytes, out string RecordAsString)
        {
            RecordAsString = null;
            try
            {
                StringBuilder sb = new StringBuilder(lenBytes);

                // Take a chance that this is UTF8 and ask for UTF8 conversion, and then switch to UTF8 if this is not blank
                if (rfd.Encoding != System.Text.Encoding.UTF8)
                {
                    bool isANSIChars;
                    if (CheckEncoding.AreBytesUTF8(asBytes, lenBytes, out isANSIChars))
                    {
                        if (!isANSIChars)
                        {
                            rfd.Encoding = System.Text.Encoding.UTF8;
                        }
                    }
                }

                foreach (ListLongCount llc in llcc)
                {
                    // The entries are in column order, so the first one starting beyond the line
                    // ends the loop.
                    if (llc.Identifier > lenBytes)
                    {
                        break;
                    }
                    int Length;
                    bool HasFixedLen = false;
                    // A negative count marks a filler span that is copied as found. A positive
                    // count marks a character question that is padded with spaces to its full
                    // width.
                    if (llc.Count < 0)
                    {
                        Length = (int)(-llc.Count);
                    }
                    else
                    {
                        HasFixedLen = true;
                        Length = (int)llc.Count;
                    }
                    // Clip the span to the bytes actually present. For example, start 15, length
                    // 66 and only 40 bytes gives 40 - 15 + 1 = 26.
                    if (llc.Identifier + Length > lenBytes)
                    {
                        Length = lenBytes - (int)llc.Identifier + 1;
                        if (Length <= 0)
                        {
                            break;
                        }
                    }
                    MemoryStream MS = new MemoryStream();
                    // Identifier is 1-based, so column 1 is byte offset 0.
                    MS.Write(asBytes, (int)llc.Identifier - 1, Length);
                    MS.Position = 0;
                    BinaryReader BR = new BinaryReader(MS, rfd.Encoding);

                    // Each span is decoded on its own with the file encoding, so a multi-byte
                    // character in a question counts as one column. A fixed-width question can
                    // then come back short, and the padding below refills it.
                    char[] achs = BR.ReadChars(Length);
                    sb.Append(achs);
                    // Once we've got to the limit, force the fixed length
                    if (HasFixedLen)
                    {
                        int iRead = achs.Length;
                        while (iRead++ < Length)
                        {
                            sb.Append(' ');
                        }
                    }
                }
                // Now fixed length
                if (rfd.IsFixedLineSize && sb.Length < rfd.FixedColumnWidth)
                {
                    sb.Append(' ', rfd.FixedColumnWidth - sb.Length);
                }
                RecordAsString = sb.ToString();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Using line information kept in rlpc,  get back a line position
        public bool RawDataGetLinePosition(int LineToGet, out RawLinePosition rlp)
        {
            rlp = null;

            if (rlpc == null)
            {
                return false;
            }
            if (LineToGet < 0 || LineToGet >= rlpc.Count)
            {
                return false;
            }

            rlp = rlpc[LineToGet];
            return true;
        }

        // Using a line already pulled back, work out its serial and card numbers
        private bool RawGetID(string RecordAsString, out long SerialNumber, out short CardNumber)
        {
            SerialNumber = 0;
            CardNumber = 0;

            if (Pdp == null || RecordAsString == null || RecordAsString.Length == 0)
            {
                return false;
            }
            try
            {
                if (Pdp.LocationSerial > 0 && Pdp.WidthSerial > 0)
                {
                    long SerialAsLong;
                    // Locations are 1-based; the converter takes a 0-based offset.
                    DataValueTypes dvt = RawDataConvert.GetValueFromString(RecordAsString, Pdp.LocationSerial - 1, Pdp.WidthSerial, out SerialAsLong);
                    if (dvt == DataValueTypes.Good)
                    {
                        SerialNumber = SerialAsLong;
                    }
                    else
                    {
                        // These counters are never reset here, so they add up across scans and
                        // edits.
                        faultySerials += 1;
                    }
                }
                if (Pdp.LocationCard > 0 && Pdp.WidthCard > 0)
                {
                    int CardAsInt;
                    DataValueTypes dvt = RawDataConvert.GetValueFromString(RecordAsString, Pdp.LocationCard - 1, Pdp.WidthCard, out CardAsInt);
                    // A card must parse and lie in 1 to 32767. Anything else counts as faulty and
                    // leaves card 0.
                    if (dvt == DataValueTypes.Good && CardAsInt > 0 && CardAsInt <= Int16.MaxValue)
                    {
                        CardNumber = (short)CardAsInt;
                    }
                    else
                    {
                        faultyCards += 1;
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        // Create a new output file, with a default type depending on content
        public bool RawDataOpenWrite(string FileNameFull, DataLog dlLog, bool useUTF8, out RawDataTypes rdtOfExtension)
        {
            rdtOfExtension = RawDataTypes.Unknown;

            rlpc = null;
            maxLineLength = 0;

            if (rfdc != null)
            {
                ClearAllFiles();
            }
            rfdc = new RawFileDetailsCollection();

            RawFileDetails rfd = new RawFileDetails(FileNameFull);
            short FileIndex = (short)rfdc.Count;
            indexCurrentFile = FileIndex;
            rfdc.Add(rfd);

            // Get the disk file open
            try
            {
                // FileMode.Create truncates an existing file, and FileShare.None keeps others out
                // while writing.
                rfd.StreamRawData = new FileStream(FileNameFull, FileMode.Create, FileAccess.Write, FileShare.None);
            }
            catch (Exception e)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
                rfd.StreamRawData = null;
                return false;
            }


            if (rfd.StreamRawData == null)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawWrite, null, null);
                return false;
            }

            // Get input type from extension
            string ext = Path.GetExtension(rfd.FullFileName);
            if (string.Compare(ext, ".UNI", true) == 0)
            {
                rdtOfExtension = RawDataTypes.UNI;
                // Add a Unicode preamble 
                rfd.Encoding = new System.Text.UTF8Encoding(true);
            }
            else if (string.Compare(ext, ".ASC", true) == 0)
            {
                rdtOfExtension = RawDataTypes.ASC;
                if (useUTF8)
                {
                    rfd.Encoding = new System.Text.UTF8Encoding(true);
                }
                else
                {
                    rfd.Encoding = System.Text.Encoding.Default;
                }
            }
            else if (string.Compare(ext, ".CBA", true) == 0)
            {
                rdtOfExtension = RawDataTypes.CBA;
                rfd.Encoding = Encoding.Default;
                isBinary = true;
            }
            else if (string.Compare(ext, ".CBE", true) == 0)
            {
                rdtOfExtension = RawDataTypes.CBE;
                rfd.Encoding = Encoding.Default;
                isBinary = true;
            }
            else if (string.Compare(ext, ".CSI", true) == 0)
            {
                rdtOfExtension = RawDataTypes.CSI;
                rfd.Encoding = Encoding.Default;
                isBinary = true;
            }
            else
            {
                rdtOfExtension = RawDataTypes.Unknown;
                // An unknown extension leaves the file open in rfdc but reports failure.
                return false;
            }

            rfd.RawDataType = rdtOfExtension;

            RawDataWritePreamble(rfd, dlLog);

            return true;
        }

        // Set up a binary writer
        public bool RawDataWritePreamble(RawFileDetails rfd, DataLog dlLog)
        {
            try
            {
                // The stream is emptied so any earlier content is gone before the preamble is
                // written.
                rfd.StreamRawData.Position = 0;
                rfd.StreamRawData.SetLength(0);

                // Put in preamble (if we need one), encoding object knows how to do this
                if (rfd.RawDataType == RawDataTypes.ASC)
                {
                    // Don't add a preamble
                    rfd.Encoding = Encoding.Default;
                    rfd.BinaryWriter = new BinaryWriter(rfd.StreamRawData, rfd.Encoding);
                }
                else
                {
                    // Add a preamble
                    rfd.BinaryWriter = new BinaryWriter(rfd.StreamRawData, rfd.Encoding);
                    byte[] preamble = rfd.Encoding.GetPreamble();
                    if ((preamble != null) && (preamble.Length > 0))
                    {
                        rfd.BinaryWriter.Write(preamble);
                    }
                }
            }
            catch (Exception e)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
                return false;
            }
            return true;
        }

        // Using the first input file, set the record - used by fix a record
        public bool RawDataPutLine(string RecordAsString, out long PositionPut)
        {
            return RawDataPutLine(indexCurrentFile, RecordAsString, out PositionPut);
        }

        // Save a binary record - used by fix a record
        public bool RawDataPutLine(short[] BinaryRecord, out long PositionPut)
        {
            return RawDataPutLine(indexCurrentFile, BinaryRecord, out PositionPut);
        }

        // Using any input file, set the record and the position
        public bool RawDataPutLine(int FileIndex, string RecordAsString, out long PositionPut)
        {
            PositionPut = -1;
            RawFileDetails rfd = rfdc[FileIndex];
            if (rfd.StreamRawData == null || rfd.BinaryWriter == null)
            {
                return false;
            }

            // Records are always appended, so a replaced line leaves its old copy in place.
            // PositionPut is where the new copy starts.
            rfd.StreamRawData.Seek(0, SeekOrigin.End);
            PositionPut = rfd.StreamRawData.Position;
            try
            {
                if (rfd.RawDataType == RawDataTypes.MRDATA)
                {
                    if (RecordAsString != null)
                    {
                        byte[] abRecord = MRDATA.RawDataOut(RecordAsString);
                        rfd.BinaryWriter.Write(abRecord);
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.ASC)
                {
                    // RecordAsString is dereferenced here before the null test on the next line.
                    int lenString = RecordAsString.Length;
                    if ((RecordAsString != null) && (lenString > 0))
                    {
                        foreach (ListLongCount llc in llcc)
                        {
                            if (llc.Identifier > lenString)
                            {
                                break;
                            }
                            int Length;
                            bool HasFixedLen = false;
                            if (llc.Count < 0)
                            {
                                Length = (int)(-llc.Count);
                            }
                            else
                            {
                                HasFixedLen = true;
                                Length = (int)llc.Count;
                            }
                            // The same clipping as on reading. The record is rebuilt span by span
                            // so that the byte layout follows the question list.
                            if (llc.Identifier + Length > lenString)
                            {
                                Length = lenString - (int)llc.Identifier + 1;
                                if (Length <= 0)
                                {
                                    break;
                                }
                            }

                            byte[] asBytes = System.Text.Encoding.Default.GetBytes(
                                RecordAsString.Substring((int)llc.Identifier - 1, Length));
                            // A fixed-width question writes exactly Length bytes, so a multi-byte
                            // character can be cut at the question's edge. Filler spans write
                            // every byte they encode to.
                            if (HasFixedLen)
                            {
                                rfd.BinaryWriter.Write(asBytes, 0, Length);
                            }
                            else
                            {
                                rfd.BinaryWriter.Write(asBytes);
                            }
                        }
                    }
                    // Put in the newline
                    byte[] abNewLine = System.Text.Encoding.Default.GetBytes(Environment.NewLine);
                    rfd.BinaryWriter.Write(abNewLine);
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.UNI)
                {
                    if ((RecordAsString != null) && (RecordAsString.Length > 0))
                    {
                        byte[] abBytes = System.Text.Encoding.UTF8.GetBytes(RecordAsString);
                        rfd.BinaryWriter.Write(abBytes);
                    }
                    // Put in the newline
                    byte[] abNewLine = System.Text.Encoding.UTF8.GetBytes(Environment.NewLine);
                    rfd.BinaryWriter.Write(abNewLine);
                    return true;
                }
            }
            catch (Exception e)
            {
                dlLogCurrent?.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
                return false;
            }
            return false;
        }

        // Save a binary record from input data and the position
        public bool RawDataPutLine(int FileIndex, short[] BinaryRecord, out long PositionPut)
        {
            PositionPut = -1;
            RawFileDetails rfd = rfdc[FileIndex];
            if (rfd.StreamRawData == null || rfd.BinaryWriter == null)
            {
                return false;
            }

            rfd.StreamRawData.Seek(0, SeekOrigin.End);
            PositionPut = rfd.StreamRawData.Position;
            try
            {
                if (rfd.RawDataType == RawDataTypes.MRDATA)
                {
                    if (BinaryRecord != null)
                    {
                        byte[] abRecord = MRDATA.RawDataOut(BinaryRecord);
                        rfd.BinaryWriter.Write(abRecord);
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.CBA)
                {
                    if ((BinaryRecord != null) && (BinaryRecord.Length > 0))
                    {
                        rfd.BinaryWriter.Write(RawDataConvert.BinarytoCBA(BinaryRecord));
                    }
                    // Put in the newline
                    foreach (char ch in Environment.NewLine)
                    {
                        rfd.BinaryWriter.Write(ch);
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.CBE)
                {
                    if ((BinaryRecord != null) && (BinaryRecord.Length > 0))
                    {
                        rfd.BinaryWriter.Write(RawDataConvert.BinarytoCBE(BinaryRecord));
                    }
                    // Put in the newline
                    foreach (char ch in Environment.NewLine)
                    {
                        rfd.BinaryWriter.Write(ch);
                    }
                    return true;
                }
                else if (rfd.RawDataType == RawDataTypes.CSI)
                {
                    // CSI records have no terminator, matching the scan, which reads fixed blocks.
                    if ((BinaryRecord != null) && (BinaryRecord.Length > 0))
                    {
                        rfd.BinaryWriter.Write(RawDataConvert.BinarytoCSI(BinaryRecord));
                    }
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        #endregion

        #region Collate
        // Sort the line positions, and collate the serial number information
        // First set the order of the line position class to Identifer
        public void SortBy(RawLinePositionOrders rlpoNew)
        {
            if (rlpc is not null)
            {
                rlpc.SortBy(rlpoNew);
            }
        }

        // Sort the line positions only
        public void SortDo()
        {
            if (rlpc is not null)
            {
                rlpc.SortDo();
            }
        }

        // Collate the raw input information: instead of having an array of lines, sort them by serial number and card
        // Get all records with missing cards
        public bool RawCollate(DataLog dlLog)
        {
            // Discard any current information
            RawCollateOff();
            rsdc = new RawSerialDetailCollection();

            if (rlpc == null)
            {
                return false;
            }
            try
            {
                long NextPercentPosition = 0;

                bwRaw?.ReportProgress(0, RawDataProgress.Collating);
                // Will find the range of the serials
                rlpc.SortBy(RawLinePositionOrders.Serial);

                // This will be the variable that holds one serial number with its cards
                RawSerialDetail rsd = null;

                // Go through the RLPs and create the RSDs, one per serial and adding all the card records & lines to Collection
                for (int iRecord = 0; iRecord < rlpc.Count; iRecord++)
                {
                    // Check for the cancel
                    if (bwRaw != null && bwRaw.CancellationPending)
                    {
                        wasStopped = true;
                        dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                        break;
                    }

                    RawLinePosition rlp = rlpc[iRecord];
                    // Do not update all the time
                    if (iRecord > NextPercentPosition)
                    {
                        if (bwRaw != null)
                        {
                            // The same throttling as in the scan, counted in lines instead of
                            // bytes.
                            int percentSoFar = iRecord * 100 / rlpc.Count;
                            bwRaw.ReportProgress(percentSoFar++);
                            NextPercentPosition = rlpc.Count * percentSoFar / 100;
                        }
                        Thread.Sleep(0);
                    }
                    if (Pdp.CardDataFormat)
                    {
                        if (rsd == null)
                        {
                            // First time in
                            rsd = new RawSerialDetail(rlp.Serial);
                        }
                        else if (rlp.Serial != rsd.Serial || (Pdp.CardNumberCollection.IsThisCardValid(rlp.Card) && (rlp.Card == 1 || rsd.ContainsCard(rlp.Card))))
                        {
                            //If it's a different serial number, or the same serial has card 1 or the same card twice,
                            //then store the last serial detail if a valid card is there... and remove it if there isn't
                            if (HasSerialValidCard(rsd))
                            {
                                // Save the details
                                rsdc.Add(rsd);
                            }
                            else
                            {
                                rsdc.RemovedSerialNumbers++;
                                dlLog.AddItem(DataLogItemTypes.ErrorRawRead, rsd, null, AllTexts.ERR_Serial_Removed);
                                hasBeenChanged = true;
                            }
                            rsd = new RawSerialDetail(rlp.Serial);
                        }
                    }
                    else
                    {
                        // Without cards, every line is its own respondent.
                        if (rsd != null)
                        {
                            rsdc.Add(rsd);
                        }
                        rsd = new RawSerialDetail(rlp.Serial);
                    }

                    // Store the line positions
                    rsd.AddLine(rlp);
                }
                // And save the last one again
                if (rsd != null)
                {
                    // The last group is dropped silently when it has no valid card; it is not
                    // counted as removed.
                    if (Pdp.CardDataFormat)
                    {
                        if (HasSerialValidCard(rsd))
                        {
                            // Save the details
                            rsdc.Add(rsd);
                        }
                    }
                    else
                    {
                        rsdc.Add(rsd);
                    }
                }
                bwRaw?.ReportProgress(100);
            }
            catch (Exception e)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawRead, null, null, e);
                return false;
            }

            if (rsdc != null)
            {

                // Count the serials
                serialsInTotal = rsdc.Count;
                // If there are no cards, set to the line length
                if (!Pdp.CardDataFormat && maxLineLength > maxSerialLength)
                {
                    maxSerialLength = maxLineLength;
                }

                RawCollateCheck(true, dlLog);
            }
            return true;
        }

        // Do the count of statistics
        public bool RawCollateCheck(bool IsFirstTime, DataLog dlLog)
        {
            // Need a collation table
            if (rsdc == null)
            {
                return false;
            }

            rsdc.DuplicatedSerialNumbers = 0;
            rsdc.FaultyCards = 0;
            rsdc.FaultySerialNumbers = 0;
            rsdc.MissingCards = 0;
            // On the first check the removed count from collation is kept; later checks start it
            // at zero.
            if (!IsFirstTime)
            {
                rsdc.RemovedSerialNumbers = 0;
            }

            try
            {
                // Ensure the collection is sorted by serial number & location
                rsdc.Sort();

                // Count all the duplicated serial numbers and finish off the missing cards logic
                int SerialSequence = 0;

                RawSerialDetail rsdLast = null;
                foreach (RawSerialDetail rsd in rsdc)
                {
                    rsd.Sequence = 0;
                    // Don't clear the card details yet - as it may well need to be reused

                    // Look for duplicates, which must be adjacent to one another because it is sorted by serial
                    if (rsdLast != null)
                    {
                        // Check duplicates by comparing serials to one another
                        if (rsd.Serial == rsdLast.Serial)
                        {
                            // In a run of equal serials, the first gets sequence 1 retroactively
                            // and the rest 2, 3 and so on. Sequence 0 means unique.
                            if (SerialSequence == 0)
                            {
                                rsdLast.Sequence = ++SerialSequence;
                            }
                            rsd.Sequence = ++SerialSequence;
                        }
                        else
                        {
                            // Different serial, so start a new sequence
                            SerialSequence = 0;

                            // Limits of serial numbers found
                            if (rsd.Serial > 0 && rsd.Serial < rsdc.LowestSerialNumber)
                            {
                                rsdc.LowestSerialNumber = rsd.Serial;
                            }
                            if (rsd.Serial > rsdc.HighestSerialNumber)
                            {
                                rsdc.HighestSerialNumber = rsd.Serial;
                            }
                        }
                    }
                    rsdLast = rsd;
                }

                // Check each serial number
                for (int iSerial = 0; iSerial < rsdc.Count; iSerial++)
                {
                    RawSerialDetail rsd = rsdc[iSerial];

                    // Check on serial number
                    if (rsd.Serial <= 0)
                    {
                        dlLog.AddItem(DataLogItemTypes.ErrorRawRead, rsd, null, AllTexts.ERR_Serial_Faulty);
                        rsdc.FaultySerialNumbers++;
                    }
                    else if (rsd.Sequence > 0)
                    {
                        dlLog.AddItem(DataLogItemTypes.ErrorRawRead, rsd, null, AllTexts.ERR_Serial_Duplicate);
                        rsdc.DuplicatedSerialNumbers++;
                    }

                    if (Pdp.CardDataFormat)
                    {
                        // Check on card numbers & missing cards
                        // Go through the card numbers for this row and check if a card is invalid
                        foreach (RawLinePosition rlpCard in rsd.RawLinePositionCollection)
                        {
                            if (!Pdp.CardNumberCollection.IsThisCardValid(rlpCard.Card))
                            {
                                // Faulty cards are counted only on the first check, so later
                                // checks do not count them twice.
                                if (IsFirstTime)
                                {
                                    dlLog.AddItem(DataLogItemTypes.ErrorRawRead, rsd, null, AllTexts.ERR_Card_Faulty);
                                    rsd.HasFaultyCards = true;
                                    rsdc.FaultyCards++;
                                    hasBeenChanged = true;
                                }
                            }
                            else
                            {
                                // A valid card at card × divisor widens the combined record by the
                                // longest line. For example, card 3, divisor 100 and lines of 80
                                // give 380.
                                if ((rlpCard.Card * Pdp.DigitsForCardDivisor + maxLineLength) > maxSerialLength)
                                {
                                    maxSerialLength = rlpCard.Card * Pdp.DigitsForCardDivisor + maxLineLength;
                                }
                            }
                        }

                        // Go through the valid card numbers, noting those in range that are specified in the control  file
                        StringBuilder sb = new StringBuilder();
                        foreach (CardNumber cn in Pdp.CardNumberCollection)
                        {
                            // Only Fixed cards are required, so a missing Optional card is not
                            // reported.
                            if (cn.CardType == CardTypes.Fixed)
                            {
                                bool Found = false;
                                foreach (RawLinePosition rlpCard in rsd.RawLinePositionCollection)
                                {
                                    if (rlpCard.Card == cn.CardNumberValue)
                                    {
                                        Found = true;
                                        break;
                                    }
                                }
                                if (!Found)
                                {
                                    sb.Append(cn.CardNumberValue.ToString());
                                    sb.Append(" ");
                                }
                            }
                        }
                        // If some cards weren't found, we have missing cards
                        if (sb.Length > 0)
                        {
                            dlLog.AddItem(DataLogItemTypes.ErrorRawRead, rsd, null, AllTexts.ERR_Card_Missing);
                            rsd.HasFaultyCards = true;
                            rsdc.MissingCards++;
                        }

                        // Sort these lines into a specific order
                        rsd.RawLinePositionCollection.SortBy(RawLinePositionOrders.SerialAndCard);
                    }
                }
            }
            catch (Exception e)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawRead, null, null, e);
                return false;
            }

            if (rsdc != null)
            {
                // Count the serials
                serialsInTotal = rsdc.Count;
                // If there are no cards, set to the line length
                if (!Pdp.CardDataFormat && maxLineLength > maxSerialLength)
                {
                    maxSerialLength = maxLineLength;
                }

            }

            return true;
        }

        // Check that the serial has at least one card that is valid in the Project Details
        private bool HasSerialValidCard(RawSerialDetail rsdCheck)
        {
            if (Pdp.CardNumberCollection == null)
                return false;

            foreach (RawLinePosition rlpCheck in rsdCheck.RawLinePositionCollection)
            {
                if (Pdp.CardNumberCollection.IsThisCardValid(rlpCheck.Card))
                {
                    return true;
                }
            }
            return false;
        }

        // Forget the collation
        public void RawCollateOff()
        {
            rsdc = null;
            serialsInTotal = 0;
            SetMaxSerialLength();
        }
        #endregion Collate

        #region Tidy
        // Remove faulty serials
        public void RawTidyDiscardFaulty()
        {
            if (rsdc == null)
            {
                return;
            }
            // Don't clear linePositions - they may well need to be used for a record

            // Go through the table from the end and remove the faulty rows
            for (int i = rsdc.Count - 1; i >= 0; i--)
            {
                RawSerialDetail rsd = rsdc[i];
                if (rsd.Serial <= 0)
                {
                    rsdc.RemoveAt(i);
                    serialsInTotal--;
                    hasBeenChanged = true;
                }
            }
            // The count is recomputed from the collection, which makes the decrements above
            // redundant but harmless.
            serialsInTotal = rsdc.Count;
            rsdc.FaultySerialNumbers = 0;
        }

        // Renumber faulty serials
        public void RawTidyAllocateFaulty(Int64 StartSerial)
        {
            if (rsdc == null)
            {
                return;
            }
            // Don't clear linePositions - they may well need to be used for a record
            Int64 NewSerial = StartSerial;
            // Faulty serials are numbered upward in table order from StartSerial.
            for (int i = 0; i < rsdc.Count; i++)
            {
                RawSerialDetail rsd = rsdc[i];
                if (rsd.Serial <= 0)
                {
                    RawTidyChangeSerial(rsd, NewSerial);
                    NewSerial++;
                }
            }
        }

        // Discard any record with not enough cards
        public void RawTidyDiscardMissing()
        {
            if (rsdc == null || !Pdp.CardDataFormat)
            {
                return;
            }
            // Go through the table from the end and remove the rows with missing cards
            for (int i = rsdc.Count - 1; i >= 0; i--)
            {
                RawSerialDetail rsd = rsdc[i];
                // Determine if there are any faulty cards
                if (rsd.HasFaultyCards)
                {
                    bool Missing = false;
                    // Go through the valid card numbers, noting those in range that are specified in the control  file
                    foreach (CardNumber cn in Pdp.CardNumberCollection)
                    {
                        if (cn.CardType == CardTypes.Fixed)
                        {
                            bool Found = false;
                            foreach (RawLinePosition rlpCard in rsd.RawLinePositionCollection)
                            {
                                if (rlpCard.Card == cn.CardNumberValue)
                                {
                                    Found = true;
                                    break;
                                }
                            }
                            if (!Found)
                            {
                                Missing = true;
                                break;
                            }
                        }
                    }
                    // If there are missing cards, delete this row
                    if (Missing)
                    {
                        rsdc.RemoveAt(i);
                        serialsInTotal--;
                        hasBeenChanged = true;
                    }
                }
            }
            serialsInTotal = rsdc.Count;
            // Ensure not to report on these again
            rsdc.MissingCards = 0;
        }

        // Add any missing cards
        public void RawTidyAddMissing()
        {
            if (rsdc == null || !Pdp.CardDataFormat)
            {
                return;
            }
            // Go through the table and add the missing cards to each row
            foreach (RawSerialDetail rsd in rsdc)
            {
                // Determine if there are any faulty cards
                if (rsd.HasFaultyCards)
                {
                    // Go through the valid card numbers, noting those in range that are specified in the control  file
                    foreach (CardNumber cn in Pdp.CardNumberCollection)
                    {
                        if (cn.CardType == CardTypes.Fixed)
                        {
                            bool Found = false;
                            foreach (RawLinePosition rlpCard in rsd.RawLinePositionCollection)
                            {
                                if (rlpCard.Card == cn.CardNumberValue)
                                {
                                    Found = true;
                                    break;
                                }
                            }
                            // Create a line of blanks with the job, serial and card set in it
                            // The user can then go and edit it
                            if (!Found)
                            {
                                if (isBinary)
                                {
                                    // The new card line is sized to the longest line, with zero
                                    // columns except for the job, serial and card.
                                    short[] BinaryRecord = new short[maxLineLength];
                                    if ((Pdp.LocationJob > 0) && (!string.IsNullOrEmpty(Pdp.JobName)))
                                    {
                                        short[] JobName = RawDataConvert.StringToBinary(Pdp.JobName);
                                        JobName.CopyTo(BinaryRecord, Pdp.LocationJob - 1);
                                    }
                                    if ((Pdp.LocationSerial > 0) && (Pdp.WidthSerial > 0))
                                    {
                                        short[] Serial;
                                        RawDataConvert.PutValueToBinary(rsd.Serial, Pdp.WidthSerial, out Serial);
                                        Serial.CopyTo(BinaryRecord, Pdp.LocationSerial - 1);
                                    }
                                    if ((Pdp.LocationCard > 0) && (Pdp.WidthCard > 0))
                                    {
                                        short[] Card;
                                        RawDataConvert.PutValueToBinary((long)cn.CardNumberValue, Pdp.WidthCard, out Card);
                                        Card.CopyTo(BinaryRecord, Pdp.LocationCard - 1);
                                    }
                                    long PositionPut;
                                    // The blank card is written to the memory file, and its line
                                    // position points there.
                                    RawDataPutLine(indexMemory, BinaryRecord, out PositionPut);
                                    RawLinePosition rlp = new RawLinePosition(indexMemory, PositionPut, maxLineLength, rsd.Serial, cn.CardNumberValue);
                                    rsd.AddLine(rlp);
                                }
                                // Text file
                                else
                                {
                                    StringBuilder sb = new StringBuilder(maxLineLength);
                                    sb.Append(' ', maxLineLength);
                                    if ((Pdp.LocationJob > 0) && (!string.IsNullOrEmpty(Pdp.JobName)))
                                    {
                                        sb.Remove(Pdp.LocationJob - 1, Pdp.JobName.Length);
                                        sb.Insert(Pdp.LocationJob - 1, Pdp.JobName);
                                    }
                                    if ((Pdp.LocationSerial > 0) && (Pdp.WidthSerial > 0))
                                    {
                                        string SerialOut;
                                        RawDataConvert.PutValueToString(rsd.Serial, Pdp.WidthSerial, out SerialOut);
                                        sb.Remove(Pdp.LocationSerial - 1, Pdp.WidthSerial);
                                        sb.Insert(Pdp.LocationSerial - 1, SerialOut);
                                    }
                                    if ((Pdp.LocationCard > 0) && (Pdp.WidthCard > 0))
                                    {
                                        string CardOut;
                                        RawDataConvert.PutValueToString((long)cn.CardNumberValue, Pdp.WidthCard, out CardOut);
                                        sb.Remove(Pdp.LocationCard - 1, Pdp.WidthCard);
                                        sb.Insert(Pdp.LocationCard - 1, CardOut);
                                    }
                                    long PositionPut;
                                    RawDataPutLine(indexMemory, sb.ToString(), out PositionPut);
                                    RawLinePosition rlp = new RawLinePosition(indexMemory, PositionPut, maxLineLength, rsd.Serial, cn.CardNumberValue);
                                    rsd.AddLine(rlp);
                                }
                                hasBeenChanged = true;
                            }
                        }
                    }

                    // Sort these lines into a specific order
                    rsd.RawLinePositionCollection.SortBy(RawLinePositionOrders.SerialAndCard);
                }
            }
            // Ensure not to report on these again
            rsdc.MissingCards = 0;
        }

        // Discard any record that contains a duplicate serial number
        public void RawTidyDiscardDuplicates()
        {
            if (rsdc == null)
            {
                return;
            }
            // Go through the table from the end and remove the duplicated rows
            long SerialLast = 0;
            for (int i = rsdc.Count - 1; i >= 0; i--)
            {
                RawSerialDetail rsd = rsdc[i];
                if (rsd.Serial == SerialLast)
                {
                    rsdc.RemoveAt(i);
                    serialsInTotal--;
                    hasBeenChanged = true;
                }
                SerialLast = rsd.Serial;
            }
            serialsInTotal = rsdc.Count;
            rsdc.DuplicatedSerialNumbers = 0;
        }

        // Renumber duplicated serials
        public void RawTidyAllocateDuplicates(Int64 StartSerial)
        {
            if (rsdc == null)
            {
                return;
            }
            // Don't clear linePositions - they may well need to be used for a record
            Int64 NewSerial = StartSerial;
            foreach (RawSerialDetail rsd in rsdc)
            {
                // Check for the entries marked in sequence
                if (rsd.Sequence > 0)
                {
                    RawTidyChangeSerial(rsd, NewSerial);
                    NewSerial++;
                }
            }
        }

        // Renumber from a set point
        public void RawTidyAllocateNew(Int64 StartSerial, EntryLog elLog)
        {
            if (rsdc == null)
            {
                return;
            }
            // Don't clear linePositions - they may well need to be used for a record
            Int64 NewSerial = StartSerial;
            foreach (RawSerialDetail rsd in rsdc)
            {
                elLog.AddInformation(rsd.Serial.ToString(), NewSerial.ToString());
                RawTidyChangeSerial(rsd, NewSerial);
                NewSerial++;
            }
        }

        // Renumber by adding to each
        public void RawTidyAddNew(Int64 AddSerial, EntryLog elLog)
        {
            if (rsdc == null)
            {
                return;
            }
            // Don't clear linePositions - they may well need to be used for a record
            Int64 NewSerial;
            foreach (RawSerialDetail rsd in rsdc)
            {
                // Each serial is shifted by AddSerial, and the old and new values are logged.
                NewSerial = rsd.Serial + AddSerial;
                elLog.AddInformation(rsd.Serial.ToString(), NewSerial.ToString());
                RawTidyChangeSerial(rsd, NewSerial);
            }
        }

        // Combine numbers to make one
        public void RawTidyCombineNew(int newColumn1, int newWidth1, int newColumn2, int newWidth2, EntryLog elLog)
        {
            if (rsdc == null)
            {
                return;
            }

            for (int i = 0; i < rsdc.Count; i++)
            {
                bool IsValue = true;
                Int64 SerialValue = 0;
                string RecordAsString;
                short[] RecordAsBinary;
                RawSerialDetail rsd;
                // The combined record of serial i is read so that both columns come from the same
                // respondent.
                if (RawDataGetSerial(DataNeeded.Both, i, out RecordAsString, out RecordAsBinary, out rsd))
                {
                    DataValueTypes dvt = RawDataConvert.GetValueFromString(RecordAsString, newColumn1 - 1, newWidth1, out SerialValue);
                    if (dvt != DataValueTypes.Good)
                    {
                        IsValue = false;
                    }
                    if (newColumn2 > 0)
                    {
                        Int64 MinValueCol2; Int64 MaxValueCol2;
                        // The largest value column 2 can hold sets the multiplier. For example,
                        // width 2 gives 99, so 123 and 45 combine to 123 × 100 + 45 = 12345.
                        RawDataConvert.MaxValueForWidth(newWidth2, out MinValueCol2, out MaxValueCol2);
                        Int64 ColValue2;
                        dvt = RawDataConvert.GetValueFromString(RecordAsString, newColumn2 - 1, newWidth2, out ColValue2);
                        if (dvt == DataValueTypes.Good)
                        {
                            // Shift column 1 up past the width of column 2, and add col 2
                            try
                            {
                                SerialValue *= (MaxValueCol2 + 1);
                                SerialValue += ColValue2;
                            }
                            catch
                            {
                                IsValue = false;
                                SerialValue = 0;
                            }
                        }
                        else
                        {
                            // When column 2 is unreadable, column 1 is still shifted, but the
                            // result is logged as a fault.
                            IsValue = false;
                            try
                            {
                                SerialValue *= (MaxValueCol2 + 1);
                            }
                            catch
                            {
                                SerialValue = 0;
                            }
                        }
                    }
                }
                else
                {
                    IsValue = false;
                }
                if (!IsValue)
                {
                    elLog.AddFault(rsd.Serial.ToString(), SerialValue.ToString());
                }
                else
                {
                    elLog.AddInformation(rsd.Serial.ToString(), SerialValue.ToString());
                }
                // The serial is changed even when the value is faulty, so a failed read leaves 0.
                RawTidyChangeSerial(rsd, SerialValue);
            }
        }

        // Renumber one serial - used by the renumbering methods above
        private void RawTidyChangeSerial(RawSerialDetail rsd, Int64 NewSerial)
        {
            // Mark that there has been a change
            hasBeenChanged = true;

            // This changes the serial
            rsd.SerialChanged(NewSerial);

            // About to do a change here
            if ((Pdp.LocationSerial > 0) && (Pdp.WidthSerial > 0))
            {
                foreach (RawLinePosition rlp in rsd.RawLinePositionCollection)
                {
                    // Get back the Raw data - a string and binary record
                    string RecordAsString;
                    short[] BinaryRecord;
                    RawDataGetLine(DataNeeded.Both, rlp, out RecordAsString, out BinaryRecord);

                    // This is the length after the change: extending the line if it's too short
                    long PositionPut;
                    int lenLine;
                    if (isBinary)
                    {
                        lenLine = BinaryRecord.Length;
                        // A line too short to hold the serial field is extended so that the new
                        // value fits.
                        if (Pdp.LocationSerialEnd > lenLine)
                        {
                            lenLine = Pdp.LocationSerialEnd;
                            short[] BinaryRecordOriginal = BinaryRecord;
                            BinaryRecord = new short[lenLine];
                            BinaryRecordOriginal.CopyTo(BinaryRecord, 0);
                        }
                        // Save modified line to memory - do not alter source
                        short[] NewValue;
                        RawDataConvert.PutValueToBinary(NewSerial, Pdp.WidthSerial, out NewValue);
                        NewValue.CopyTo(BinaryRecord, Pdp.LocationSerial - 1);
                        // The changed line is appended to the memory file. The source file is
                        // never written.
                        RawDataPutLine(indexMemory, BinaryRecord, out PositionPut);
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder(RecordAsString.Length);
                        sb.Append(RecordAsString);
                        lenLine = RecordAsString.Length;
                        if (Pdp.LocationSerialEnd > lenLine)
                        {
                            sb.Append(' ', Pdp.LocationSerialEnd - RecordAsString.Length);
                            lenLine = Pdp.LocationSerialEnd;
                        }
                        // Save modified line to memory - do not alter source
                        string NewValue;
                        RawDataConvert.PutValueToString(NewSerial, Pdp.WidthSerial, out NewValue);
                        sb.Remove(Pdp.LocationSerial - 1, Pdp.WidthSerial);
                        sb.Insert(Pdp.LocationSerial - 1, NewValue);
                        RawDataPutLine(indexMemory, sb.ToString(), out PositionPut);
                    }
                    // The line now points at its memory copy, with the new serial and the card it
                    // had before.
                    rlp.LineReplaced(indexMemory, PositionPut, lenLine, NewSerial, rlp.Card);
                }
            }
        }

        public void RawEditColumn(RawLinePosition rlp, int ColumnToChange, Int16 NewColumn)
        {
            // For a binary edit, the line must reach the edited column.
            int lenLine = ColumnToChange;
            if (lenLine > maxLineLength)
            {
                maxLineLength = lenLine;
            }

            // Save modified line to memory - do not alter source
            if (isBinary)
            {
                short[] BinaryRecord;
                string RecordAsString;
                // A text line gets no change from this overload; only binary lines are handled.
                RawDataGetLine(DataNeeded.Both, rlp, out RecordAsString, out BinaryRecord);
                if (lenLine > BinaryRecord.Length)
                {
                    short[] BinaryRecordOriginal = BinaryRecord;
                    BinaryRecord = new short[lenLine];
                    BinaryRecordOriginal.CopyTo(BinaryRecord, 0);
                }
                // Columns are 1-based.
                BinaryRecord[ColumnToChange - 1] = NewColumn;
                string NewRecord = RawDataConvert.BinaryToString(BinaryRecord);
                long NewSerialNumber;
                short NewCardNumber;
                // The serial and card are read again, since the edit may have touched either
                // field.
                RawGetID(NewRecord, out NewSerialNumber, out NewCardNumber);
                long PositionPut;
                RawDataPutLine(indexMemory, BinaryRecord, out PositionPut);
                rlp.LineReplaced(indexMemory, PositionPut, NewRecord.Length, NewSerialNumber, NewCardNumber);
            }

            hasBeenChanged = true;
        }

        public void RawEditColumn(RawLinePosition rlp, int ColumnToChange, char NewChar)
        {
            RawEditColumn(rlp, ColumnToChange, NewChar.ToString());
        }

        public void RawEditColumn(RawLinePosition rlp, int ColumnToChange, string sNewChars)
        {
            // The line must reach the last edited column. For example, column 10 with 3 characters
            // gives 12.
            int iEndColumn = ColumnToChange + sNewChars.Length - 1;
            int lenLine = iEndColumn;
            if (lenLine > maxLineLength)
            {
                maxLineLength = lenLine;
            }

            // Save modified line to memory - do not alter source
            if (isBinary)
            {
                short[] BinaryRecord;
                string RecordAsString;
                RawDataGetLine(DataNeeded.Both, rlp, out RecordAsString, out BinaryRecord);
                if (lenLine > BinaryRecord.Length)
                {
                    short[] BinaryRecordOriginal = BinaryRecord;
                    BinaryRecord = new short[lenLine];
                    BinaryRecordOriginal.CopyTo(BinaryRecord, 0);
                }
                for (int i = 0; i < sNewChars.Length; i++)
                {
                    // Each character is turned into its column value before it is stored.
                    BinaryRecord[ColumnToChange + i - 1] = RawDataConvert.CharToBinaryColumn(sNewChars[i]);
                }
                string NewRecord = RawDataConvert.BinaryToString(BinaryRecord);
                long NewSerialNumber;
                short NewCardNumber;
                RawGetID(NewRecord, out NewSerialNumber, out NewCardNumber);
                long PositionPut;
                RawDataPutLine(indexMemory, BinaryRecord, out PositionPut);
                rlp.LineReplaced(indexMemory, PositionPut, NewRecord.Length, NewSerialNumber, NewCardNumber);
            }
            else
            {
                string RecordAsString; short[] BinaryRecord;
                RawDataGetLine(DataNeeded.StringOnly, rlp, out RecordAsString, out BinaryRecord);
                StringBuilder sb = new StringBuilder(RecordAsString.Length);
                sb.Append(RecordAsString);
                if (lenLine > sb.Length)
                {
                    sb.Append(' ', lenLine - sb.Length);
                }
                for (int i = 0; i < sNewChars.Length; i++)
                {
                    sb[ColumnToChange + i - 1] = sNewChars[i];
                }
                string NewRecord = sb.ToString();
                long NewSerialNumber;
                short NewCardNumber;
                RawGetID(NewRecord, out NewSerialNumber, out NewCardNumber);
                long PositionPut;
                RawDataPutLine(indexMemory, NewRecord, out PositionPut);
                rlp.LineReplaced(indexMemory, PositionPut, NewRecord.Length, NewSerialNumber, NewCardNumber);
            }

            hasBeenChanged = true;
        }

        public void RawLineToMemory(RawLinePosition rlp)
        {
            // Check it isn't already in memory
            if (rlp.FileIndex == indexMemory)
            {
                return;
            }

            // The serial, card and length are kept from the line as read, because copying does not
            // change them.
            long NewSerialNumber = rlp.Serial;
            short NewCardNumber = rlp.Card;
            int NewLen = rlp.Length;

            // Save modified line to memory - do not alter source
            long PositionPut;
            if (isBinary)
            {
                short[] BinaryRecord;
                string RecordAsString;
                RawDataGetLine(DataNeeded.BinaryOnly, rlp, out RecordAsString, out BinaryRecord);
                RawDataPutLine(indexMemory, BinaryRecord, out PositionPut);
                rlp.LineReplaced(indexMemory, PositionPut, NewLen, NewSerialNumber, NewCardNumber);
            }
            else
            {
                string RecordAsString;
                short[] BinaryRecord;
                RawDataGetLine(DataNeeded.StringOnly, rlp, out RecordAsString, out BinaryRecord);
                RawDataPutLine(indexMemory, RecordAsString, out PositionPut);
                rlp.LineReplaced(indexMemory, PositionPut, NewLen, NewSerialNumber, NewCardNumber);
            }

            hasBeenChanged = true;
        }

        public void RawNewLineToMemory(int WhereInsert)
        {
            if (WhereInsert < 0)
            {
                return;
            }

            long PositionPut;
            RawLinePosition rlp;
            if (IsBinary)
            {
                // A new line is blank at the current longest width, with serial and card 0, until
                // it is edited.
                short[] BinaryRecord = new short[maxLineLength];
                BinaryRecord.Initialize();
                RawDataPutLine(indexMemory, BinaryRecord, out PositionPut);
            }
            else
            {
                StringBuilder sb = new StringBuilder(maxLineLength);
                sb.Append(' ', maxLineLength);
                RawDataPutLine(indexMemory, sb.ToString(), out PositionPut);
            }
            rlp = new RawLinePosition(indexMemory, PositionPut, maxLineLength, 0, 0);
            // An index at or past the end appends the line.
            if (WhereInsert >= rlpc.Count)
            {
                rlpc.Add(rlp);
            }
            else
            {
                rlpc.Insert(WhereInsert, rlp);
            }

            hasBeenChanged = true;
        }

        public bool RawDeleteLine(int LineToDelete)
        {
            if (rlpc == null || LineToDelete < 0 || LineToDelete >= rlpc.Count)
            {
                return false;
            }

            // Only the line list entry is removed; the bytes stay in their file.
            rlpc.RemoveAt(LineToDelete);
            hasBeenChanged = true;
            return true;
        }

        public bool IsLineInMemory(int LineToCheck)
        {
            if (rlpc == null || LineToCheck < 0 || LineToCheck >= rlpc.Count)
            {
                return false;
            }

            return (rlpc[LineToCheck].FileIndex == indexMemory);
        }
        #endregion

        #region "Identifier Creation"

        /// <summary>
        /// Create an empty record for the size of the longest
        /// </summary>
        /// <param name="sbRecord"></param>
        public void MakeRawRecord(out StringBuilder sbRecord)
        {
            // The empty record is as wide as the combined card record, which is maxSerialLength.
            sbRecord = new StringBuilder(maxSerialLength);
            sbRecord.Append(' ', maxSerialLength);
        }

        /// <summary>
        /// Create an empty record for the size of the longest
        /// </summary>
        /// <param name="BinaryRecord"></param>
        public void MakeRawRecord(out short[] BinaryRecord)
        {
            BinaryRecord = new short[maxSerialLength];
            BinaryRecord.Initialize();
        }

        /// <summary>
        /// Add the jobname, serial number and card number to a record, not just the first one if card format
        /// </summary>
        /// <param name="Serial"></param>
        /// <param name="Pdp"></param>
        /// <param name="sbRecord"></param>
        public void IdentifiersToRawRecord(long Serial, ProjectDetailsPortable Pdp, StringBuilder sbRecord)
        {
            if (Pdp.CardDataFormat)
            {
                int MaxEntryLength = Pdp.RecordLength;
                foreach (CardNumber cn in Pdp.CardNumberCollection)
                {
                    // Each card's identifiers go into its slot at card × divisor.
                    int StartPos = cn.CardNumberValue * Pdp.DigitsForCardDivisor;
                    // Only add optional cards if there is some data on them
                    if (cn.CardType != CardTypes.Optional ||
                        !RawDataConvert.IsBlankSB(sbRecord, StartPos, MaxEntryLength))
                    {
                        if ((Pdp.LocationJob > 0) && (!string.IsNullOrEmpty(Pdp.JobName)))
                        {
                            RawDataConvert.PutStringToSB(sbRecord, StartPos + Pdp.LocationJob - 1, Pdp.JobName.Length, Pdp.JobName);
                        }
                        if ((Pdp.LocationSerial > 0) && (Pdp.WidthSerial > 0))
                        {
                            RawDataConvert.PutValueToSB(sbRecord, StartPos + Pdp.LocationSerial - 1, Pdp.WidthSerial, Serial);
                        }
                        if ((Pdp.LocationCard > 0) && (Pdp.WidthCard > 0))
                        {
                            RawDataConvert.PutValueToSB(sbRecord, StartPos + Pdp.LocationCard - 1, Pdp.WidthCard, (long)cn.CardNumberValue);
                        }
                    }
                }
            }
            else
            {
                if ((Pdp.LocationJob > 0) && (!string.IsNullOrEmpty(Pdp.JobName)))
                {
                    RawDataConvert.PutStringToSB(sbRecord, Pdp.LocationJob - 1, Pdp.JobName.Length, Pdp.JobName);
                }
                if ((Pdp.LocationSerial > 0) && (Pdp.WidthSerial > 0))
                {
                    RawDataConvert.PutValueToSB(sbRecord, Pdp.LocationSerial - 1, Pdp.WidthSerial, Serial);
                }
            }
        }

        /// <summary>
        /// Add the jobname, serial number and card number to a record, not just the first one if card format
        /// </summary>
        /// <param name="Serial"></param>
        /// <param name="Pdp"></param>
        /// <param name="BinaryRecord"></param>
        public void IdentifiersToRawRecord(long Serial, ProjectDetailsPortable Pdp, short[] BinaryRecord)
        {
            if (Pdp.CardDataFormat)
            {
                int MaxEntryLength = Pdp.RecordLength;
                foreach (CardNumber cn in Pdp.CardNumberCollection)
                {
                    int StartPos = cn.CardNumberValue * Pdp.DigitsForCardDivisor;
                    // Only add optional cards if there is some data on them
                    if (cn.CardType != CardTypes.Optional ||
                        !RawDataConvert.IsBlankBinary(BinaryRecord, StartPos, MaxEntryLength))
                    {
                        if ((Pdp.LocationJob > 0) && (!string.IsNullOrEmpty(Pdp.JobName)))
                        {
                            RawDataConvert.PutStringToBinary(BinaryRecord, StartPos + Pdp.LocationJob - 1, Pdp.JobName.Length, Pdp.JobName);
                        }
                        if ((Pdp.LocationSerial > 0) && (Pdp.WidthSerial > 0))
                        {
                            RawDataConvert.PutValueToBinary(BinaryRecord, StartPos + Pdp.LocationSerial - 1, Pdp.WidthSerial, Serial);
                        }
                        if ((Pdp.LocationCard > 0) && (Pdp.WidthCard > 0))
                        {
                            RawDataConvert.PutValueToBinary(BinaryRecord, StartPos + Pdp.LocationCard - 1, Pdp.WidthCard, (long)cn.CardNumberValue);
                        }
                    }
                }
            }
            else
            {
                if ((Pdp.LocationJob > 0) && (!string.IsNullOrEmpty(Pdp.JobName)))
                {
                    RawDataConvert.PutStringToBinary(BinaryRecord, Pdp.LocationJob - 1, Pdp.JobName.Length, Pdp.JobName);
                }
                if ((Pdp.LocationSerial > 0) && (Pdp.WidthSerial > 0))
                {
                    RawDataConvert.PutValueToBinary(BinaryRecord, Pdp.LocationSerial - 1, Pdp.WidthSerial, Serial);
                }
            }
        }
        #endregion

        #region GetList  - to provide information for ASC input files to change the record size from UTF8 to other formats
        // From the entries, pull back the locations
        public static ListLongCountCollection GetCharacterQuestionsList(ProjectDetailsPortable Pdp)
        {
            // Only Character questions get fixed spans; every other column falls into the filler
            // spans.
            ListLongCountCollection listLoc = new ListLongCountCollection();
            foreach (Entry entry in Pdp.Entries)
            {
                if (entry.AnswerType == AnswerType.Character)
                {
                    if (entry is QuestionEntry)
                    {
                        ListLongCount llc = new ListLongCount(((QuestionEntry)entry).DataLocation, ((QuestionEntry)entry).DataWidth);
                        listLoc.Add(llc);
                    }
                }
            }
            // Sorting by location must come first, because the gap filling below walks the entries
            // in column order.
            listLoc.Sort();

            ListLongCountCollection listLocFinal = new ListLongCountCollection();
            // Add in any missing bits
            long PosNext = 1;
            foreach (ListLongCount llc in listLoc)
            {
                if (PosNext < llc.Identifier)
                {
                    // A gap before a character question gets a negative count, which marks its
                    // columns as free-length and unpadded. For example, with PosNext 1 and a
                    // question at column 10, the entry is (1, -9): columns 1 to 9.
                    ListLongCount New_llc = new ListLongCount(PosNext, (PosNext - llc.Identifier));
                    listLocFinal.Add(New_llc);
                }
                listLocFinal.Add(llc);
                // The next expected column is the first one after this question. For example,
                // column 10 with width 5 gives 15.
                PosNext = llc.Identifier + llc.Count;
            }

            // Add the rest up to the record length at the end
            if (PosNext <= Pdp.RecordLength)
            {
                // The tail runs from PosNext up to RecordLength as a negative, unpadded count. For
                // example, PosNext 15 with RecordLength 80 gives (15, -66), which is columns 15 to
                // 80.
                ListLongCount New_llcEnd = new ListLongCount(PosNext, (PosNext - Pdp.RecordLength - 1));
                listLocFinal.Add(New_llcEnd);
            }

            return listLocFinal;
        }
        #endregion
    }
}
