namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The direction of a move between screens.
    /// </summary>
    public enum InputMoveDirection
    {
        Forwards,
        Backwards,
    }
}
