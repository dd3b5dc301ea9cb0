namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Holds number of seconds
    /// </summary>
    public class Seconds
    {
        private long value;

        /// <summary>
        /// Constructor for the number of seconds
        /// </summary>
        public Seconds(long value)
        {
            this.value = value;
        }

        /// <summary>
        /// Number of seconds
        /// </summary>
        public long Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }// Seconds
}// namespace BriroVio.Middleware.FieldTypes
