/*
 * Defines two XML-serialisable account records used for uploads. UploadLocations is saved to and
 * loaded from a file as a whole list, and FTPAccount round-trips through an XML string. Both use
 * XmlSerializer, which needs public read-write properties and a parameterless constructor.
 */
namespace VeldaTro.Britenix.Portable.Library
{
    using System;
    using System.Xml.Serialization;
    using System.IO;
    using System.Collections.Generic;

    #region Account
    [Serializable()]
    [XmlRoot("Upload")]
    public class UploadLocations
    {
        public string Filename { get; set; }
        public string StudyName { get; set; }
        public bool Sftp { get; set; }
        public string Url { get; set; }
        public string User { get; set; }
        public string Pass { get; set; }
        public string Folder { get; set; }
        public string OpenedBefore { get; set; }
    
        public static void WriteXML(string Path, List<UploadLocations> uploads)
        {
            // deletes any existing file
            if (File.Exists(Path)) File.Delete(Path);
            // instatiate xml serialiser
            XmlSerializer xs = new XmlSerializer(typeof(List<UploadLocations>));
            // write result
            TextWriter tw = new StreamWriter(Path, true);
            // serialise
            xs.Serialize(tw, uploads);
            // close
            tw.Close();
        }
    
        public static List<UploadLocations> LoadXml(string Path)
        {
            if (File.Exists(Path))
            {
                // instatiate xml serialiser
                XmlSerializer xs = new XmlSerializer(typeof(List<UploadLocations>));
                // open read stream
                using (FileStream reader = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // convert to list using built-in serialiser
                    List<UploadLocations> otList = (List<UploadLocations>)xs.Deserialize(reader);
                    return otList;
                }
            }
            // A missing file gives null, not an empty list, so callers must check before use.
            return null;
        }

    }
    #endregion

    // this class holds the FTP account details for Upload
    [Serializable()]
    [XmlRoot("FTP")]
    public class FTPAccount
    {
        public bool Sftp { get; set; }
        public string FtpUrl { get; set; }
        public string FtpUser { get; set; }
        public string FtpPass { get; set; }
        public string FtpNote { get; set; }
        public string FtpFolder { get; set; }

        public String ToXMLString()
        {
            StringWriter sw = new StringWriter();
            // GetType uses the runtime type, so a derived instance serialises with its own
            // members.
            XmlSerializer xs = new XmlSerializer(GetType());
            xs.Serialize(sw, this);
            return sw.ToString();
        }

        public static FTPAccount LoadFromXMLString(string XMLText)
        {
            // Null or empty text gives a default account with unset properties instead of a
            // deserialisation error.
            if (!string.IsNullOrEmpty(XMLText))
            {
                var stringReader = new StringReader(XMLText);
                var serializer = new XmlSerializer(typeof(FTPAccount));
                return serializer.Deserialize(stringReader) as FTPAccount;
            }
            else
            {
                return new FTPAccount();
            }
        }
    }

}
