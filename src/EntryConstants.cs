using System;
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Fixed values shared by the definition model, the data layer and the screens.
    /// </summary>
    public static class EntryConstants
    {
        /// <summary>
        /// Time-only values are held as a DateTime on 1 January of this year, and any date in a
        /// later year is a real date.
        /// </summary>
        public const int MinimumYear = 1800;

        /// <summary>
        /// The name of the serial number: its CSV column and the entry MakeSerialEntry makes.
        /// </summary>
        public const string SerialName = "Serial";

        /// <summary>
        /// The name the serial number column had in older data files; still read as the serial.
        /// </summary>
        public const string SerialNameOld = "SerialNumber";

        /// <summary>
        /// Format for writing doubles so that they read back to the same value.
        /// </summary>
        public const string StrDoubleFormat = "R";

        /// <summary>
        /// Order of the data codes in one card column, 1 to 12 ('X' stands for '-' and 'V' for
        /// '&amp;').
        /// </summary>
        public const string StrDataCodeOrderDefault = "1234567890XV";

        /// <summary>
        /// The program version written into a new project.
        /// </summary>
        public const string ProgramVersionFull = "1.0.0.0";

        // Layout defaults for a new project (LayoutValuesBlock)
        public const int ValueQuestBeforeDefault = 1;
        public const int ValueQuestColsDefault = 1;
        public const int ValueQuestGridWidthDefault = 10;
        public const int ValueQuestLengthDefault = 60;
        public const int ValueQuestWidthDefault = 80;
        public const int ValueTabsLengthDefault = 60;
        public const int ValueTabsWidthDefault = 132;

        /// <summary>
        /// Extensions (with the dot, any case) of the pictures a package may hold.
        /// </summary>
        public static readonly HashSet<string> PictureFileTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".webp"
        };

        /// <summary>
        /// Extensions (with the dot, any case) of the videos a package may hold.
        /// </summary>
        public static readonly HashSet<string> VideoFileTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".mp4", ".3gp", ".webm", ".mkv"
        };

        /// <summary>
        /// Extensions (with the dot, any case) of the music a package may hold.
        /// </summary>
        public static readonly HashSet<string> MusicFileTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".mp3", ".wav", ".ogg", ".m4a", ".aac", ".flac"
        };

        /// <summary>
        /// AES key size, in bits, of the encrypted parts of a package: the package key
        /// (InputFileDefinition.Key) is KeySizePackage / 8 = 32 bytes.
        /// </summary>
        public const int KeySizePackage = 256;

        /// <summary>
        /// AES block size, in bits, of the encrypted parts of a package: the IV is 16 bytes.
        /// </summary>
        public const int BlockSizePackage = 128;

        /// <summary>
        /// The 16-byte IV of the AES-256 values held in a package (FTP details).
        /// </summary>
        public static readonly byte[] CheckP1 =
        {
            0xEF, 0x70, 0xDE, 0xBF, 0x6E, 0x83, 0x8B, 0xD3, 0x33, 0xE7, 0xCB, 0x68, 0xDA, 0x99, 0x2E, 0xB2
        };

        /// <summary>
        /// The 32-byte key of the AES-256 values held in a package (FTP details).
        /// </summary>
        public static readonly byte[] CheckP2 =
        {
            0xF4, 0x75, 0x2E, 0x5E, 0x4F, 0x3D, 0x2E, 0x50, 0x1E, 0xAC, 0x40, 0xF9, 0xA7, 0x08, 0xB3, 0xFA,
            0x8F, 0x3F, 0xC4, 0x76, 0x37, 0x79, 0x5F, 0xD9, 0xC6, 0xBE, 0xDA, 0xC6, 0x41, 0xB2, 0x7D, 0x9A
        };
    }
}
