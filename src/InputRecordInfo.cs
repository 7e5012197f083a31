using System;
using System.Data;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The state of one record while it is interviewed: the value of every data column, how far
    /// the interview has got in the (possibly randomised) list of entries, and the ZZZ bookkeeping.
    /// Positions named IndexRandom... are indices into the window's random list; -1 means none.
    /// </summary>
    public class InputRecordInfo
    {
        /// <summary>
        /// The data row the record came from and is written back to.
        /// </summary>
        public DataRow DrSource { get; set; }

        /// <summary>
        /// The values, one per data column, the fixed columns first.
        /// </summary>
        public InputEntryInfo[] IeiDataValues { get; set; }

        /// <summary>
        /// Whether each data column has been reached in the interview.
        /// </summary>
        public bool[] ReachedEntry { get; set; }

        /// <summary>
        /// Whether any value has been changed since the record was loaded.
        /// </summary>
        public bool HasBeenUpdated { get; set; }

        /// <summary>
        /// The position now being shown; -1 before the first is chosen.
        /// </summary>
        public int IndexRandomNow { get; set; } = -1;

        /// <summary>
        /// The first position that is shown at all; -1 when nothing is shown.
        /// </summary>
        public int IndexFirstToShow { get; set; } = -1;

        /// <summary>
        /// The position after the furthest one reached before ZZZEND.
        /// </summary>
        public int IndexRandomReached { get; set; }

        /// <summary>
        /// The furthest real question reached, for ZZZLQN; -1 when none.
        /// </summary>
        public int IndexRandomReachedLQN { get; set; } = -1;

        /// <summary>
        /// The position of the ZZZEND entry; -1 when there is none.
        /// </summary>
        public int IndexRandomZZZEND { get; set; } = -1;

        /// <summary>
        /// The furthest position reached after ZZZEND.
        /// </summary>
        public int IndexRandomEndReached { get; set; }

        /// <summary>
        /// The question whose response closed the interview, for ZZZQFE; -1 when none.
        /// </summary>
        public int IndexRandomClosedQFE { get; set; } = -1;

        /// <summary>
        /// Why the interview ended.
        /// </summary>
        public InputWhyZZZEND IwZZZEND { get; set; } = InputWhyZZZEND.Unknown;

        /// <summary>
        /// Seed for the random orders of this record; 0 until one is set.
        /// </summary>
        public int SeedToUse { get; set; }

        /// <summary>
        /// When the interview of this record started.
        /// </summary>
        public DateTime DtStartSerial { get; set; }

        /// <summary>
        /// When the last ZZZSEC entry was timed; the record's creation to begin with.
        /// </summary>
        public DateTime DtLastZZZSEC { get; set; }

        /// <summary>
        /// A new record state, timed from now.
        /// </summary>
        public InputRecordInfo()
        {
            DtStartSerial = DateTime.Now;
            DtLastZZZSEC = DtStartSerial;
        }
    }
}
