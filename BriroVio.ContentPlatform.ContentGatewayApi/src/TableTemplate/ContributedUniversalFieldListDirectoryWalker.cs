/*
 * Walks a directory and, for each XML file the universal field list recognizes as a contributed
 * list, loads that file's fields into the list. OnFile first applies the name filter, then
 * IsContributedUniversalFieldList decides whether the file applies. Only then does InitializeList
 * read it, passing on whether duplicate fields should be ignored.
 */
using System;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FileSystem;
using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate
{
	internal class ContributedUniversalFieldListDirectoryWalker : DirectoryWalker
	{
		#region Data members
		private UniversalFieldList universalFieldList;
		private bool shouldIgnoreDuplicateFields;
		#endregion

		#region Constructors/Destructors
		public ContributedUniversalFieldListDirectoryWalker(UniversalFieldList universalFieldList, bool shouldIgnoreDuplicateFields) :
			base()
		{
			this.universalFieldList = universalFieldList;
			this.shouldIgnoreDuplicateFields = shouldIgnoreDuplicateFields;
		}
		#endregion

		protected override void OnFile(string path, string basicFileName)
		{
			int extensionPosition = basicFileName.LastIndexOf('.');
			// The separator is part of the suffix, so only a file named exactly
			// UniversalFieldList.xml inside a directory is skipped, while MyUniversalFieldList.xml
			// continues. The length test requires the last dot to begin a four-character
			// extension: 'a.xml' has length 5 and its dot at 1, giving 4.
			if ((basicFileName.EndsWith(global::System.IO.Path.DirectorySeparatorChar + "UniversalFieldList.xml")) /* Skip the global universal field list */     ||
				(-1 == extensionPosition)                                                                            ||   /* No extension */
				(".xml".Length != basicFileName.Length - extensionPosition)                                      ||   /* Not an .xml file */
				(!basicFileName.EndsWith(".xml")) )                                                                       /* Too weak of a check */
			{
				return;
			}

			string fileName = basicFileName;
			if (!universalFieldList.IsContributedUniversalFieldList(fileName))
			{
				return;
			}

			LoggerHelper.TraceInformation("Parsing Contributed Field List file '" + basicFileName + "'");

			try
			{
				universalFieldList.InitializeList(fileName, shouldIgnoreDuplicateFields);
			}
			catch (Exception e)
			{
                // Any failure while loading is rethrown as a FailedPrerequisite
                // MiddlewareException that carries only the original message text.
                throw new MiddlewareException(StatusCode.FailedPrerequisite, e.Message);
			}
		}
	}
}
