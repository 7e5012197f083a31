namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Holds validation state of a particular supplied response type.
    ///  e.g. number
    /// </summary>
    public class ResponseNumberValid
    {

        /// <summary>
        /// Settable so an item can be re-flagged after construction; the number is fixed.
        /// </summary>
        private ResponseValids valid;
        private readonly int number;

        /// <summary>
        /// Create a new item.
        /// </summary>
        /// <param name="validNew">Validation state.</param>
        /// <param name="numberNew">Number supplied.</param>
        public ResponseNumberValid(ResponseValids validNew, int numberNew)
        {
            number = numberNew;
            valid = validNew;
        }

        /// <summary>
        /// The number.
        /// </summary>
        public int Number
        {
            get => number;
        }

        /// <summary>
        /// The state.
        /// </summary>
        public ResponseValids ResponseValid
        {
            get => valid;
            set => valid = value;
        }
    }
}
