namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The kind of each part held in a questionnaire package.
    /// </summary>
    public enum PackageFileType
    {
        /// <summary>
        /// Not one of the known parts.
        /// </summary>
        Unknown,
        /// <summary>
        /// ProjectMain.xml, the questionnaire.
        /// </summary>
        Project,
        /// <summary>
        /// InputFileOptions.xml, the interviewing options.
        /// </summary>
        InputFileOptions,
        /// <summary>
        /// InputFileHeader.xml, the package header with its key.
        /// </summary>
        InputFileDefinition,
        /// <summary>
        /// InputFileCheck.xml, the encrypted integrity check.
        /// </summary>
        InputFileCheck,
        /// <summary>
        /// A picture.
        /// </summary>
        Image,
        /// <summary>
        /// A video or music file.
        /// </summary>
        Video,
    }
}
