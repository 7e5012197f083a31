using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// One random group: the blocks of entries between the RandomBegin and RandomEnd program
    /// entries of one name, and the order they are asked in.
    /// </summary>
    public class RandomProgram
    {
        /// <summary>
        /// The name of the group (the name of its program entries).
        /// </summary>
        public string strName { get; set; }

        /// <summary>
        /// The seed given with the group; 0 when the record's own seed is used.
        /// </summary>
        public int RandomSeed { get; set; }

        /// <summary>
        /// The random blocks, in entry order.
        /// </summary>
        public List<RandomEntryRange> rerRandomOnly { get; set; } = new List<RandomEntryRange>();

        /// <summary>
        /// Every run of entries in the order they are asked: the blocks in random order, with the
        /// entries between them in their places.
        /// </summary>
        public List<RandomEntryRange> rerAll { get; set; } = new List<RandomEntryRange>();

        /// <summary>
        /// The random order of the blocks: OrderList[n] is the index in rerRandomOnly of the block
        /// asked n-th.
        /// </summary>
        public int[] OrderList { get; set; }
    }
}
