namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// What a record is opened for.
    /// </summary>
    public enum InputModeInUse
    {
        /// <summary>
        /// Interviewing: responses marked suspended for input are not offered.
        /// </summary>
        Input,
    }
}
