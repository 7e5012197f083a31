/*
 * Pairs a source data row with a verbatim name, plus a Used flag that starts as false.
 */
using System.Data;

namespace VeldaTro.Britenix.Portable.Library
{
    public class VerbatimDetails
    {
        public DataRow drOriginal;
        public string strVerbatimName;
        public bool Used;

        public VerbatimDetails(DataRow drOriginalIn, string strVerbatimNameIn)
        {
            this.drOriginal = drOriginalIn;
            this.strVerbatimName = strVerbatimNameIn;
            this.Used = false;
        }
    }
}
