using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The header of a questionnaire package (InputFileHeader.xml): when, for which project and by
    /// whom it was made, and the package key from which the key of its check file is derived.
    /// </summary>
    public class InputFileDefinition
    {
        /// <summary>
        /// The package key.
        /// </summary>
        public byte[] Key { get; set; }

        /// <summary>
        /// When the package was made.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// The project the package was made from.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Who made the package.
        /// </summary>
        public string UserCreated { get; set; }
    }
}
