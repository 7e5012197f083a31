using System;
using System.IO;
using System.Text;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// This class contains can be completely populated for a file
    /// the first time we read in the information.
    /// </summary>
    public class RawFileDetails
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RawFileDetails(string sFullName)
        {
            // Starts with the type unknown, the platform default encoding, and the change time set
            // to now in UTC.
            this.sFullFileName = sFullName;
            this.rdtRaw = RawDataTypes.Unknown;
            this.encodingRaw = Encoding.Default;
            this.dtLastChanged = DateTime.UtcNow;

            if (this.sFullFileName != null)
            {
                // We don't know if string length will need to match so do a string comparison
                if (string.Compare(this.sFullFileName, AllTexts.CON_File_Memory) == 0)
                {
                    this.streamRaw = new MemoryStream();
                    this.isInMemory = true;
                }
            }
        }

        /// <summary>
        /// Closes all we are using.
        /// </summary>
        public void CloseAll()
        {
            // Close errors are ignored so that the references and lock flags are always reset
            // afterwards.
            try
            {
                // The reader and writer are closed before the stream they wrap.
                this.brRaw?.Close();
                this.bwRaw?.Close();
                this.streamRaw?.Close();
            }
            catch (Exception)
            {
            }

            this.streamRaw = null;
            this.brRaw = null;
            this.bwRaw = null;
            // Clearing both lock flags lets the file be locked and accessed again after it is
            // reopened.
            this.hasBeenLocked = false;
            this.hasFailedToLock = false;
        }

        /// <summary>
        /// FileLength.
        /// </summary>
        public long FileSize
        {
            get { return this.sizeRaw; }
            set { this.sizeRaw = value; }
        }

        /// <summary>
        /// FileType.
        /// </summary>
        public RawDataTypes RawDataType
        {
            get { return this.rdtRaw; }
            set { this.rdtRaw = value; }
        }

        /// <summary>
        /// File Type from extension.
        /// </summary>
        public RawDataTypes RawDataTypeExtension
        {
            get { return this.rdtRawExtension; }
            set { this.rdtRawExtension = value; }
        }

        /// <summary>
        /// Encoding.
        /// </summary>
        public Encoding Encoding
        {
            get { return this.encodingRaw; }
            set { this.encodingRaw = value; }
        }

        /// <summary>
        /// BinaryReader.
        /// </summary>
        public BinaryReader BinaryReader
        {
            get { return this.brRaw; }
            set { this.brRaw = value; }
        }

        /// <summary>
        /// BinaryWriter.
        /// </summary>
        public BinaryWriter BinaryWriter
        {
            get { return this.bwRaw; }
            set { this.bwRaw = value; }
        }

        /// <summary>
        /// Was last changed.
        /// </summary>
        public DateTime WhenLastChanged
        {
            get { return this.dtLastChanged; }
            set { this.dtLastChanged = value; }
        }

        public int ColumnsPerLine
        {
            get { return this.columnsPerLine; }
            set { this.columnsPerLine = value; }
        }

        public int PaddingAfter
        {
            get { return this.paddingAfter; }
            set { this.paddingAfter = value; }
        }

        public int FixedColumnWidth
        {
            get { return this.fixedColumnWidth; }
            set { this.fixedColumnWidth = value; }
        }

        /// <summary>
        /// Tells us if the lines of text are a fixed or variable width.
        /// </summary>
        public bool IsFixedLineSize
        {
            get { return this.isFixedLineSize; }
            set { this.isFixedLineSize = value; }
        }

        /// <summary>
        /// Tells us how we should assemble lines.
        /// </summary>
        public bool CombineShortLines
        {
            get { return this.combineShortLines; }
            set { this.combineShortLines = value; }
        }

        /// <summary>
        /// Tells us if we should discard blank lines.
        /// </summary>
        public bool AcceptBlankLines
        {
            get { return this.acceptBlankLines; }
            set { this.acceptBlankLines = value; }
        }

        /// <summary>
        /// Tells us how we should assemble lines.
        /// </summary>
        public bool SplitLines
        {
            get { return this.splitLines; }
            set { this.splitLines = value; }
        }

        /// <summary>
        /// We have used a ThreadPool to lock the data, so don't trust StreamRaw.
        /// </summary>
        public bool HasBeenLocked
        {
            get { return this.hasBeenLocked; }
            set { this.hasBeenLocked = value; }
        }

        /// <summary>
        /// We have used a ThreadPool to lock the data, but failed, so do not access.
        /// </summary>
        public bool HasFailedToLock
        {
            get { return this.hasFailedToLock; }
            set { this.hasFailedToLock = value; }
        }

        /// <summary>
        /// A flag used to auto-collate.
        /// </summary>
        public bool DoCollate
        {
            get { return this.autoCollate; }
            set { this.autoCollate = value; }
        }

        /// <summary>
        /// A flag used to auto-read.
        /// </summary>
        public bool DoRead
        {
            get { return this.autoRead; }
            set { this.autoRead = value; }
        }

        /// <summary>
        /// We measured the file and it was null/empty.
        /// </summary>
        public bool MessageEmpty
        {
            get { return this.messageEmpty; }
            set { this.messageEmpty = value; }
        }

        /// <summary>
        /// The Filename.
        /// </summary>
        public string FullFileName
        {
            get { return this.sFullFileName; }
            set { this.sFullFileName = value; }
        }

        /// <summary>
        /// The file name without its path, or the memory file name.
        /// </summary>
        public string FileName
        {
            // A memory file returns its full name as is. A disk file returns only the name without
            // its path. A null name returns null.
            get
            {
                if (this.sFullFileName != null)
                {
                    if (this.isInMemory)
                    {
                        return this.sFullFileName;
                    }

                    return Path.GetFileName(this.sFullFileName);
                }

                return null;
            }
        }

        /// <summary>
        /// Tells us if the file is a memory file.
        /// </summary>
        public bool IsInMemory
        {
            get { return this.isInMemory; }
        }

        /// <summary>
        /// Contains the StreamReader if we use this.
        /// </summary>
        public StreamReader StreamAsText;

        /// <summary>
        /// Normally the stream we work from, unless we use Text.
        /// </summary>
        public Stream StreamRawData
        {
            get { return this.streamRaw; }
            set
            {
                // Any open writer is closed before the stream is swapped, so it cannot write to
                // the replaced stream. The reader is left alone.
                this.bwRaw?.Close();

                this.streamRaw = value;
            }
        }

        /// <summary>
        /// True if file is know to contain Binary.
        /// </summary>
        public bool IsBinary
        {
            get
            {
                // Only the CBA, CBE and CSI types count as binary. Unknown and every other type
                // count as text.
                return this.rdtRaw == RawDataTypes.CBA
                    || this.rdtRaw == RawDataTypes.CBE
                    || this.rdtRaw == RawDataTypes.CSI;
            }
        }

        /// <summary>
        /// We've warned the user that data will be converted to UTF-8.
        /// </summary>
        public bool WarnedAboutUTF8;

        private Stream streamRaw;
        private BinaryReader brRaw;
        private BinaryWriter bwRaw;
        private RawDataTypes rdtRaw;
        private RawDataTypes rdtRawExtension;
        private Encoding encodingRaw;
        private DateTime dtLastChanged;
        private long sizeRaw;
        private int columnsPerLine;
        private int paddingAfter;
        private int fixedColumnWidth;
        private bool isFixedLineSize;
        private bool acceptBlankLines;
        private bool combineShortLines;
        private bool splitLines;
        private bool autoRead;
        private bool autoCollate;
        private bool hasBeenLocked;
        private bool hasFailedToLock;
        private readonly bool isInMemory;
        private bool messageEmpty;
        private string sFullFileName;
    }
}
