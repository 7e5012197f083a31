namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The options of the interview screen: the package's input options and how this session uses
    /// them.
    /// </summary>
    public class InputWindowOptions
    {
        /// <summary>
        /// The input options of the package.
        /// </summary>
        public InputFileOptions Ifo { get; set; }

        /// <summary>
        /// Whether the records go to a data file being input (named after that file) rather than a
        /// data set.
        /// </summary>
        public bool UsingDataInput { get; set; }

        /// <summary>
        /// Whether only the entries in EcToTest are checked and shown.
        /// </summary>
        public bool SelectedOnly { get; set; }

        /// <summary>
        /// The entries to show when only some are; null for all.
        /// </summary>
        public EntryCollection EcToTest { get; set; }

        /// <summary>
        /// Whether the interviewer has been warned about obsolete ZZZ entries.
        /// </summary>
        public bool WarnedOldZZZ { get; set; }

        /// <summary>
        /// Who started the session and when.
        /// </summary>
        public InputStartupDetails Isd { get; set; }

        /// <summary>
        /// Options for a session.
        /// </summary>
        /// <param name="ifoIn">The input options of the package.</param>
        /// <param name="copyOptions">Whether to keep a copy of the input options, so changes made
        /// for the session do not reach the package's.</param>
        public InputWindowOptions(InputFileOptions ifoIn, bool copyOptions)
        {
            if (copyOptions && ifoIn != null)
            {
                Ifo = ifoIn.Clone();
            }
            else
            {
                Ifo = ifoIn;
            }
        }

        /// <summary>
        /// A copy whose settings can be changed without changing these; the input options are
        /// copied too.
        /// </summary>
        public InputWindowOptions Clone()
        {
            InputWindowOptions iwoNew = (InputWindowOptions)MemberwiseClone();
            if (Ifo != null)
            {
                iwoNew.Ifo = Ifo.Clone();
            }
            return iwoNew;
        }
    }
}
