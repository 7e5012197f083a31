using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Renci.SshNet;
using Renci.SshNet.Sftp;

using VeldaTro.Britenix.Portable.Library;


namespace VeldaTro.Britenix.Portable.Library
{
    //----------------------------------------------------------------------------
    // SFTP site checks, listing, folder creation, upload and download
    
    public class HandleSFTP
    {
        public static bool SftpCheckSiteAccess(string
            strExtension, string strPurpose, string strUrl,
            string strUser, string strPass, string strFolder)
        {
            
            // make the site folder, if provided
            if (!string.IsNullOrWhiteSpace(strFolder))
            {
                if(!SftpCreateFolder(strUrl, strUser, strPass, strFolder))
                {
                    // A folder that cannot be created fails the check before any listing;
                    // SftpCreateFolder has already shown its own error.
                    return false;
                }
            }

            List<string> files = SftpGetSiteList(strExtension,
                strPurpose, strUrl, strUser, strPass, strFolder);

            // Null comes only from the catch in SftpGetSiteList, that is, from a failed connection
            // or login.
            if(files == null)
            {
                MessageBox.Show(strPurpose +
                    " SFTP site check failed",
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Success is reported with the count of matching files. That count may be partial if
            // some folder could not be listed.
            MessageBox.Show(strPurpose +
                " SFTP site details OK" + Environment.NewLine +
                "Total " + strExtension +
                " files on site = " +
                Convert.ToString(files.Count),                
                AllTexts.INF_Banner_Information,
                MessageBoxButton.OK, MessageBoxImage.Information);

            return true;
        }

        //----------------------------------------------------------------------------
        private static void ListDirectory(string strExtension,
            string strFolder, SftpClient client, ref List<string> files)
        {
            try
            {
                 // strList is the path actually sent to the server. It is also compared against
                 // each entry's FullName below.
                 string strList = strFolder;
                
                // An empty folder lists the login directory. A relative folder name is taken from
                // the login directory, as uploads and folder creation do, so "data" lists "./data".
                if (string.IsNullOrWhiteSpace(strFolder))
                {
                    strList = ".";
                }
                else if (strFolder[0] != '/')
                {
                    strList = "./" + strFolder;
                }

                foreach (var entry in client.ListDirectory(strList))
                {
                    SftpFile fileOrDir = (SftpFile)entry;
                    
                    // Skipping "." and ".." keeps the recursion from climbing back up or listing
                    // the same folder again without end.
                    if (fileOrDir.Name == ".") continue;
                    if (fileOrDir.Name == "..") continue;
                    if (fileOrDir.Name == @"\..") continue;

                    // Only directories other than the one being listed are descended into.
                    // FullName is passed on, so a name starting with "/" is listed as given on the
                    // next level.
                    if (fileOrDir.IsDirectory && fileOrDir.FullName != strList)
                    {
                        ListDirectory(strExtension, fileOrDir.FullName, client, ref files);
                    }
                    else
                    {
                        // Path.GetExtension keeps the dot, so strExtension must include it. The
                        // compare ignores case, so with ".csv", "a.CSV" matches but "a.txt" and
                        // "csv" do not.
                        string EXT = Path.GetExtension(fileOrDir.Name);
                        if (string.Compare(EXT, strExtension, true) == 0)
                        {
                            files.Add(fileOrDir.FullName);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Each level catches its own errors. A folder that fails to list is reported once,
                // and the parent's loop carries on with the remaining entries.
                MessageBox.Show("Directory list" +
                    Environment.NewLine
                    + ex.Message,
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                if (ex.InnerException != null)
                {
                    MessageBox.Show(ex.InnerException.ToString(),
                        AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        //----------------------------------------------------------------------------
        public static List<string> SftpGetSiteList(string
            strExtension, string strPurpose, string strUrl,
            string strUser, string strPass, string strFolder)
        {
            // The list starts empty. A failed connection or login gives null, which the callers
            // report as a failed check; a folder that cannot be listed gives the files found so far.
            List<string> files = new List<string>();

            try
            {
                // With the three-argument SftpClient constructor, the server's default SSH port is
                // used.
                string strDomain = SftpRemoveFront(strUrl);

                using (SftpClient sftp = new SftpClient(strDomain, strUser, strPass))
                {
                    sftp.Connect();

                    // files is filled in place by the recursion. Entries come in server listing
                    // order, each subfolder's matches placed where that folder appears.
                    ListDirectory(strExtension, strFolder, sftp, ref files);

                    sftp.Disconnect();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(strPurpose +
                    Environment.NewLine 
                    + ex.Message,
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                if (ex.InnerException != null)
                {
                    MessageBox.Show(ex.InnerException.ToString(),
                        AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Null, not an empty list, lets callers tell "could not connect" from "no matching
                // files".
                files = null;
            }

            return files;
        }
        //----------------------------------------------------------------------------
        internal static string SftpRemoveFront(string strUrl)
        {
            if (strUrl.StartsWith("ftp://"))
                return strUrl.Substring(6);

            else if (strUrl.StartsWith("sftp://"))
                return strUrl.Substring(7);
            return strUrl;
        }
        //----------------------------------------------------------------------------
        public static bool SftpUploadFile(string strFullFileLocal, string strUrl,
            string strUser, string strPass, string strFolder)
        {
            // Upload paths are relative to the login directory, unless the folder starts with "/"
            // as folder creation and listing take it. With strFolder "out/day", "c:\\x\\a.csv"
            // goes to "./out/day/a.csv"; with "/out", to "/out/a.csv".
            string strPlace = "./" + Path.GetFileName(strFullFileLocal);

            // A blank or whitespace-only folder is treated as none, so the file goes into the
            // login directory.
            if (!string.IsNullOrWhiteSpace(strFolder))
            {
                strPlace = (strFolder.StartsWith("/") ? "" : "./") + strFolder + "/" + Path.GetFileName(strFullFileLocal);
            }

            try
            {
                string strDomain = SftpRemoveFront(strUrl);

                bool bReplaced = false;

                using (SftpClient sftp = new SftpClient(strDomain, strUser, strPass))
                {
                    // Opening a missing or locked local file throws. The catch below reports it,
                    // and nothing is sent.
                    sftp.Connect();
       
                    // send a local stream
                    FileStream OUTstream = new FileStream(
                        strFullFileLocal, FileMode.Open, FileAccess.Read);
                    
                    // upload if file exists
                    if (OUTstream != null)
                    {
                        // The folder is made over a separate connection, and its result is not
                        // checked. If it could not be made, the upload below fails and is reported
                        // by the catch.
                        if (!string.IsNullOrWhiteSpace(strFolder))
                        {
                            // create site folder if needed
                            SftpCreateFolder(strUrl, strUser, strPass, strFolder);
                        }

                        // The remote file is deleted before the upload so that bReplaced can
                        // choose the message shown afterwards.
                        if (sftp.Exists(strPlace))
                        {
                            // delete existing file, it is replaced
                            sftp.DeleteFile(strPlace);
                            bReplaced = true;
                        }

                        sftp.UploadFile(OUTstream, strPlace);
                        OUTstream.Close();
                    }
                     
                    sftp.Disconnect();
                }

                // Messages are shown only after the connection is closed, and name the remote path
                // strPlace.
                if (bReplaced)
                {
                    MessageBox.Show(AllTexts.INF_File_Replaced
                        + Environment.NewLine + strPlace,
                        AllTexts.INF_Banner_Completed, 
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(AllTexts.INF_File_Saved  
                        + Environment.NewLine + strPlace,
                        AllTexts.INF_Banner_Completed,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Three boxes may appear in turn: the error, its inner error if any, and the
                // remote target that failed.
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                if (ex.InnerException != null)
                {
                    MessageBox.Show(ex.InnerException.ToString(),
                        AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                MessageBox.Show("SFTP file upload failed:" 
                    + Environment.NewLine + strPlace,
                    AllTexts.INF_Banner_Request,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }
            return true;

        }
        //----------------------------------------------------------------------------
        public static bool SftpCreateFolder(string strUrl, string strUser,
            string strPass, string strFolder)
        {
            // A null folder needs no work and counts as success without connecting. Callers here
            // pass only non-blank folders.
            if (strFolder == null) return true;

            bool bResult = false;

            try
            {
                string strDomain = SftpRemoveFront(strUrl);

                using (SftpClient sftp = new SftpClient(strDomain, strUser, strPass))
                {
                    sftp.Connect();

                    // An existing folder succeeds silently; the "created" message appears only
                    // when levels were actually made.
                    if (sftp.Exists(strFolder))
                    {
                        bResult = true;
                    }
                    else
                    {
                        // Each level is created in turn from the login directory. "a/b" creates
                        // "./a" and then "./a/b"; "/a/b" starts from the root and creates "/a" and
                        // then "/a/b". The empty segment a leading or doubled slash gives is passed
                        // over.
                        string[] arrFolders = strFolder.Split('/');
                        string strFolds = strFolder.StartsWith("/") ? "" : ".";
                        for (int i=0; i < arrFolders.Length; i++)
                        {
                            if (arrFolders[i].Length == 0) continue;
                            strFolds = strFolds + "/" + arrFolders[i];

                            // Levels that already exist are kept, so a partly existing path such
                            // as "a" in "a/b" only adds "b".
                            if (!sftp.Exists(strFolds))
                            {
                                sftp.CreateDirectory(strFolds);
                            }
                        }

                        // The full path is checked again after creation. If it is still missing,
                        // bResult stays false and no message is shown.
                        if (sftp.Exists(strFolder))
                        {
                            bResult = true;

                            MessageBox.Show("SFTP folder created" +
                                Environment.NewLine + strFolder,
                                AllTexts.INF_Banner_Information,
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }

                    sftp.Disconnect();

                    // Returning inside the using still disposes the client after Disconnect.
                    return bResult; 
                    
                }  

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);

                if (ex.InnerException != null)
                {
                    MessageBox.Show(ex.InnerException.ToString(),
                        AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                MessageBox.Show("SFTP data folder creation failed: " + strFolder,
                    AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Reached only through the catch, so every caught failure returns false.
            return false;
        }
        //----------------------------------------------------------------------------
        public static bool SftpDownloadFile(string strFullFileFTP,
            string strFullFileLocal, string strUrl, string strUser, string strPass)
        {
            try 
            {
                string strDomain = SftpRemoveFront(strUrl);

                using (SftpClient sftp = new SftpClient(strDomain, strUser, strPass))
                {
                    sftp.Connect();

                    // A missing remote file fails the download before FileMode.Create makes an
                    // empty local file.
                    if (!sftp.Exists(strFullFileFTP))
                    {
                        // The exception goes to the catch below like any other failure, showing
                        // the remote name and returning false.
                        throw new FileNotFoundException(null, strFullFileFTP);
                    }

                    // FileMode.Create overwrites an existing local file. A 10 KB local file
                    // replaced by a 2 KB download ends at 2 KB.
                    FileStream OUTstream = new FileStream(
                        strFullFileLocal, FileMode.Create, FileAccess.Write);

                    if (OUTstream != null)
                    {
                        // The remote content is written straight into the local stream. A failure
                        // part way leaves a partial local file, and the catch reports it.
                        sftp.DownloadFile(strFullFileFTP, OUTstream);
                        OUTstream.Close();
                    }
                    
                    sftp.Disconnect();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);

                if (ex.InnerException != null)
                {
                    MessageBox.Show(ex.InnerException.ToString(),
                        AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                MessageBox.Show("SFTP file download failed: " + strFullFileFTP,
                    AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            return true;
        }
        //----------------------------------------------------------------------------
    } // end of class
      //----------------------------------------------------------------------------

} // end of namespace
