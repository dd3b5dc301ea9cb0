/*
 * Walks a directory, loads every XML file that IsTableTemplate accepts, and inserts each resulting
 * template into the shared TableTemplateList. That list's universal field list supplies the field
 * definitions. When duplicates are to be ignored, a template whose Id is already in the list is
 * discarded after parsing.
 */
using System;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FileSystem;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.XmlHelper;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate
{
	internal class TableTemplateDirectoryWalker : DirectoryWalker
	{
		#region Data members
		private TableTemplateList tableTemplateList;
		private bool shouldIgnoreDuplicateTables;
		#endregion

		#region Constructors/Destructors
		public TableTemplateDirectoryWalker(TableTemplateList tableTemplateList, bool shouldIgnoreDuplicateTables) :
			base()
		{
			this.tableTemplateList = tableTemplateList;
			this.shouldIgnoreDuplicateTables = shouldIgnoreDuplicateTables;
		}

        #endregion

		protected override void OnFile(string path, string basicFileName)
		{	
			int extensionPosition = basicFileName.LastIndexOf('.');
			// Only names ending in .xml pass this filter, and a file named UniversalFieldList.xml
			// in any directory is skipped.
			if ((basicFileName.EndsWith(global::System.IO.Path.DirectorySeparatorChar + "UniversalFieldList.xml")) /* Skip the global universal field list */     ||
				(-1 == extensionPosition)                                                                            ||   /* No extension */
				(".xml".Length != basicFileName.Length - extensionPosition)                                      ||   /* Not an .xml file */
				(!basicFileName.EndsWith(".xml")) )                                                                       /* Too weak of a check */
			{
				return;
			}

			string fileName = basicFileName;
			if (!TableTemplate.IsTableTemplate(fileName))
			{
				return;
			}

            LoggerHelper.TraceInformation("Parsing Table Template file '" + basicFileName + "'");

			var tableTemplate = new TableTemplate();
			// The template must be fully parsed before the duplicate test, because its Id comes
			// from the number and version attributes. Parse errors propagate out of OnFile.
			tableTemplate.Initialize(tableTemplateList.UniversalFieldList, fileName);

            if (shouldIgnoreDuplicateTables &&
				(tableTemplateList.GetTableTemplate(tableTemplate.Id) != null))
			{
				return;
			}

			// Reached for every new id, and for every file when duplicates are not being ignored.
			tableTemplateList.InsertTableTemplate(tableTemplate, false);
		}
	}
}
