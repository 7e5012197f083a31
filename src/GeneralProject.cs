/*
 * Stores a project's full path and converts its data, table and quota paths between absolute form
 * and form relative to the project directory. SetProjectFullPath has to run first, since the
 * conversions use ProjectDirectory and return their input unchanged while it is null.
 */
namespace VeldaTro.Britenix.Portable.Library
{
    using System.IO;

    public class GeneralProject
    {
        public static void SetProjectFullPath(ProjectDetailsPortable Pdp, string strFull)
        {
            // Directory and name are derived separately, and a path either call rejects leaves
            // that one null. Example: /p/survey.prj gives /p and survey.
            Pdp.FullPath = (strFull);
            try
            {
                Pdp.ProjectDirectory = Path.GetDirectoryName(strFull);
            }
            catch { Pdp.ProjectDirectory = null; }

            try
            {
                Pdp.ProjectName = Path.GetFileNameWithoutExtension(strFull);
            }
            catch { Pdp.ProjectName = null; }
        }

        public static string GetDataRelativePath(ProjectDetailsPortable Pdp)
        {
            return GetRelativeToProject(Pdp, Pdp.DataFullPath);
        }
        public static void SetDataRelativePath(ProjectDetailsPortable Pdp, string strRelative)
        {
            Pdp.DataFullPath = (SetRelativeToProject(Pdp, strRelative));
        }

        public static string GetTableRelativePath(ProjectDetailsPortable Pdp)
        {
            return GetRelativeToProject(Pdp, Pdp.TablesFullPath);
        }
        public static void SetTableRelativePath(ProjectDetailsPortable Pdp, string strRelative)
        {
            Pdp.TablesFullPath = (SetRelativeToProject(Pdp, strRelative));
        }

        public static string GetQuotaRelativePath(ProjectDetailsPortable Pdp)
        {
            return GetRelativeToProject(Pdp, Pdp.QuotaFullPath);
        }
        public static void SetQuotaRelativePath(ProjectDetailsPortable Pdp, string strRelative)
        {
            Pdp.QuotaFullPath = (SetRelativeToProject(Pdp, strRelative));
        }

        public static string GetRelativeToProject(ProjectDetailsPortable Pdp, string strFullFileName)
        {
            if (strFullFileName != null && Pdp.ProjectDirectory != null && strFullFileName.StartsWith(Pdp.ProjectDirectory + Path.DirectorySeparatorChar))
                return strFullFileName.Remove(0, Pdp.ProjectDirectory.Length + 1);
            return strFullFileName;
        }
        public static string SetRelativeToProject(ProjectDetailsPortable Pdp, string strFileName)
        {
            // Rooted paths and null pass through unchanged; others are joined to the directory, so
            // tables/t.xml becomes /p/tables/t.xml again.
            if (strFileName != null && Pdp.ProjectDirectory != null && !Path.IsPathRooted(strFileName))
                return Path.Combine(Pdp.ProjectDirectory, strFileName);
            return strFileName;
        }
    }
}
