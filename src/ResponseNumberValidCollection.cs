/*
 * Collection of parsed Multi response numbers, each marked Valid or Faulty, with a conversion to
 * the plain int array that input values use.
 */
using System;
using System.Collections.ObjectModel;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Collection containing <see cref="ResponseNumberValid"/>.
    /// </summary>
    public class ResponseNumberValidCollection : System.Collections.ObjectModel.Collection<ResponseNumberValid>
    {

        /// <summary>
        /// Convert to plain array of good values.
        /// </summary>
        public int[] ConvertForInput()
        {
            // Returns the Valid numbers in collection order. When the collection is empty or holds
            // no Valid item, it returns null, not an empty array. A first pass counts the Valid
            // items so the array is sized exactly. Example: Valid 2, Faulty 0, Valid 8 gives {2,
            // 8}.
            if (Count == 0)
            {
                return null;
            }
            if (Count == 1)
            {
                if (this[0].ResponseValid == ResponseValids.Valid)
                {
                    int[] list = new int[1];
                    list[0] = this[0].Number;
                    return list;
                }
                return null;
            }
            int goodCount = 0;
            foreach (ResponseNumberValid rnv in this)
            {
                if (rnv.ResponseValid == ResponseValids.Valid)
                {
                    goodCount++;
                }
            }
            if (goodCount > 0)
            {
                int[] list = new int[goodCount];
                int index = 0;
                foreach (ResponseNumberValid rnv in this)
                {
                    if (rnv.ResponseValid == ResponseValids.Valid)
                    {
                        list[index++] = rnv.Number;
                    }
                }
                return list;
            }
            return null;
        }
    }
}
