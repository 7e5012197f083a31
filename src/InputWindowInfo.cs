using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The state of the interview screen: the record shown, the order of the entries and the
    /// entries now on screen.
    /// </summary>
    public class InputWindowInfo
    {
        /// <summary>
        /// The project being interviewed.
        /// </summary>
        public ProjectDetailsPortable Pdp { get; set; }

        /// <summary>
        /// The record being interviewed.
        /// </summary>
        public InputRecordInfo IriCurrent { get; set; }

        /// <summary>
        /// Serial of the record being interviewed.
        /// </summary>
        public long SerialCurrent { get; set; }

        /// <summary>
        /// Filters, questions and variables in the order they are asked, after randomisation.
        /// </summary>
        public List<InputWindowEntryInfo> IweiListRandomDo { get; set; }

        /// <summary>
        /// The entries now on screen, top first.
        /// </summary>
        public Collection<InputWindowEntry> IweAll { get; set; }
    }
}
