namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The input settings of a question or variable (QueVarEntry.FlagsInputQV), kept whole on the
    /// undo stack. The interviewing app reads none of them, so this holds nothing.
    /// </summary>
    public class InputFlags
    {
    }
}
