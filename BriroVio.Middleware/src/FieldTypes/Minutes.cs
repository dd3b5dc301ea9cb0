namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Holds number of minutes
    /// </summary>
    public class Minutes
    {
        private long value;

        /// <summary>
        /// Constructor for the number of minutes
        /// </summary>
        public Minutes(long value)
        {
            this.value = value;
        }

        /// <summary>
        /// Number of minutes
        /// </summary>
        public long Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }// Minutes
}// namespace BriroVio.Middleware.FieldTypes
