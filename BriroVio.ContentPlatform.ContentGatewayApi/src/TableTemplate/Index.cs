/*
 * Describes one index of a table template: its number, name, type, properties and the ordered list
 * of fields it covers. An index is built either from an XML element whose child elements name
 * field ids, or from a Specification object. Both paths resolve each field id through the owning
 * TableTemplate's GetField, so the table's fields must already be loaded before its indexes are
 * created. The field entries an index holds are therefore the table's own, including their
 * table-specific sizes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;
using IndexType = BriroVio.Middleware.Database.IndexSpecification.TypeEnum;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate
{
    public class Index
    {
        #region public data members

        /// <summary>
        /// Consumers of this API would use this object to hold the specification
        /// of an index, used to initialize an index using the Index object
        /// </summary>
        public class Specification
        {
            #region internal data members
            public int                              number;
            public string                           name;
            public IndexType                        type;
            public IndexProperties                  properties;
            /// <summary>
            /// Only the FieldId of each entry is used; Initialize looks the id up in the table.
            /// </summary>
            public IList<UniversalFieldHelper> indexFieldSpecificationList = new List<UniversalFieldHelper>();

            #endregion

            #region ctor/dtor

            public Specification()
            {
            }


            #endregion
        }
        #endregion

        #region private data members

        private TableTemplate tableTemplate;

        private int number;
        private string name;
        private IndexType type;
	    private IndexProperties	properties;
	    private IList<UniversalFieldHelper>	indexFieldList	= new List<UniversalFieldHelper>();

        #endregion

        #region ctor/dtor

        public Index()
        {
        }

        /// <summary>
        /// The tableTemplate must already hold every field the element refers to, otherwise
        /// construction throws.
        /// </summary>
        public Index(TableTemplate tableTemplate,
                     XmlNode domNode)
        {
            Initialize(tableTemplate, domNode);
        }

        #endregion

        #region private methods

        private void Initialize(TableTemplate tableTemplate,
                                XmlNode domNode)
        {
          
            this.tableTemplate = tableTemplate;

            var domElement = (XmlElement)domNode;

            // int.Parse throws FormatException if the id attribute is absent or not numeric.
            number = int.Parse(domElement.GetAttribute("id"));
            name = domElement.GetAttribute("name");
            // Type and properties are stored in the XML as enum descriptions and mapped back to
            // enum values here.
            type = (IndexType)BriroVio.Middleware.Misc.EnumDescription.GetValueByDescription(typeof(IndexType), domElement.GetAttribute("type"));
            properties = (IndexProperties)BriroVio.Middleware.Misc.EnumDescription.GetValueByDescription(typeof(IndexProperties), domElement.GetAttribute("property"));

            // Create a list of fields
            for (var node = domNode.FirstChild; node != null; node = node.NextSibling)
            {
                // Text, comment and whitespace nodes between field elements are skipped. Every
                // element child is treated as a field reference, whatever its name.
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                var element = (XmlElement)node;

                var fieldId = int.Parse(element.GetAttribute("id"));

                var field = this.tableTemplate.GetField(fieldId);
                // An id outside the table's field array, or one that falls on an empty slot,
                // yields null and aborts loading with the id in the message.
                if (field == null)
                {
                    throw new MiddlewareException(StatusCode.FailedPrerequisite,
                                                  "Failed to get the index field: " + fieldId + " from the table template\n");
                }
                this.indexFieldList.Add(field);
            }
 
        }

        #endregion

        public IList<UniversalFieldHelper> IndexFieldList
        {
            get { return indexFieldList; }
        }

        /// <summary>
        /// Copies the scalar values from the specification, then adds the table's entry for each
        /// listed field id, keeping the order of the list.
        /// </summary>
        internal void Initialize(TableTemplate tableTemplate,
                                 Index.Specification specification)
        {
            this.tableTemplate = tableTemplate;

            number = specification.number;
            name = specification.name;
            type = specification.type;
            properties = specification.properties;

	          // Create a list of fields
			foreach(var indexFieldSpecification in   specification.indexFieldSpecificationList)
            {
                var fieldHelper = this.tableTemplate.GetField(indexFieldSpecification.FieldId);
                indexFieldList.Add(fieldHelper);
            }
        }
    }
}
