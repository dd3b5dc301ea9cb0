/*
 * Tests loading of table template XML files into a TableTemplateList. Each test gets its own
 * temporary folder holding copies of the project's shipped templates, and can add a bad or
 * duplicate file to it through Template before calling Initialize. Field, index, identifier and
 * version flags are checked against the shipped files, and rejected templates are checked for a
 * FailedPrerequisite status or a message naming the bad field id.
 */
using System;
using System.IO;
using System.Linq;
using BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using Xunit;

namespace BriroVio.Tests
{
    public class TableTemplateTests : IDisposable
    {
        /// <summary>
        /// Climbs five folders up from the test output folder to reach the template folder inside
        /// the gateway project.
        /// </summary>
        private static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "../../../../../BriroVio.ContentPlatform.ContentGatewayApi/TableTemplates");
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh, uniquely named
        /// folder under the system temp path.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public TableTemplateTests()
        {
            Directory.CreateDirectory(directory);
            // Copies the shipped templates first, so every test starts from the same two valid
            // tables plus whatever it adds.
            foreach (string file in Directory.GetFiles(Shipped))
            {
                File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            // Deletes recursively, because the folder still holds the copied templates and any
            // file a test wrote.
            Directory.Delete(directory, true);
        }

        private void Template(string fileName, string body, bool withDocType = true)
        {
            // Always writes the XML declaration; the DOCTYPE line is optional so a test can
            // produce a file that is not recognised as a template.
            File.WriteAllText(Path.Combine(directory, fileName), "<?xml version=\"1.0\"?>\n"
                + (withDocType ? "<!DOCTYPE MelvilixTable SYSTEM \"XmlMelvilixTable.dtd\">\n" : "") + body);
        }

        [Fact]
        public void LoadsTemplatesWithFieldsAndIndexes()
        {
            TableTemplateList list = new TableTemplateList();
            // Reads the project folder itself rather than the copy, so exactly the two shipped
            // tables are expected.
            list.Initialize(Shipped, false, false);
            Assert.Equal(new[] { "Equities", "Options" }, list.TableTemplates.Select(t => t.Name).OrderBy(n => n));

            TableTemplate equities = list.GetTableTemplate(TableTemplate.GetId(1, 1));
            Assert.Equal("Symbol", equities.GetField(456).Name);
            Assert.Equal((short)FieldTypeEnum.FieldTypeUInt, equities.GetField(1).Type);
            Assert.Equal(64, equities.GetField(311).MaxLength);
            Assert.Equal("Symbol", equities.GetIndex(0).IndexFieldList.Single().Name);
            Assert.True(equities.LatestVersion);

            TableTemplate options = list.GetTableTemplate(TableTemplate.GetId(2, 1));
            Assert.Equal("StrikePrice", options.GetField(2000).Name);
            Assert.Equal("TBL_OPTIONS", options.codeIdentifier);
            Assert.False(options.LatestVersion);
            Assert.Equal("StrikePrice", options.GetIndex(1).IndexFieldList.Single().Name);
        }

        [Fact]
        public void DuplicateTableSkippedWhenAsked()
        {
            // Reuses number 1 and version 1 from the shipped Equities table, so the folder now
            // holds two templates with the same identity.
            Template("EquitiesAgain.xml", "<MelvilixTable number=\"1\" version=\"1\" name=\"Equities\" type=\"Realtime\"><FieldSet><Field id=\"456\" size=\"16\" /></FieldSet></MelvilixTable>");
            TableTemplateList list = new TableTemplateList();
            // With the third argument true the duplicate is skipped and the count stays at the two
            // shipped tables; the next line shows that false makes it fail.
            list.Initialize(directory, false, true);
            Assert.Equal(2, list.TableTemplates.Count());
            Assert.Equal(StatusCode.FailedPrerequisite, Assert.Throws<MiddlewareException>(() => new TableTemplateList().Initialize(directory, false, false)).StatusCode);
        }

        [Fact]
        public void TemplateErrors()
        {
            Template("NoSize.xml", "<MelvilixTable number=\"3\" version=\"1\" name=\"Bad\" type=\"Realtime\"><FieldSet><Field id=\"456\" /></FieldSet></MelvilixTable>");
            Assert.Equal(StatusCode.FailedPrerequisite, Assert.Throws<MiddlewareException>(() => new TableTemplateList().Initialize(directory, false, false)).StatusCode);
            // Each bad file is deleted before the next case, so the next Initialize fails only on
            // the file that case just added.
            File.Delete(Path.Combine(directory, "NoSize.xml"));

            Template("UnknownField.xml", "<MelvilixTable number=\"4\" version=\"1\" name=\"Bad\" type=\"Realtime\"><FieldSet><Field id=\"999\" size=\"4\" /></FieldSet></MelvilixTable>");
            MiddlewareException unknown = Assert.Throws<MiddlewareException>(() => new TableTemplateList().Initialize(directory, false, false));
            Assert.Contains("999", unknown.Message);
            File.Delete(Path.Combine(directory, "UnknownField.xml"));

            Template("NoDocType.xml", "<MelvilixTable number=\"5\" version=\"1\" name=\"Plain\" type=\"Realtime\"><FieldSet><Field id=\"456\" size=\"4\" /></FieldSet></MelvilixTable>", false);
            // Without the DOCTYPE the file is not taken as a template, so Initialize below loads
            // without error and only the shipped tables are present.
            Assert.False(TableTemplate.IsTableTemplate(Path.Combine(directory, "NoDocType.xml")));
            TableTemplateList list = new TableTemplateList();
            list.Initialize(directory, false, false);
            Assert.Null(list.GetTableTemplate(TableTemplate.GetId(5, 1)));
        }
    }
}
