/*
 * Keeps field definitions by id, filled by reading the Field elements of one or more XML files one
 * after another. TableTemplateList.Initialize loads UniversalFieldList.xml through InitializeList
 * and then walks the directory for contributed lists, which can be recognised by their root
 * element name. Lookups by id then go through GetUniversalField.
 */
using System.Collections.Generic;
using System.Xml;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate
{
    /// <summary>
    /// The field dictionary of the table templates: UniversalFieldList.xml and the contributed
    /// lists merged into it. Each file holds Field elements with id, name, codeIdentifier, type
    /// (a field type name such as UInt), maxLength and description.
    /// </summary>
    public class UniversalFieldList
    {
        /// <summary>
        /// The root element name that marks a file as a contributed list.
        /// </summary>
        public const string ContributedListElementName = "ContributedUniversalFieldList";

        private readonly IDictionary<int, UniversalFieldHelper> fieldMap = new Dictionary<int, UniversalFieldHelper>();

        public bool IsContributedUniversalFieldList(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // A file that is not well-formed XML counts as not contributed, so no exception is
            // thrown. Other failures, such as a missing file, still propagate.
            try
            {
                document.Load(fileName);
            }
            catch (XmlException)
            {
                return false;
            }
            return document.DocumentElement.Name == ContributedListElementName;
        }

        public void InitializeList(string fileName, bool shouldIgnoreDuplicateFields)
        {
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            // GetElementsByTagName finds Field elements at any depth below the root, not only the
            // direct children.
            foreach (XmlElement field in document.DocumentElement.GetElementsByTagName("Field"))
            {
                int fieldId = int.Parse(field.GetAttribute("id"));
                // The first definition of an id is kept. With shouldIgnoreDuplicateFields set, a
                // later definition (including one from a contributed list) is skipped. Otherwise
                // loading stops with FailedPrerequisite, and the fields already added stay in the
                // map.
                if (fieldMap.ContainsKey(fieldId))
                {
                    if (shouldIgnoreDuplicateFields)
                    {
                        continue;
                    }
                    throw new MiddlewareException(StatusCode.FailedPrerequisite, "Duplicate field id: " + fieldId);
                }
                // The type attribute is matched against the EnumDescription texts of
                // FieldTypeEnum: type="UInt" selects the member with that description, which is
                // stored as a short. maxLength goes through int.Parse and throws if it is not
                // numeric.
                fieldMap[fieldId] = new UniversalFieldHelper(fieldId, field.GetAttribute("name"), field.GetAttribute("codeIdentifier"), field.GetAttribute("description"),
                    (short)(FieldTypeEnum)EnumDescription.GetValueByDescription(typeof(FieldTypeEnum), field.GetAttribute("type")), int.Parse(field.GetAttribute("maxLength")));
            }
        }

        /// <summary>
        /// The field with this id, or null.
        /// </summary>
        public UniversalFieldHelper GetUniversalField(int fieldId)
        {
            // TryGetValue leaves field at its default, null, when the id is absent, so an unknown
            // id never throws.
            UniversalFieldHelper field;
            fieldMap.TryGetValue(fieldId, out field);
            return field;
        }
    }
}
