using System;
using System.Collections.Generic;
using System.IO;
using FluentFTP;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Deals with FTPS access.
    /// </summary>
    public class HandleFTPS
    {
        public static bool FtpsCheckSiteAccess(
            string strExtension,
            string strPurpose,
            string strUrl,
            string strUser,
            string strPass)
        {
            // A null list is how FtpsGetSiteList signals failure, and by then it has already shown
            // its own error boxes.
            List<string> liFileList = FtpsGetSiteList(strExtension, strPurpose, strUrl, strUser, strPass);

            if (liFileList == null)
            {
                MessageBox.Show(strPurpose + " site check failed",
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // For example, with strExtension ".csv" and three matching names, the message reports
            // "Total .csv files on site = 3".
            MessageBox.Show(strPurpose + " site details OK" + Environment.NewLine + "Total " + strExtension
                + " files on site = " + liFileList.Count.ToString(),
                AllTexts.INF_Banner_Information,
                MessageBoxButton.OK, MessageBoxImage.Information);

            return true;
        }

        public static List<string> FtpsGetSiteList(
            string strExtension,
            string strPurpose,
            string strUrl,
            string strUser,
            string strPass)
        {
            // Stays null unless a listing is obtained. The catch below also returns null.
            List<string> liAnswer = null;
            try
            {
                string strSite;

                if (strUrl.StartsWith("ftp://"))
                {
                    strSite = strUrl.Substring(6);
                }
                else
                {
                    strSite = strUrl;
                }

                bool bOK = false;
                FtpListItem[] afli = new FtpListItem[0];

                using (var ftps = new FtpClient(strSite, strUser, strPass))
                {
                    ftps.Connect();
                    ftps.SetWorkingDirectory(".");
                    // A failure of the plain listing is swallowed here so that the second attempt
                    // below can run. A failure in Connect is not caught here and goes to the outer
                    // catch.
                    try
                    {
                        afli = ftps.GetListing("", FtpListOption.NoPath);
                        bOK = true;
                    }
                    catch
                    {
                        ;
                    }
                }

                // That didn't work
                if (!bOK)
                {
                    // The second attempt uses a fresh connection and lists with the UseStat
                    // option. Any exception here goes to the outer catch and yields null.
                    using (var ftpsET = new FtpClient(strSite, strUser, strPass))
                    {
                        ftpsET.Connect();
                        ftpsET.SetWorkingDirectory(".");
                        afli = ftpsET.GetListing("", FtpListOption.UseStat | FtpListOption.NoPath);
                        bOK = true;
                    }
                }

                if (bOK)
                {
                    liAnswer = new List<string>();
                    foreach (var fli in afli)
                    {
                        // A blank extension keeps every name. Otherwise the name's extension, dot
                        // included, must match case-insensitively, so ".CSV" keeps "data.csv" but
                        // "csv" keeps nothing.
                        if (!string.IsNullOrWhiteSpace(strExtension))
                        {
                            string strCompareExtension = Path.GetExtension(fli.Name);
                            if (string.Compare(strCompareExtension, strExtension, true) != 0)
                            {
                                continue;
                            }
                        }

                        liAnswer.Add(fli.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the message, then the full inner exception when there is one, and returns
                // null so callers treat every failure the same way.
                MessageBox.Show(ex.Message,
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                if (ex.InnerException != null)
                {
                    MessageBox.Show(ex.InnerException.ToString(),
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return null;
            }

            return liAnswer;
        }

        public static bool FtpsUploadFile(
            string strFullFile,
            string strUrl,
            string strUser,
            string strPass)
        {
            // Only the bare file name is used as the remote name, so the file is written to the
            // server's current directory.
            string strFile = Path.GetFileName(strFullFile);

            try
            {
                // Reads the whole file into memory before connecting. A missing or unreadable file
                // throws into the catch below.
                byte[] baFile = File.ReadAllBytes(strFullFile);

                string strSite;

                if (strUrl.StartsWith("ftp://"))
                {
                    strSite = strUrl.Substring(6);
                }
                else
                {
                    strSite = strUrl;
                }

                using (var ftps = new FtpClient(strSite, strUser, strPass))
                {
                    ftps.Connect();
                    ftps.SetWorkingDirectory(".");

                    FtpStatus fsStatus = ftps.UploadBytes(baFile, strFile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                if (ex.InnerException != null)
                {
                    MessageBox.Show(ex.InnerException.ToString(),
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }

                MessageBox.Show("FTPS file upload failed",
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            return true;
        }

        public static bool FtpsDownloadFile(
            string strFullFile,
            string strUrl,
            string strUser,
            string strPass)
        {
            // The full path is the local target, and its bare file name is the name fetched from
            // the server.
            string strFile = Path.GetFileName(strFullFile);

            try
            {
                string strSite;

                if (strUrl.StartsWith("ftp://"))
                {
                    strSite = strUrl.Substring(6);
                }
                else
                {
                    strSite = strUrl;
                }

                using (var ftps = new FtpClient(strSite, strUser, strPass))
                {
                    ftps.Connect();
                    ftps.SetWorkingDirectory(".");

                    // Overwrite replaces any existing local file. A status other than Success
                    // shows a message and returns false without reaching the catch, and the client
                    // is still disposed on the way out.
                    FtpStatus fsStatus = ftps.DownloadFile(strFullFile, strFile, FtpLocalExists.Overwrite);

                    if (fsStatus != FtpStatus.Success)
                    {
                        MessageBox.Show("FTPS file download problem: " + strFile,
                            AllTexts.INF_Banner_Request,
                            MessageBoxButton.OK, MessageBoxImage.Error);

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                if (ex.InnerException != null)
                {
                    MessageBox.Show(ex.InnerException.ToString(),
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // After the exception details, a final box names the file that failed.
                MessageBox.Show("FTPS file download failed: " + strFile,
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            return true;
        }
    }
}
