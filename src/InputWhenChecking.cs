namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// When a value on screen is being checked.
    /// </summary>
    public enum InputWhenChecking
    {
        /// <summary>
        /// The value has just been changed.
        /// </summary>
        Changed,
        /// <summary>
        /// The entry is being left.
        /// </summary>
        Leaving,
        /// <summary>
        /// The value is checked without being changed.
        /// </summary>
        NeverChanging,
    }
}
