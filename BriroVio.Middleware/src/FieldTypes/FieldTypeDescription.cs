using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Provide a description for each FieldType
    /// </summary>
    public class FieldTypeDescription
    {
        /// <summary>
        /// Generate the field type description table
        /// </summary>
        /// <returns>Generated array of field type description values</returns>
        private static string[] GenerateFieldTypeDescriptionValues()
        {
            FieldTypeEnum[] values = EnumHelper.GetValues<FieldTypeEnum>();
            string[] descriptions = new string[values.Length];
            foreach (FieldTypeEnum value in values)
            {
                // Each description is stored at the enum's integer value, so the enum values must
                // be 0..Length-1 or this index goes out of range.
                descriptions[(int)value] = EnumDescription.GetDescription(value);
            }
            return descriptions;
        }

        private static readonly string[] fieldTypeDescriptionValues = GenerateFieldTypeDescriptionValues();

        /// <summary>
        /// Return a fixed string description for given input FieldType
        /// </summary>
        /// <param name="fieldTypeEnum">Field type to fetch it's description</param>
        /// <returns>description of given input FieldType, never null - possibly "[UNDEFINED]" or a descriptive string.</returns>
        public static string GetDescription(FieldTypeEnum fieldTypeEnum)
        {
            // A value outside the table throws IndexOutOfRangeException rather than returning a
            // default description.
            return fieldTypeDescriptionValues[(int)fieldTypeEnum];
        }
    }
}
