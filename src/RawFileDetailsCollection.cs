/*
 * A plain list of file details with no members of its own.
 */
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    public class RawFileDetailsCollection : List<RawFileDetails>
    {
        public RawFileDetailsCollection()
        {
            ;
        }
    }
}
