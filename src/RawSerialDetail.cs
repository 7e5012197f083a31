/*
 * Keeps per-serial records of raw lines read from a data file. Each RawSerialDetail pairs a serial
 * and a sequence with the positions of its lines. The collection adds counters for the highest and
 * lowest serials and for faulty, duplicated, removed and missing entries. RawSerialDetail orders
 * by serial, then by sequence, so the collection can be sorted with List.Sort.
 */
using System;
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    public class RawSerialDetailCollection: List<RawSerialDetail>
    {
        private long highestSerialNumber; // highest serial number in the file (zero if empty)
        private long lowestSerialNumber; // lowest serial number in the file (zero if empty)
        private int faultySerialNumbers; // row faults maybe not a card fault but will reduce total records
        private int duplicatedSerialNumbers;
        private int removedSerialNumbers;
        private int faultyCards; // within the serial numbers - reduce coverage percentage
        private int missingCards; // block lost in the middle - reduce total records but keep to coverage percentage

        public long HighestSerialNumber
        {
            get { return highestSerialNumber;  }
            set { highestSerialNumber = value; }
        }

        public long LowestSerialNumber
        {
            get { return lowestSerialNumber; }
            set { lowestSerialNumber = value; }
        }

        public int FaultySerialNumbers
        {
            get { return faultySerialNumbers; }
            set { faultySerialNumbers = value; }
        }

        public int DuplicatedSerialNumbers
        {
            get { return duplicatedSerialNumbers; }
            set { duplicatedSerialNumbers = value; }
        }

        public int RemovedSerialNumbers
        {
            get { return removedSerialNumbers; }
            set { removedSerialNumbers = value; }
        }

        public int FaultyCards
        {
            get { return faultyCards; }
            set { faultyCards = value; }
        }

        public int MissingCards
        {
            get { return missingCards; }
            set { missingCards = value; }
        }

        /// <summary>
        /// Scans from the end and returns the index of the last record with that serial, or -1;
        /// with serial 7 at indexes 2 and 5 it returns 5, ignoring sequence.
        /// </summary>
        public int LastIndexOf(long serialToFind)
        {
            // faster method for finding
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].Serial == serialToFind)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class RawSerialDetail: IComparable<RawSerialDetail>
    {
        /// <summary>
        /// Both constructors create the line collection and it is readonly, so
        /// RawLinePositionCollection is never null; lines are added only through AddLine.
        /// </summary>
        private readonly RawLinePositionCollection rlpc;
        private long serial; // serial number in the file (zero if card empty)
        private int sequence; // sequence number in the system
        private bool hasFaultyCards;

        public RawSerialDetail(long SerialNew)
        {
            serial = SerialNew;
            sequence = 0;
            rlpc = new RawLinePositionCollection();
        }

        public RawSerialDetail(long SerialNew, int SequenceNew)
        {
            serial = SerialNew;
            sequence = SequenceNew;
            rlpc = new RawLinePositionCollection();
        }

        /// <summary>
        /// Setting the sequence back to zero with the new serial means a changed serial starts
        /// unsequenced, which DataLogItem shows as empty sequence text.
        /// </summary>
        public void SerialChanged(long SerialNew)
        {
            serial = SerialNew;
            sequence = 0;
        }

        public long Serial
        {
            get { return serial; }
        }

        public int Sequence
        {
            get { return sequence; }
            set { sequence = value; }
        }

        public bool HasFaultyCards
        {
            get { return hasFaultyCards; }
            set { hasFaultyCards = value; }
        }

        public RawLinePositionCollection RawLinePositionCollection
        {
            get { return rlpc; }
        }

        /// <summary>
        /// A linear scan over the stored lines that returns true at the first line whose Card
        /// matches.
        /// </summary>
        public bool ContainsCard(int CardToFind)
        {
            foreach (RawLinePosition rawline in rlpc)
            {
                if (rawline.Card == CardToFind)
                {
                    return true;
                }
            }
            return false;
        }

        public void AddLine(RawLinePosition rlp)
        {
            rlpc.Add(rlp);
        }

        /// <summary>
        /// Orders by serial first and uses sequence only to break ties. For example, (5,2) against
        /// (5,1) gives a positive result, while (4,9) against (5,1) is negative whatever the
        /// sequences; a null argument throws.
        /// </summary>
        public int CompareTo(RawSerialDetail rsdCheck)
        {
            int iReturn = serial.CompareTo(rsdCheck.serial);
            if (iReturn == 0)
            {
                iReturn = sequence.CompareTo(rsdCheck.sequence);
            }
            return iReturn;
        }

    }

}
