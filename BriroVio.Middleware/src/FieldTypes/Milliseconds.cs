namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Holds number of milliseconds
    /// </summary>
    public class Milliseconds
    {
        private long value;

        /// <summary>
        /// Constructor for the number of milliseconds
        /// </summary>
        public Milliseconds(long value)
        {
            this.value = value;
        }

        /// <summary>
        /// Number of milliseconds
        /// </summary>
        public long Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }// Milliseconds
}// namespace BriroVio.Middleware.FieldTypes
