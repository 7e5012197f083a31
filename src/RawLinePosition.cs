using System.Collections.Generic;
using System;

namespace VeldaTro.Britenix.Portable.Library
{

    /// <summary>
    /// An extension of a List in order to allow more specific methods
    /// that are needed, even though a List already has comparers available.
    /// For example, to sort by either Position or Serial and Position.
    /// Also, when calling SortBy an enum is needed for the sort type, which
    /// is more likely to lead to a sensible result than using IComparer<RawLinePosition>.
    /// 
    /// Essentially, it is a List of RawLinePosition along with method Sort().
    /// </summary>
    public class RawLinePositionCollection : List<RawLinePosition>
    {
        /// <summary>
        /// The order last passed to SortBy; SortDo reuses it, so call SortDo again after adding or
        /// changing items to restore that order.
        /// </summary>
        RawLinePositionOrders rlpo;
        public RawLinePositionOrders RawLinePositionOrder { get { return rlpo; } }

        public void SortBy(RawLinePositionOrders rlpoNew)
        {
            rlpo = rlpoNew;
            SortDo();
        }

        public void SortDo()
        {
            // If rlpo matches none of the three orders, icomparer stays null and List.Sort uses
            // the default comparer, which is RawLinePosition.CompareTo (position only).
            IComparer<RawLinePosition> icomparer = null;

            if (rlpo == RawLinePositionOrders.Position)
                icomparer = new SortByPosition();

            if (rlpo == RawLinePositionOrders.Serial)
                icomparer = new SortBySerial();

            if (rlpo == RawLinePositionOrders.SerialAndCard)
                icomparer = new SortBySerialAndCard();

            // List.Sort is not stable, so items the chosen comparer rates equal may swap places.
            Sort(icomparer);
        }

        /// <summary>
        /// Sorting methods
        /// </summary>
        #region Sorting Methods
        /// <summary>
        /// An method for sorting: compare two rawLinePositions, for sorting purposes.
        /// </summary>
        public class SortByPosition : IComparer<RawLinePosition>
        {
            //the only part of the results that is used (except for equality) is its sign,
            //to show whether the rlpA is to be placed before/after rlpB.
            public int Compare(RawLinePosition rlpA, RawLinePosition rlpB)
            {
                int intDifference;

                // Only the byte position counts, so lines at the same position in different files
                // compare equal.
                intDifference = rlpA.Position.CompareTo(rlpB.Position);

                return intDifference;
            }
        }


        /// <summary>
        /// An method for sorting: compare two rawLinePositions, for sorting purposes.
        /// </summary>
        public class SortBySerial : IComparer<RawLinePosition>
        {
            //the only part of the results that is used (except for equality) is its sign,
            //to show whether the rlpA is to be placed before/after rlpB.
            public int Compare(RawLinePosition rlpA, RawLinePosition rlpB)
            {
                int intDifference;

                // Serial first; position only breaks ties inside one serial.
                intDifference = rlpA.Serial.CompareTo(rlpB.Serial);

                if (intDifference == 0)
                {
                    intDifference = rlpA.Position.CompareTo(rlpB.Position);
                }

                return intDifference;
            }
        }

        /// <summary>
        /// An method for sorting: compare two rawLinePositions, for sorting purposes.
        /// </summary>
        public class SortBySerialAndCard : IComparer<RawLinePosition>
        {
            //the only part of the results that is used (except for equality) is its sign,
            //to show whether the rlpA is to be placed before/after rlpB.
            public int Compare(RawLinePosition rlpA, RawLinePosition rlpB)
            {
                int intDifference;

                // Serial, then card within the serial, then position within the card.
                intDifference = rlpA.Serial.CompareTo(rlpB.Serial);

                if (intDifference == 0)
                {
                    intDifference = rlpA.Card.CompareTo(rlpB.Card);
                }

                if (intDifference == 0)
                {
                    intDifference = rlpA.Position.CompareTo(rlpB.Position);
                }

                return intDifference;
            }
        }

        #endregion
    }

    /// <summary>
    /// This describes a position in RAW data (so each card start is in here in turn).
    /// As well as position, length, it also stores serial, card and file index.
    /// </summary>
    public class RawLinePosition : IComparable<RawLinePosition>
    {
        /// <summary>
        /// Both position and length are byte counts, so a line occupies bytes position to position
        /// + length - 1.
        /// </summary>
        long position;   //number of bytes from file start
        long serial;    //the serial in the line
        int length; //the length of "line" (in Bytes)
        short card; //the card number, starting at 0 in the first serial
        short file; //the index of the file name/path (in dictFilenameNumPath), starting at 0        

        /// <summary>
        /// Instantiate and set all values
        /// </summary>
        /// <param name="fileNew">File name path index: in dicFilenameNumPath</param>
        /// <param name="PositionNew">The Position in the line</param>
        /// <param name="LengthNew">The Length of the line in the raw input file</param>
        /// <param name="SerialNew">The Serial in the line</param>
        /// <param name="CardNew">The Card for this line</param>
        public RawLinePosition(short fileNew, long PositionNew, int LengthNew, long SerialNew, short CardNew)
        {
            // The file index takes part in no comparison in this file.
            this.file        = fileNew;
            this.position    = PositionNew;
            this.length      = LengthNew;    //used when this is compared/sorted
            this.serial      = SerialNew;    //used when this is compared/sorted
            this.card        = CardNew;      //used when this is compared/sorted
        }

        /// <summary>
        /// When line is new and yet to be added, and has been found to be a replacement for an existing line.
        /// </summary>
        /// <param name="fileNew">File name path index: in dicFilenameNumPath</param>
        /// <param name="PositionNew">The Position in the line</param>
        /// <param name="LengthNew">The Length of the line in the raw input file</param>
        /// <param name="SerialNew">The Serial in the line</param>
        /// <param name="CardNew">The Card for this line</param>
        public void LineReplaced(short fileNew, long PositionNew, int LengthNew, long SerialNew, short CardNew)
        {
            // This overwrites the sort keys in place, so a collection that holds this item may be
            // out of order until SortDo runs again.
            this.file = fileNew;
            this.position = PositionNew;
            this.length = LengthNew;    //used when this is compared/sorted
            this.serial = SerialNew;    //used when this is compared/sorted
            this.card = CardNew;      //used when this is compared/sorted
        }

        /// <summary>
        /// Get-only access to Position
        /// </summary>
        public long Position 
        { get { return position; } }

        /// <summary>
        /// Get-only access to Length
        /// </summary>
        public int Length
        { get { return length; } }

        /// <summary>
        /// Get-only access to Serial
        /// </summary>
        public long Serial
        { get { return this.serial; } }

        /// <summary>
        /// Get-only access to Card
        /// </summary>
        public short Card
        { get { return this.card; } }

        /// <summary>
        /// Get-only access to File
        /// </summary>
        public short FileIndex
        { get { return this.file; } }

        /// <summary>
        /// Implements IComparable<RawLinePosition>
        /// This really ought to base on serial, card and position, but since 
        /// positions in the original raw data files will have been sorted, 
        /// nothing is gained by doing more than positions in the lists
        /// within this code.
        /// ('this' has to be the class being used on a List, so have to reference the param)
        /// </summary>
        /// <param name="rlpCheck">position line to compare</param>
        /// <returns>comparison value</returns>
        public int CompareTo(RawLinePosition rlpCheck)
        {
            int intDifference;

            // Ignores serial, card and file, which is what the default List.Sort order becomes.
            intDifference = this.position.CompareTo(rlpCheck.position);

            return intDifference;
        }

    }
}
