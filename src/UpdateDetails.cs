namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The value one part of an entry had, kept on the entry's undo or redo stack so that the part
    /// can be set back (ProjectDetailsPortable.ImplementUndo).
    /// </summary>
    public class UpdateDetails
    {
        /// <summary>
        /// Which part of the entry the value belongs to.
        /// </summary>
        public EntryParts EntryPart { get; set; }

        /// <summary>
        /// The value, of the type of that part (a text, a number, a block, a flags value ...).
        /// </summary>
        public object AsObject { get; set; }

        /// <summary>
        /// The value as a text; null when it is not one.
        /// </summary>
        public string AsString
        {
            get { return AsObject as string; }
        }

        /// <summary>
        /// The value as a whole number; 0 when it is not one.
        /// </summary>
        public int AsInt
        {
            get { return AsObject is int iValue ? iValue : 0; }
        }

        public UpdateDetails(EntryParts entryPartNew, object asObjectNew)
        {
            EntryPart = entryPartNew;
            AsObject = asObjectNew;
        }
    }
}
