/*
 * Models one table template. Its parts are an id that packs the table number and version into 16
 * bits, a name, a code identifier, a type, a latest-version flag, a field array indexed directly
 * by field id, and up to 100 indexes. A template is filled either from a Specification or from an
 * XML file that must pass DTD validation and have a MelvilixTable root. In both cases fields are
 * placed before indexes, because each Index resolves its fields through GetField. IsTableTemplate
 * is a static pre-check on a file, and the Id built here is what the directory walker uses to
 * detect duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.XmlHelper;
using System.Text.RegularExpressions;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate
{
    public class TableTemplate
    {
        #region public data members

        /// <summary>
        /// Consumers of this API would use this object to hold the specification
        /// of a table, used to initialize a table using the Table object
        /// </summary>
        public class Specification
        {
            #region internal data members
            /// <summary>
            /// Copied as-is into the template's id, so Number and Version are decoded from it.
            /// Build it with GetId.
            /// </summary>
            public int id;
            public string name;
            public string codeIdentifier;
            public bool isLatestVersion;
            public int number;
            public int version;
            public TableTypes type;
            /// <summary>
            /// Each entry is stored in the template's field array at its FieldId, so a later entry
            /// with the same id replaces an earlier one.
            /// </summary>
            public IList<UniversalFieldHelper> fieldSpecificationList = new List<UniversalFieldHelper>();
            public IList<Index.Specification> indexSpecificationList = new List<Index.Specification>();
            #endregion

            public Specification(int id,
                string name,
                string codeIdentifier,
                TableTypes type,
                bool isLatestVersion, 
                IList<UniversalFieldHelper> fieldSpecificationList, 
                IList<Index.Specification> indexSpecificationList
                )
            {
                this.id = id;
                this.name = name;
                this.codeIdentifier = codeIdentifier;
                this.type = type;
                this.isLatestVersion = isLatestVersion;
                this.fieldSpecificationList = fieldSpecificationList;
                this.indexSpecificationList = indexSpecificationList;
            }
        }

        #endregion

        #region private static data members

        public static Specification[] g_getTableTemplateSpecificationList = new Specification[]
        {

        };

        #endregion

        #region private data members

        /// <summary>
        /// Count of indexes added so far and the next free slot in indexList. GetIndex accepts only
        /// numbers below it.
        /// </summary>
        private int indexListIndex = 0;
        /// <summary>
        /// Fixed capacity of 100 indexes; storing a 101st throws IndexOutOfRangeException.
        /// </summary>
        private Index[] indexList = new Index[100];
        /// <summary>
        /// Indexed by field id, so its length is the largest id seen plus one, and unused slots are
        /// null. The array only grows, and entries from earlier loads are kept.
        /// </summary>
        private UniversalFieldHelper[] fieldArray = new UniversalFieldHelper[] { };

        private int id = 0;
        private string name;

        public string codeIdentifier;

        public bool isLatestVersion = false;
        public TableTypes type = TableTypes.TableTypeRealtime;
        #endregion

        #region private static data members

        /// <summary>
        /// The 16-bit id layout, counted from the most significant bit, is 1 reserved bit, then 2
        /// version bits, then 13 number bits. The shifts work out to 13 for the version and 0 for
        /// the number, with masks 0x3 and 0x1FFF.
        /// </summary>
        static private int TableIdReservedBitOffset = 0;
        static private int TableIdReservedBitLength = 1;
        static private int TableIdVersionOffset = TableIdReservedBitOffset + TableIdReservedBitLength;
        static private int TableIdVersionLength = 2;
        static private int TableIdNumberOffset = TableIdVersionOffset + TableIdVersionLength;
        static private int TableIdNumberLength = 13;
        static private int TableIdNumberBitMask = ((1 << TableIdNumberLength) - 1);
        static private int TableIdNumberBitShift = (16 - (TableIdNumberOffset + TableIdNumberLength));
        static private int TableIdVersionBitMask = ((1 << TableIdVersionLength) - 1);
        static private int TableIdVersionBitShift = (16 - (TableIdVersionOffset + TableIdVersionLength));
        #endregion

        #region ctor/dtor

        public TableTemplate(UniversalFieldList universalFieldList, Specification specification)
        {
            Initialize(universalFieldList, specification);
        }


        public TableTemplate()
        {
          
        }

        #endregion

        #region public methods

        public override string ToString()
        {
            return ToString(false, false, false, false, false);
        }

        /// <summary>
        /// Two header lines whose columns line up with the row format written by ToString.
        /// </summary>
        public static string GetUiHeading()
        {
            return
                "Num   Vr Name                                     Type Late InitMax Grow    Purge Reset     Cache\n" +
                "                                                       Ver  Recs    Recs    Days  Type      Size(k)\n";
        }

        public string ToString(bool shouldDisplayFields,
                               bool shouldDisplayIndices,
                               bool shouldDisplayRules,
                               bool shouldDisplayCopyOnReset,
                               bool shouldDisplayUndefineOnReset)
        {
            var stringBuffer = new StringBuilder();

            // Fixed-width columns: number, version, name padded to 40, type description, latest
            // version as Yes or No, then five columns filled with NA.
            string format = "{0,4} {1,3} {2,-40} {3,-4} {4,-4} {5,-7} {6,-7} {7,-5} {8,-9} {9,-7}" + "\n";

            stringBuffer.Append(string.Format(format,
                                              this.Number,
                                              this.Version,
                                              name,
                                              EnumDescription.GetDescription(this.type),
                                              this.isLatestVersion? "Yes" : "No",
                                              "NA",
                                              "NA",
                                              "NA",
                                              "NA",
                                              "NA"));

            return stringBuffer.ToString();
        }

        /// <summary>
        /// Decoded from bits 13 and 14 of Id, so it ranges from 0 to 3.
        /// </summary>
        public int Version
        {
            get { return GetVersion(Id); }
        }

        /// <summary>
        /// Decoded from the low 13 bits of Id, so it ranges from 0 to 8191.
        /// </summary>
        public int Number
        {
            get { return GetNumber(Id); }
        }

        /// <summary>
        /// Clear resets only the scalar attributes, so the field array and index list keep any
        /// earlier contents and a second initialization adds to them. The field array is grown to
        /// fit the largest FieldId and then filled. The indexes are built last, because
        /// Index.Initialize looks fields up through GetField.
        /// </summary>
        private void Initialize(UniversalFieldList universalFieldList, Specification specification)
        {
            Clear();

            id = specification.id;
            name = specification.name;
            this.codeIdentifier = specification.codeIdentifier;
            type = specification.type;
            isLatestVersion = specification.isLatestVersion;

            // Example: field ids 3, 7 and 5 give a maximum of 7 and an array of length 8, leaving
            // slots 0 to 2, 4 and 6 null.
            var fieldMaximumId = 0;
            foreach (var fieldSpecification in specification.fieldSpecificationList)
            {
                fieldMaximumId = Math.Max(fieldSpecification.FieldId,
                                          fieldMaximumId);
            }

	        // Initialize field array with the maximum field id in the specification
            if (this.fieldArray.Length < (fieldMaximumId + 1))
            {
                var tempFieldArray = new UniversalFieldHelper[fieldMaximumId + 1];

                Array.Copy(this.fieldArray, tempFieldArray, this.fieldArray.Length);
                this.fieldArray = tempFieldArray;
            }

		
            // Initialize the full table from universal field list
            foreach(var fieldSpecification in specification.fieldSpecificationList)
            {
                fieldArray[fieldSpecification.FieldId] = fieldSpecification;
            }

			// Allocate indexes
            foreach(var indexSpecification in specification.indexSpecificationList)
            {
                var index = new Index();
                index.Initialize(this, indexSpecification);

                // Each index takes the next slot, and that position becomes its number for
                // GetIndex.
                this.indexList[indexListIndex++] = index;
            }
        }

        /// <summary>
        /// Loads the template from an XML file through a DTD-validating reader. Validation messages
        /// are gathered and reported together in one FailedPrerequisite exception after loading.
        /// Root attributes are read first, then child FieldSet and IndexSet elements are processed
        /// in document order, so a FieldSet must come before any IndexSet that refers to its
        /// fields.
        /// </summary>
        public void Initialize(UniversalFieldList universalFieldList, string xmlFileName)
        {
            try
            {
                var errors = new StringBuilder();

                // Gathers each validation message so that all of them can be reported at once
                // after the document has loaded.
                ValidationEventHandler validationEventHandler = delegate(object sender, ValidationEventArgs args)
                                                                {
                                                                    errors.Append(args.Message);
                                                                }; 

                // Check the doctype to make sure it is for a table template import
                var reader = new XmlTextReader(xmlFileName);
                // The DTD named in the DOCTYPE is read from beside the file.
                reader.XmlResolver = new XmlUrlResolver();
                var settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.DTD;
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.ValidationEventHandler += validationEventHandler;
                XmlReader val = XmlReader.Create(reader, settings);

                var document = new XmlDocument();
                // Disposing the underlying text reader closes the file once the document has
                // loaded.
                using (reader)
                {
                    document.Load(val);
                }

                // Validation messages are checked only after the whole document has loaded, and
                // they are joined without separators.
                if (errors.Length != 0)
                {
                    throw new MiddlewareException(StatusCode.FailedPrerequisite, errors.ToString());
                }

                // The root element must be MelvilixTable.
                if ("MelvilixTable" != document.DocumentElement.Name)
                {
                    throw new MiddlewareException(StatusCode.FailedPrerequisite, 
                                                  "Unable to initialize TableTemplate, invalid name: " + document.DocumentElement.Name);
                }

                var domNode = document.DocumentElement;
                // Root attributes set the id, name, code identifier, type and latest flag before
                // any child element is read.
                InitializeAttributes(domNode);

                // Create a list of fields
                for (var node = domNode.FirstChild; node != null; node = node.NextSibling)
                {
                    if (node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    var domElement = (XmlElement)node;

                    // Children with other names are ignored. If there are several FieldSet or
                    // IndexSet elements, each is processed in turn and adds to what is already
                    // loaded.
                    if ("FieldSet" == node.Name)
                    {
                        InitializeFieldList(universalFieldList,
                                            node);
                    }
                    else if ("IndexSet" == node.Name)
                    {
                        InitializeIndexList(node);
                    }
                }

            }
            catch (XmlException e)
            {
                // Only XmlException is converted here. The MiddlewareException from the checks
                // above and a FormatException from int.Parse pass through unchanged.
                throw new MiddlewareException(StatusCode.FailedPrerequisite, 
                                              e.Message);
            }
        }

        private void InitializeAttributes(XmlNode domNode)
        {
            var domElement = (XmlElement)domNode;

            // Table number is 4 digits
            int	tableNumber = int.Parse(domElement.GetAttribute("number"));

            int	tableVersion = int.Parse(domElement.GetAttribute("version"));

            // Example: number 1234 and version 2 give (1234 << 0) | (2 << 13) = 1234 + 16384 =
            // 17618, from which Number returns 1234 and Version returns 2. A number above 8191 or
            // a version above 3 would spill into the neighbouring bits and would not decode back.
            this.id = GetId(tableNumber, tableVersion);

            name = domElement.GetAttribute("name");
            codeIdentifier = domElement.GetAttribute("codeIdentifier");
            // A missing or empty codeIdentifier attribute is replaced by one made from the name
            // with the TABLE_NO_ prefix.
            if (codeIdentifier.Length == 0)
            {
                codeIdentifier = XercesHelper.MakeCodeIdentifier("TABLE_NO_", name);
            }

            // The type attribute holds an enum description, which is mapped back to a TableTypes
            // value.
            this.type = (TableTypes)EnumDescription.GetValueByDescription(typeof(TableTypes), domElement.GetAttribute("type"));
		
			string isLatestVersionString = domElement.GetAttribute("isLatestVersion");
			// A missing attribute means the table is the latest version. Otherwise bool.Parse
			// accepts true or false in any letter case and throws FormatException for anything
			// else.
			if (isLatestVersionString.Length == 0)
			{
				isLatestVersion = true;
			}
			else
			{
				isLatestVersion = bool.Parse(isLatestVersionString);
			}
       }

        /// <summary>
        /// Each field element supplies an id and a size. The name, code identifier, description and
        /// type come from the universal field list entry with that id, and a new helper combines
        /// them with the table's size.
        /// </summary>
        private void InitializeFieldList(UniversalFieldList universalFieldList, XmlNode domNode)
        {
		    // Keyed by field id, so if an id repeats within one FieldSet, the last element's size
		    // wins.
		    IDictionary<int, UniversalFieldHelper> fieldMap = new Dictionary<int, UniversalFieldHelper>();

			// Create a list of fields
            for (var node = domNode.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                var domElement = (XmlElement)node;

                int fieldId = int.Parse(domElement.GetAttribute("id"));
                int fieldSize = int.Parse(domElement.GetAttribute("size"));

                // Make sure we actually have this field id.
                var field = universalFieldList.GetUniversalField(fieldId);
                // An id absent from the universal field list aborts the whole load.
                if (field == null)
                {
                    throw new MiddlewareException(StatusCode.FailedPrerequisite, 
                                                  "Failed to get field id: " + fieldId + " from the universal field list");
                }
                else
                {
                    // Create a universal field helper object
                    var universalFieldHelper = new UniversalFieldHelper(field.FieldId,
                                                                        field.Name,
                                                                        field.CodeIdentifier,
                                                                        field.Description,
                                                                        field.Type,
                                                                        fieldSize);

                    // Insert the field into the map
                    fieldMap[fieldId] = universalFieldHelper;
                }
            }

            // These are the same grow-then-fill steps as the specification path: widen the array
            // to the largest id plus one, copy existing entries over, then store each helper at
            // its id.
            var fieldMaximumId = 0;
            foreach (var universalFieldHelper in fieldMap.Values)
            {
                fieldMaximumId = Math.Max(universalFieldHelper.FieldId, fieldMaximumId);
            }

	        // Initialize field array with the maximum field id in the specification
            if (this.fieldArray.Length < (fieldMaximumId + 1))
            {
                var tempFieldArray = new UniversalFieldHelper[fieldMaximumId + 1];
                Array.Copy(fieldArray, 
                           tempFieldArray, 
                           this.fieldArray.Length);

                this.fieldArray = tempFieldArray;
            }

	        foreach (var universalFieldHelper in fieldMap.Values)
            {
	            fieldArray[universalFieldHelper.FieldId] = universalFieldHelper;
            }
        }

        /// <summary>
        /// Each element child becomes an Index built from that element. It takes the next slot of
        /// indexList and relies on the fields loaded so far.
        /// </summary>
        private void InitializeIndexList(XmlNode domNode)
        {
		    // Create a list of indecies
            for (var node = domNode.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                var domElement = (XmlElement)node;

                this.indexList[indexListIndex++] = new Index(this, 
                                                             node);
			}
        }

        /// <summary>
        /// Returns true only for a file that references XmlMelvilixTable.dtd, passes DTD validation
        /// and has a MelvilixTable root. All other cases, including any error, return false.
        /// </summary>
        public static bool IsTableTemplate(string xmlFileName)
        {
            // Check the doctype to make sure it is for a table template import
            try
            {
                // The first pass scans text lines for the first one containing DOCTYPE. If that
                // line also names a .dtd, the answer is decided there: true for
                // XmlMelvilixTable.dtd and false for any other, with no further check. A DOCTYPE
                // line without .dtd, or no DOCTYPE line at all, falls through to the full
                // validating parse below.
                using (FileStream fro = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read))
                {
                    using(var sr = new StreamReader(fro, Encoding.ASCII))
                    {
                        var line = sr.ReadLine();
                        while(line != null)
                        {
                            {
                                // Each pattern is effectively a case-sensitive substring test, so
                                // a line with doctype in lower case does not match.
                                if(new Regex(".*DOCTYPE.*").Match(line).Success)
                                {
                                    if(new Regex(".*\\.dtd.*").Match(line).Success)
                                    {
                                        if(new Regex(".*XmlMelvilixTable\\.dtd.*").Match(line).Success)
                                        {
                                            return(true);
                                        }
                                        else
                                        {
                                            return(false);
                                        }
                                    }
                                    // A DOCTYPE line without a .dtd ends the scan and moves on to
                                    // the validating parse.
                                    break;
                                }
                                line = sr.ReadLine();
                            }           
                        }
                    }
                }
            }
            catch(IOException)
            {
                // An IOException while opening or reading, such as a missing file, counts as not a
                // table template.
                return false;
            }

            // The second pass repeats the loading checks of Initialize: DTD validation and the
            // MelvilixTable root. Any exception, including the MiddlewareException raised for
            // validation messages, is turned into false.
            try
            {
                var errors = new StringBuilder();

                ValidationEventHandler validationEventHandler = delegate(object sender, ValidationEventArgs args)
                                                                {
                                                                    errors.Append(args.Message);
                                                                };

                // Check the doctype to make sure it is for a table template import
                var reader = new XmlTextReader(xmlFileName);
                // The DTD named in the DOCTYPE is read from beside the file.
                reader.XmlResolver = new XmlUrlResolver();
                var settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.DTD;
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.ValidationEventHandler += validationEventHandler;
                XmlReader val = XmlReader.Create(reader, settings);

                var document = new XmlDocument();
                using (reader)
                {
                    document.Load(val);
                }

                if (errors.Length != 0)
                {
                    throw new MiddlewareException(StatusCode.FailedPrerequisite, errors.ToString());
                }

                if ("MelvilixTable" != document.DocumentElement.Name)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the id, name, code identifier and type, and sets isLatestVersion to true, unlike
        /// the field initializer's false.
        /// </summary>
        private void Clear()
        {
            id = 0;
            name = "";
            codeIdentifier = "";

            type = TableTypes.TableTypeRealtime;
            isLatestVersion = true;
        }


        /// <summary>
        /// Returns null both for ids outside the array and for empty slots inside it, for example
        /// id 4 when only ids 3 and 7 were loaded.
        /// </summary>
        public UniversalFieldHelper GetField(int fieldId)
        {
            if (fieldId < 0 || fieldId >= fieldArray.Length)
            {
                return null;
            }
            return fieldArray[fieldId];
        }

        public int Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Index numbers are positions in the order the indexes were added, starting at 0.
        /// </summary>
        public Index GetIndex(short indexNumber)
        {
            if (indexNumber >= indexListIndex)
            {
                throw new MiddlewareException(StatusCode.InvalidArguments);
            }

            return indexList[indexNumber];
        }

        /// <summary>
        /// Packs the number into the low 13 bits and the version into bits 13 and 14. For example,
        /// GetId(10, 1) = 10 | 8192 = 8202.
        /// </summary>
        public static int GetId(int number,
                                int version)
        {
            return (number << TableIdNumberBitShift) | (version << TableIdVersionBitShift);
        }

        private int GetNumber(int id)
        {
            return ((id >> TableIdNumberBitShift) & TableIdNumberBitMask);
        }

        private int GetVersion(int id)
        {
            return ((id >> TableIdVersionBitShift) & TableIdVersionBitMask);
        }

        /// <summary>
        /// Can be changed at any time, and ToString reports it as Yes or No.
        /// </summary>
        public bool LatestVersion
        {
            get { return isLatestVersion; }
            set { isLatestVersion = value; }
        }
        #endregion

  
    }
}
