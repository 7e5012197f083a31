/*
 * Opens a zipped input package, checks that it has its four required XML parts, and loads them
 * into objects. ScanPackage first lists each entry and unpacks media: images become bitmaps in
 * memory, and video or music goes to temporary files. ReadQPSMRinp then reads the project and
 * header, derives a key and vector from them to decrypt the check part, and attaches the options
 * to the project. The caller owns the media in the part list and frees it with
 * DeletePackageTempFiles; the two getters look media up by package name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using Android.Graphics;
using System.Security.Cryptography;

namespace VeldaTro.Britenix.Portable.Library
{
    public class PackageHandling
    {
        // Read and check package (e.g. qpsmrinp on Android)
        public static bool ReadQPSMRinp(string sProjectToOpen, out ProjectDetailsPortable Pdp, out List<PackagePartInfo> ppiList,
                                out InputFileDefinition ifd, out InputFileCheck ifc, out InputFileOptions ifo)
        {
            // All outputs are set to null first, so any output not reached stays null on a false
            // return; ppiList keeps its list once ScanPackage succeeds, so the caller can still
            // release its media after a later failure.
            Pdp = null;
            ppiList = null;
            ifd = null;
            ifc = null;
            ifo = null;

            try
            {
                using (FileStream fileStream = new FileStream(sProjectToOpen, FileMode.Open, FileAccess.Read))
                {
                    using (ZipArchive archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
                    {
                        // First we get a list of the items - such as pictures - also put pictures into temp space
                        ppiList = ScanPackage(archive);
                        // ScanPackage has already shown its own message when it returns null,
                        // whether for a missing required part or for an exception.
                        if (ppiList == null)
                        {
                            return false;
                        }
                        ZipArchiveEntry zipArchiveEntry;

                        // Get the project info / settings / parameters
                        try
                        {
                            // Each part below follows one pattern: the entry is deserialised
                            // inside a try, and any failure shows the exception text, then a
                            // message naming the part, and returns false.
                            zipArchiveEntry = archive.GetEntry("ProjectMain.xml");
                            using (StreamReader streamReader = new StreamReader(zipArchiveEntry.Open()))
                            {
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProjectDetailsPortable), General.GetExtraTypes());
                                Pdp = (ProjectDetailsPortable)xmlSerializer.Deserialize(streamReader);
                            }
                        }
                        catch (Exception e)
                        {

                            MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            MessageBox.Show(AllTexts.ERR_File_Open + " Project details", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                        // SetTempValues runs only after deserialisation succeeds, and the project
                        // flags are set before GetInputInfo supplies the input bytes and
                        // initialisation vector that the key derivation below uses.
                        Pdp.SetTempValues();
                        Pdp.DataEntryOnly = true;
                        byte[] bInput;
                        byte[] bInitVector;
                        InputGeneral.GetInputInfo(Pdp, out bInput, out bInitVector);

                        // + Get the info which we need before we read the encrypted contents
                        try
                        {
                            zipArchiveEntry = archive.GetEntry("InputFileHeader.xml");
                            using (StreamReader streamReader = new StreamReader(zipArchiveEntry.Open()))
                            {
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(InputFileDefinition));
                                ifd = (InputFileDefinition)xmlSerializer.Deserialize(streamReader);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            MessageBox.Show(AllTexts.ERR_File_Open + " Header details", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }

                        //+ hash the project key and package number with the hard-coded one
                        byte[] bKeyUsed = (byte[])ifd.Key.Clone();

                        // The header key is cloned so the changes below do not alter ifd.Key
                        // itself.
                        int iLength = bKeyUsed.Length;
                        // One InputFileWhich value picks a key byte, and that byte modulo another
                        // InputFileWhich value gives a start offset. The loop then overwrites
                        // every sixth key byte from there with a bInput byte two positions further
                        // on. For example, with a start of 3 and a 32-byte key, i takes 5, 11, 17
                        // and 23, so key bytes 4, 10, 16 and 22 receive bInput bytes 6, 12, 18 and
                        // 24.
                        int hash = bKeyUsed[(int)Pdp.InputFileWhich[0]] % Pdp.InputFileWhich[1];
                        for (int i = hash + 2; i < iLength - 3; i += 6)
                        {
                            bKeyUsed[i - 1] = bInput[i + 1];
                        }
                        // A second selected key byte gives an offset at which the vector bytes one
                        // and three past it are swapped. A third gives an offset whose vector byte
                        // two past it is replaced by the bInput byte fourteen past it. These steps
                        // read bKeyUsed after the loop has changed it, so their order matters.
                        hash = bKeyUsed[(int)Pdp.InputFileWhich[2]] % Pdp.InputFileWhich[5];
                        byte by = bInitVector[hash + 1];
                        bInitVector[hash + 1] = bInitVector[hash + 3];
                        bInitVector[hash + 3] = by;
                        hash = bKeyUsed[(int)Pdp.InputFileWhich[4]] % Pdp.InputFileWhich[3];
                        bInitVector[hash + 2] = bInput[hash + 14];

                        // The derived key and vector, the package key and block sizes and PKCS7
                        // padding set up the decryptor; only InputFileCheck.xml is read through
                        // it, and the other parts are read as plain XML.
                        AesCryptoServiceProvider AesDecryption = new AesCryptoServiceProvider
                        {
                            KeySize = EntryConstants.KeySizePackage,
                            BlockSize = EntryConstants.BlockSizePackage,

                            Key = bKeyUsed,
                            IV = bInitVector,

                            Padding = PaddingMode.PKCS7
                        };


                        // + Get the values for the integrity check
                        try
                        {
                            zipArchiveEntry = archive.GetEntry("InputFileCheck.xml");
                            using (Stream XMLfileStream = zipArchiveEntry.Open())
                            {
                                // Deserialises straight from the decrypting stream, so a wrong key
                                // or vector surfaces as an exception that the catch below reports
                                // as a failure to open the check details.
                                CryptoStream cryptoStream = new CryptoStream(XMLfileStream, AesDecryption.CreateDecryptor(), CryptoStreamMode.Read);
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(InputFileCheck));
                                ifc = (InputFileCheck)xmlSerializer.Deserialize(cryptoStream);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            MessageBox.Show(AllTexts.ERR_File_Open + " Check details", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }

                        // Get the user options
                        try
                        {
                            zipArchiveEntry = archive.GetEntry("InputFileOptions.xml");
                            using (StreamReader streamReader = new StreamReader(zipArchiveEntry.Open()))
                            {
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(InputFileOptions), General.GetExtraTypes());
                                ifo = (InputFileOptions)xmlSerializer.Deserialize(streamReader);
                            }
                            // An Unknown destination becomes FTP, here and in ReadQPSMRinpOptions,
                            // so a successful read never returns Unknown.
                            if (ifo.Diwt == DataInputWhereTo.Unknown)
                            {
                                ifo.Diwt = DataInputWhereTo.FTP;
                            }

                            // The options and the file type are attached to the project only after
                            // the options read succeeds.
                            Pdp.ifo = ifo;

                            Pdp.ftiu = FileTypeInUse.QPSMRinput;

                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            MessageBox.Show(AllTexts.ERR_File_Open + " Options details", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Catches failures outside the per-part handlers, such as a missing file or an
                // archive that cannot be opened as a zip, and shows only the exception text.
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        // Read options (e.g. qpsmrinp on Android)
        public static bool ReadQPSMRinpOptions(string sProjectToOpen, out InputFileOptions ifo)
        {
            // Reads only the options part, without scanning, unpacking media or decrypting, so no
            // temporary files are created and nothing needs releasing afterwards.
            ifo = null;

            try
            {
                using (FileStream fileStream = new FileStream(sProjectToOpen, FileMode.Open, FileAccess.Read))
                {
                    using (ZipArchive archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
                    {
                        ZipArchiveEntry zipArchiveEntry;

                        // Get the user options
                        try
                        {
                            zipArchiveEntry = archive.GetEntry("InputFileOptions.xml");
                            using (StreamReader streamReader = new StreamReader(zipArchiveEntry.Open()))
                            {
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(InputFileOptions), General.GetExtraTypes());
                                ifo = (InputFileOptions)xmlSerializer.Deserialize(streamReader);
                            }
                            if (ifo.Diwt == DataInputWhereTo.Unknown)
                            {
                                ifo.Diwt = DataInputWhereTo.FTP;
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            MessageBox.Show(AllTexts.ERR_File_Open + " Options details", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        // Expand the contents and fill in the types - load and save pictures into temp space (e.g. qpsmrinp on Android)
        public static List<PackagePartInfo> ScanPackage(ZipArchive archive)
        {
            // The four flags record which required parts were seen; every entry is still added to
            // the list, and an entry that is neither a known part nor media gets no type assigned.
            List<PackagePartInfo> ppiList = new List<PackagePartInfo>();
            bool hasProject = false;
            bool hasOptions = false;
            bool hasHeader = false;
            bool hasCheck = false;

            try
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    PackagePartInfo ppi = new PackagePartInfo();
                    // Entry names are unescaped before comparison, so a percent-encoded name
                    // matches its plain form, and later lookups by name use this unescaped form.
                    ppi.StrName = Uri.UnescapeDataString(entry.Name);

                    // first handle the files we know
                    // + see if we have the project details
                    if (ppi.StrName == "ProjectMain.xml")
                    {
                        ppi.PftType = PackageFileType.Project;
                        hasProject = true;
                    }
                    // + see if we have the options
                    else if (ppi.StrName == "InputFileOptions.xml")
                    {
                        ppi.PftType = PackageFileType.InputFileOptions;
                        hasOptions = true;
                    }
                    // + see if we have the file header
                    else if (ppi.StrName == "InputFileHeader.xml")
                    {
                        ppi.PftType = PackageFileType.InputFileDefinition;
                        hasHeader = true;
                    }
                    // + see if we have the file check variables
                    else if (ppi.StrName == "InputFileCheck.xml")
                    {
                        ppi.PftType = PackageFileType.InputFileCheck;
                        hasCheck = true;
                    }
                    else
                    {
                        // now handle the optional files (images, videos and music)
                        string sExtension = System.IO.Path.GetExtension(ppi.StrName);
                        // + see if we have a picture
                        if (EntryConstants.PictureFileTypes.Contains(sExtension))
                        {
                            ppi.PftType = PackageFileType.Image;
                            using (Stream ftStream = entry.Open())
                            {
                                // The image is decoded fully into memory, so the entry stream can
                                // close here; the bitmap stays on the part until
                                // DeletePackageTempFiles disposes it.
                                ppi.BitmapImage = BitmapFactory.DecodeStream(ftStream);
                            }
                        }
                        // + see if we have a video or music
                        else if (EntryConstants.VideoFileTypes.Contains(sExtension) || EntryConstants.MusicFileTypes.Contains(sExtension))
                        {
                            // Video and music both get the Video type, so lookup and cleanup treat
                            // them alike.
                            ppi.PftType = PackageFileType.Video;
                            // A new GUID name in the temp folder, with the original extension
                            // kept, stops extractions from colliding; for example clip.mp4 becomes
                            // a GUID-named file ending in .mp4.
                            string sFileName = System.IO.Path.GetTempPath() + System.Guid.NewGuid().ToString() + System.IO.Path.GetExtension(ppi.StrName);
                            using (Stream ftStream = entry.Open())
                            {
                                using (FileStream fileStream = File.OpenWrite(sFileName))
                                {
                                    ftStream.CopyTo(fileStream);
                                }
                            }
                            ppi.StrTempName = sFileName;
                        }
                    }

                    ppiList.Add(ppi);
                }

                // Checked only after every entry is processed; if any of the four parts is
                // missing, a message names the package type and the list is not returned.
                if (!hasProject || !hasOptions || !hasHeader || !hasCheck)
                {
                    MessageBox.Show(AllTexts.ERR_Missing_Part + "qpsmrinp", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }
                return ppiList;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }

        // Delete temp files (e.g. qpsmrinp on Android)
        public static void DeletePackageTempFiles(List<PackagePartInfo> ppiList)
        {
            // A null list is ignored. Bitmaps are disposed and temp files deleted, and each
            // reference is cleared so a second call skips that part; an exception stops the loop
            // at that part and is shown in a message box.
            try
            {
                if (ppiList != null)
                {
                    foreach (PackagePartInfo ppi in ppiList)
                    {
                        if (ppi.PftType == PackageFileType.Image)
                        {
                            if (ppi.BitmapImage != null)
                            {
                                ppi.BitmapImage.Dispose();
                                ppi.BitmapImage = null;
                            }
                        }
                        if (ppi.PftType == PackageFileType.Video)
                        {
                            if (!string.IsNullOrWhiteSpace(ppi.StrTempName))
                            {
                                File.Delete(ppi.StrTempName);
                                ppi.StrTempName = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Get a video file name (e.g. qpsmrinp on Android)
        public static string GetVideoFileName(List<PackagePartInfo> ppiList, string strOriginalFileName)
        {
            // Returns the temporary path of the first video or music part whose unescaped package
            // name equals strOriginalFileName exactly, or null if nothing matches or the list is
            // null or empty; after DeletePackageTempFiles the stored path is null.
            string strFileName = null;
            if (ppiList != null && ppiList.Count > 0)
            {
                foreach (PackagePartInfo ppi in ppiList)
                {
                    if (ppi.PftType == PackageFileType.Video && ppi.StrName == strOriginalFileName)
                    {
                        strFileName = ppi.StrTempName;
                        break;
                    }
                }
            }
            return strFileName;
        }

        // Get a picture (e.g. qpsmrinp on Android)
        public static Bitmap GetBitmapFileName(List<PackagePartInfo> ppiList, string strOriginalFileName)
        {
            // The same lookup for images, returning the stored Bitmap itself, which is the object
            // that DeletePackageTempFiles later disposes.
            Bitmap bitmapImage = null;
            if (ppiList != null && ppiList.Count > 0)
            {
                foreach (PackagePartInfo ppi in ppiList)
                {
                    if (ppi.PftType == PackageFileType.Image && ppi.StrName == strOriginalFileName)
                    {
                        bitmapImage = ppi.BitmapImage;
                        break;
                    }
                }
            }
            return bitmapImage;
        }

    }

    public class PackagePortable
    {
        // Check one package part info type (e.g. qpsmrinp on Android)
        public static int WhichPackagePartIs(List<PackagePartInfo> ppiList, PackageFileType pft)
        {
            // Returns the index of the first part of the given type, or -1 if there is none; a
            // null list throws on Count.
            for (int i = 0; i < ppiList.Count; ++i)
            {
                if (ppiList[i].PftType == pft)
                {
                    return i;
                }
            }
            return -1;
        }

        // Get three major project names for the logo (e.g. qpsmrinp on Android)
        public static void GetProjectNames(ProjectDetailsPortable Pdp,
                                    out string Name1, out string Name2, out string Name3)
        {
            // Picks three entry names at about one sixth, one half and five sixths of the way
            // through the combined length of all entry names; with no entries, all three stay
            // null.
            Name1 = null;
            Name2 = null;
            Name3 = null;

            long lTotalLength = 0;
            foreach (Entry entry in Pdp.Entries)
            {
                lTotalLength += entry.Name.Length;
            }
            // For example, names of lengths 4, 8 and 6 total 18, giving thresholds of 3, 9 and 15
            // after integer division.
            long lFirst = lTotalLength / 6;
            long lSecond = lTotalLength / 2;
            long lThird = (lTotalLength * 5) / 6;
            // The running total starts at 1, so each threshold is crossed one character sooner.
            // Continuing the example, it reaches 5, then 13, then 19, so Name1, Name2 and Name3
            // become the first, second and third names.
            lTotalLength = 1;
            foreach (Entry entry in Pdp.Entries)
            {
                lTotalLength += entry.Name.Length;
                if (Name1 == null && lTotalLength > lFirst)
                {
                    Name1 = entry.Name;
                }
                if (Name2 == null && lTotalLength > lSecond)
                {
                    Name2 = entry.Name;
                }
                if (Name3 == null && lTotalLength > lThird)
                {
                    Name3 = entry.Name;
                }
            }
        }
    }

    public class PackagePartInfo
    {
        /// <summary>
        /// StrTempName is set only for video or music parts and BitmapImage only for image parts;
        /// both stay null for other parts.
        /// </summary>
        public PackageFileType PftType { get; set; }
        public string StrName { get; set; }
        public string StrTempName { get; set; }
        public Bitmap BitmapImage { get; set; }
    }
}
