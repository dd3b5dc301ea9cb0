namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Holds number of hours
    /// </summary>
    public class Hours
    {
        private long value;

        /// <summary>
        /// Constructor for the number of hours
        /// </summary>
        public Hours(long value)
        {
            this.value = value;
        }

        /// <summary>
        /// Number of hours
        /// </summary>
        public long Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }// Hours
}// namespace BriroVio.Middleware.FieldTypes
