namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Names a format by its number (FormatSetting.WhichFormat, the index into
    /// ProjectDetailsPortable.FiDefaults). The interviewing app makes no default formats
    /// (HandleFormats.MakeFormatInfoArray adds none), so no format is named here.
    /// </summary>
    public enum FormatID
    {
    }
}
