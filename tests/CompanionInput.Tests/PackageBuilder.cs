using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using VeldaTro.Britenix.Portable.Library;

namespace CompanionInput.Tests
{
    /// <summary>
    /// Writes a questionnaire package (.qpsmrinp) as the desktop program does, through the
    /// project's own classes: ProjectMain.xml (the project with its entries and upload details),
    /// InputFileHeader.xml, InputFileCheck.xml encrypted with the key PackageHandling.ReadQPSMRinp
    /// derives, InputFileOptions.xml and any pictures, videos or music.
    /// </summary>
    internal class PackageBuilder
    {
        private readonly Dictionary<string, byte[]> media = new Dictionary<string, byte[]>();

        public PackageBuilder(string strStudyName)
        {
            Pdp = new ProjectDetailsPortable("tester");
            Pdp.strStudyName = strStudyName;
            Ifo = new InputFileOptions(DataInputType.CAPI);
        }

        public ProjectDetailsPortable Pdp { get; }

        public InputFileOptions Ifo { get; }

        /// <summary>
        /// Adds a question. Single and multi questions take their responses (numbered from 1);
        /// the others their data width.
        /// </summary>
        public QuestionEntry Question(string strName, string strText, AnswerType at, int iWidth, params string[] responses)
        {
            QuestionEntry qe = new QuestionEntry { Name = strName, Text = strText, AnswerType = at };
            qe.DataWidth = iWidth;
            if (responses.Length > 0)
            {
                qe.ResponseListMake();
                foreach (string strResponse in responses)
                {
                    qe.ResponseList.Add(new QuestionResponse { Text = strResponse });
                }
                qe.AllocateResponseNumbers();
            }
            Pdp.Entries.Add(qe);
            return qe;
        }

        public FilterEntry Filter(string strName, string strText, string strSyntax)
        {
            FilterEntry fe = new FilterEntry { Name = strName, Text = strText, DefinitionTestSyntax = strSyntax };
            Pdp.Entries.Add(fe);
            return fe;
        }

        /// <summary>Asks the question only when the filter is true.</summary>
        public static void AskOnlyWhen(QuestionEntry qe, string strFilterName)
        {
            qe.FiltersApplied = new FiltersAppliedBlock();
            qe.FiltersApplied.BaseList.Add(new BaseFilter(FilterTypes.WholeEntry, strFilterName));
        }

        /// <summary>A picture, video or music file in the package, shown by a question whose picture path names it.</summary>
        public void Media(string strFileName, byte[] bytes)
        {
            media[strFileName] = bytes;
        }

        /// <summary>
        /// Where the data is uploaded: URL, user and folder as Base64 text, the password
        /// AES-encrypted with the package's fixed key and IV, then Base64 (as
        /// MainActivity.HandleUploadInfo decodes them).
        /// </summary>
        public void Upload(bool bSftp, string strUrl, string strUser, string strPass, string strFolder)
        {
            Pdp.UsesUpload = true;
            Pdp.UsesUploadSFTP = bSftp;
            Pdp.StrUploadURL = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUrl));
            Pdp.StrUploadUser = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUser));
            Pdp.StrUploadFolder = Convert.ToBase64String(Encoding.UTF8.GetBytes(strFolder));
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;
                byte[] bPass = Encoding.UTF8.GetBytes(strPass);
                Pdp.StrUploadPassword = Convert.ToBase64String(
                    aes.CreateEncryptor(EntryConstants.CheckP2, EntryConstants.CheckP1).TransformFinalBlock(bPass, 0, bPass.Length));
            }
        }

        /// <summary>
        /// Writes the package to the folder and gives its path. alterCheck may change the check
        /// file before it is encrypted (to make a tampered package).
        /// </summary>
        public string Write(string strFolder, string strFileName, Action<InputFileCheck> alterCheck = null)
        {
            InputFileDefinition ifd = new InputFileDefinition
            {
                Key = RandomNumberGenerator.GetBytes(EntryConstants.KeySizePackage / 8),
                DateCreated = new DateTime(2024, 5, 1, 10, 0, 0),
                ProjectName = Pdp.strStudyName,
                UserCreated = Pdp.strUserName
            };
            PackagePortable.GetProjectNames(Pdp, out string Name1, out string Name2, out string Name3);
            InputFileCheck ifc = new InputFileCheck
            {
                DateCreated = ifd.DateCreated,
                ProjectName = ifd.ProjectName,
                UserCreated = ifd.UserCreated,
                EntryLength = Pdp.Entries.Count,
                Name1 = Name1,
                Name2 = Name2,
                Name3 = Name3
            };
            alterCheck?.Invoke(ifc);

            // The key and IV of the check file, derived as PackageHandling.ReadQPSMRinp does.
            Pdp.SetTempValues();
            InputGeneral.GetInputInfo(Pdp, out byte[] bInput, out byte[] bInitVector);
            byte[] bKeyUsed = (byte[])ifd.Key.Clone();
            int iLength = bKeyUsed.Length;
            int hash = bKeyUsed[(int)Pdp.InputFileWhich[0]] % Pdp.InputFileWhich[1];
            for (int i = hash + 2; i < iLength - 3; i += 6)
            {
                bKeyUsed[i - 1] = bInput[i + 1];
            }
            hash = bKeyUsed[(int)Pdp.InputFileWhich[2]] % Pdp.InputFileWhich[5];
            byte by = bInitVector[hash + 1];
            bInitVector[hash + 1] = bInitVector[hash + 3];
            bInitVector[hash + 3] = by;
            hash = bKeyUsed[(int)Pdp.InputFileWhich[4]] % Pdp.InputFileWhich[3];
            bInitVector[hash + 2] = bInput[hash + 14];

            string strPath = Path.Combine(strFolder, strFileName);
            using (FileStream fs = new FileStream(strPath, FileMode.Create))
            using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                using (Stream s = archive.CreateEntry("ProjectMain.xml").Open())
                {
                    new XmlSerializer(typeof(ProjectDetailsPortable), General.GetExtraTypes()).Serialize(s, Pdp);
                }
                using (Stream s = archive.CreateEntry("InputFileHeader.xml").Open())
                {
                    new XmlSerializer(typeof(InputFileDefinition)).Serialize(s, ifd);
                }
                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = EntryConstants.KeySizePackage;
                    aes.BlockSize = EntryConstants.BlockSizePackage;
                    aes.Padding = PaddingMode.PKCS7;
                    using (Stream s = archive.CreateEntry("InputFileCheck.xml").Open())
                    using (CryptoStream cs = new CryptoStream(s, aes.CreateEncryptor(bKeyUsed, bInitVector), CryptoStreamMode.Write))
                    {
                        new XmlSerializer(typeof(InputFileCheck)).Serialize(cs, ifc);
                    }
                }
                using (Stream s = archive.CreateEntry("InputFileOptions.xml").Open())
                {
                    new XmlSerializer(typeof(InputFileOptions), General.GetExtraTypes()).Serialize(s, Ifo);
                }
                foreach (KeyValuePair<string, byte[]> file in media)
                {
                    using (Stream s = archive.CreateEntry(file.Key).Open())
                    {
                        s.Write(file.Value, 0, file.Value.Length);
                    }
                }
            }
            return strPath;
        }
    }
}
