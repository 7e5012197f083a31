namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The socket settings of a telephone (CATI) project. The interviewing app uses none of them,
    /// so this holds nothing beyond the project's reference to it (ProjectDetailsPortable.SocketToUse).
    /// </summary>
    public class SocketCATI
    {
    }
}
