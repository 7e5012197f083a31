/*
 * Reduces a file path to its name without extension, or AllTexts.INF_Table_Empty when there is
 * none.
 */
using System.IO;

namespace VeldaTro.Britenix.Portable.Library
{
    public class GetDataName
    {
        public static string FromFileName(string strFullFileName)
        {
            string strData = AllTexts.INF_Table_Empty;

            if (!string.IsNullOrWhiteSpace(strFullFileName))
            {
                strData = Path.GetFileNameWithoutExtension(strFullFileName);
                // Paths such as "folder/" or ".csv" give an empty name, so the fallback is applied
                // again.
                if (string.IsNullOrWhiteSpace(strData)) strData = AllTexts.INF_Table_Empty;
            }

            return strData;
        }
    }
}
