using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// A list of ListLongCount items; Sort puts them in order of their identifiers.
    /// </summary>
    public class ListLongCountCollection : List<ListLongCount>
    {
    }
}
