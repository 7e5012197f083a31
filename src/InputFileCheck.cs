using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The encrypted integrity check of a questionnaire package (InputFileCheck.xml). It repeats
    /// the header's creation details and records the number of entries and three entry names
    /// spread through the questionnaire, so a package whose questionnaire was altered is refused.
    /// </summary>
    public class InputFileCheck
    {
        /// <summary>
        /// When the package was made; must equal the header's.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// The project the package was made from; must equal the header's.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Who made the package; must equal the header's.
        /// </summary>
        public string UserCreated { get; set; }

        /// <summary>
        /// How many entries the questionnaire has.
        /// </summary>
        public int EntryLength { get; set; }

        /// <summary>
        /// Name of the entry about a sixth of the way through the entry names.
        /// </summary>
        public string Name1 { get; set; }

        /// <summary>
        /// Name of the entry about half way through the entry names.
        /// </summary>
        public string Name2 { get; set; }

        /// <summary>
        /// Name of the entry about five sixths of the way through the entry names.
        /// </summary>
        public string Name3 { get; set; }
    }
}
