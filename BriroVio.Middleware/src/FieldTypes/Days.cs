namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Holds number of days
    /// </summary>
    public class Days
    {
        /// <summary>
        /// Any long is allowed, including negative values and zero; range checks happen where the
        /// value is applied.
        /// </summary>
        private long value;

        /// <summary>
        /// Constructor for the number of days
        /// </summary>
        /// <param name="value">The number of days.</param>
        public Days(long value)
        {
            this.value = value;
        }

        /// <summary>
        /// Number of days
        /// </summary>
        public long Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }// Days
}// namespace BriroVio.Middleware.FieldTypes
