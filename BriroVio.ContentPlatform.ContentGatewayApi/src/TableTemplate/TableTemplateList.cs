using System.Collections.Generic;
using System.IO;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate
{
    /// <summary>
    /// The table templates of a directory, with the universal field list that their fields come
    /// from.
    /// </summary>
    public class TableTemplateList
    {
        private readonly UniversalFieldList universalFieldList = new UniversalFieldList();
        private readonly IDictionary<int, TableTemplate> tableTemplateMap = new SortedDictionary<int, TableTemplate>();

        public UniversalFieldList UniversalFieldList
        {
            get { return universalFieldList; }
        }

        /// <summary>
        /// Loads a directory: its UniversalFieldList.xml, then the contributed field lists, then
        /// the table templates.
        /// </summary>
        public void Initialize(string directoryPath, bool shouldIgnoreDuplicateFields, bool shouldIgnoreDuplicateTables)
        {
            universalFieldList.InitializeList(Path.Combine(directoryPath, "UniversalFieldList.xml"), shouldIgnoreDuplicateFields);
            new ContributedUniversalFieldListDirectoryWalker(universalFieldList, shouldIgnoreDuplicateFields).Walk(directoryPath);
            new TableTemplateDirectoryWalker(this, shouldIgnoreDuplicateTables).Walk(directoryPath);
        }

        public TableTemplate GetTableTemplate(int id)
        {
            TableTemplate tableTemplate;
            tableTemplateMap.TryGetValue(id, out tableTemplate);
            return tableTemplate;
        }

        public IEnumerable<TableTemplate> TableTemplates
        {
            get { return tableTemplateMap.Values; }
        }

        /// <summary>
        /// A table that is already there is replaced only when asked; otherwise it is an error.
        /// </summary>
        public void InsertTableTemplate(TableTemplate tableTemplate, bool shouldReplace)
        {
            if (!shouldReplace && tableTemplateMap.ContainsKey(tableTemplate.Id))
            {
                throw new MiddlewareException(StatusCode.FailedPrerequisite, "Duplicate table: " + tableTemplate.Name);
            }
            tableTemplateMap[tableTemplate.Id] = tableTemplate;
        }
    }
}
