/*
 * Checks the library imports end to end against an in-process ServerFixture: families and groups
 * raised as events, view templates through ImportTemplate, and the version rule that picks a
 * download link. Each import test follows the same steps. It starts the server, sets the static
 * RevitInfo.versionNum to 2022 and wraps a fresh Document as the active project. It then fetches
 * the item list with Api.Fetch, takes the first non-premium entry and gets that entry's link from
 * Latest. The file each import leaves in res is deleted in a finally block, so a later run cannot
 * find it already there. Sharing the Revit collection keeps these tests from running in parallel
 * with the other classes in it, which also set static values such as RevitInfo.versionNum.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elletor.Tests
{
    /// <summary>
    /// "Importar famílias" (families and groups of the pane) and "Importar sistemas" (templates),
    /// from where the pane and the template window hand over, with the server stand-in in-process.
    /// </summary>
    [Collection("Revit")]
    public class LibraryTests
    {
        /// <summary>
        /// The Document becomes the Application's active document, so the imports reach it through
        /// the UIApplication and the placement test can read its ActiveUIDocument.
        /// </summary>
        private static UIApplication ProjectOpen(Document doc)
        {
            return new UIApplication(new Application { ActiveDocument = doc });
        }

        /// <summary>The file as the imports save it: in res\ beside the core assembly.</summary>
        private static string Res(string fileName)
        {
            // The folder comes from the assembly that defines ImportFamily, so it is the core's
            // folder rather than the test assembly's; the pieces are joined with a literal
            // backslash.
            return Path.GetDirectoryName(typeof(ImportFamily).Assembly.Location) + "\\res\\" + fileName;
        }

        /// <summary>The item's link as the pane and the window pick it.</summary>
        private static string Latest(JToken item)
        {
            // The JSON downloadLinks array becomes DownloadLink objects, and the choice among them
            // follows RevitInfo.versionNum, as the last test traces with numbers.
            return PublicMethods.GetLatestUriDownload(item["downloadLinks"].ToObject<List<DownloadLink>>());
        }

        [Fact]
        public async Task FamilyFromThePaneIsDownloadedIntoResLoadedAndOfferedForPlacement()
        {
            // Disposed at the end of the method, so the server lives for the whole test, finally
            // block included.
            using var fx = new ServerFixture();
            RevitInfo.versionNum = 2022;
            var doc = new Document();
            var uiapp = ProjectOpen(doc);
            // First throws if every family is premium; the comparison below expects the free one
            // to be Registro de gaveta.
            var family = (await Api.Fetch<JArray>("families")).First(f => !(bool)f["isPremium"]);
            string file = Res((string)family["fileName"] + ".rfa");
            try
            {
                // The event takes the file name first and the link second, the same shape the pane
                // passes.
                new ImportFamilyEvent().Raise(new List<string> { (string)family["fileName"], Latest(family) });

                // Comparing the saved file with the server's own copy shows the download wrote the
                // served content unchanged.
                Assert.Equal(File.ReadAllText(Path.Combine(fx.Server.DataFolder, "files", "families", "Registro de gaveta.rfa")), File.ReadAllText(file));
                var loaded = Assert.Single(doc.Elements.OfType<Family>());
                Assert.Equal("Registro de gaveta", loaded.Name);
                // Both types of the family are expected, in this order; the first, DN 25, is the
                // one offered for placement below.
                Assert.Equal(new[] { "DN 25", "DN 32" }, doc.Elements.OfType<FamilySymbol>().Where(s => s.Family == loaded).Select(s => s.Name));
                var placed = Assert.Single(uiapp.ActiveUIDocument.PlacementPrompts);
                Assert.Equal("DN 25", placed.Name);
                Assert.Same(loaded, placed.Family);
                Assert.True(placed.IsActive);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task GroupFromThePaneIsLoadedFromItsFileOnceUsingTheProjectsFamilies()
        {
            using var fx = new ServerFixture();
            RevitInfo.versionNum = 2022;
            var doc = new Document();
            // The project already holds this family and its DN 25 type, so the group's members
            // must bind to them instead of bringing in copies.
            var registro = new Family(doc, "Registro de gaveta");
            var dn25 = new FamilySymbol(doc, registro, "DN 25");
            var uiapp = ProjectOpen(doc);
            var kit = (await Api.Fetch<JArray>("groups")).First(g => !(bool)g["isPremium"]);
            string name = (string)kit["name"];
            try
            {
                // As FamilyPage.LoadGroups raises it: name, name again and the latest link.
                var args = new List<List<string>> { new List<string> { name, name, Latest(kit) } };
                new ImportGroupEvent().Raise(args);
                // The same arguments are raised a second time; the single Group asserted below
                // shows the second raise adds nothing.
                new ImportGroupEvent().Raise(args);

                Assert.True(File.Exists(Res(name + ".rvt")));
                var group = Assert.Single(doc.Elements.OfType<Group>());
                Assert.Equal("Kit cavalete", group.GroupType.Name);
                var members = group.GetMemberIds().Select(doc.GetElement).Cast<FamilyInstance>().ToList();
                Assert.Equal(new[] { "Registro de gaveta: DN 25", "Hidrômetro: 3/4\"", "Registro de gaveta: DN 25" },
                    members.Select(m => m.Symbol.FamilyName + ": " + m.Symbol.Name));
                // The members keep their positions from the group's file, one unit apart along X.
                Assert.Equal(new[] { 0.0, 1.0, 2.0 }, members.Select(m => ((LocationPoint)m.Location).Point.X));
                // Assert.Same proves the first member uses the project's own DN 25 object, not an
                // equal copy.
                Assert.Same(dn25, members[0].Symbol);
                Assert.Single(doc.Elements.OfType<Family>(), f => f.Name == "Registro de gaveta");
            }
            finally
            {
                File.Delete(Res(name + ".rvt"));
            }
        }

        [Fact]
        public async Task TemplateImportCopiesTheViewTemplateWithItsSettingsIntoTheProject()
        {
            using var fx = new ServerFixture();
            RevitInfo.versionNum = 2022;
            var doc = new Document();
            var uiapp = ProjectOpen(doc);
            var esgoto = (await Api.Fetch<JArray>("templates")).First(t => !(bool)t["isPremium"]);
            string file = Res((string)esgoto["template"] + ".rvt");
            try
            {
                // As TemplateWindow calls it for a checked template.
                ImportTemplate.ImportViewConfigTemplate(uiapp, Latest(esgoto), (string)esgoto["template"], (string)esgoto["itemName"]);

                var template = Assert.Single(doc.Elements.OfType<View>());
                Assert.True(template.IsTemplate);
                Assert.Equal("Esgoto", template.Name);
                // Scale, detail level, display style and discipline are all expected to come
                // across with the template.
                Assert.Equal(50, template.Scale);
                Assert.Equal(ViewDetailLevel.Fine, template.DetailLevel);
                Assert.Equal(DisplayStyle.HLR, template.DisplayStyle);
                Assert.Equal(ViewDiscipline.Plumbing, template.Discipline);

                // A template the file lacks, and a link that fails: nothing imported.
                ImportTemplate.ImportViewConfigTemplate(uiapp, Latest(esgoto), "Esgoto", "Água Quente");
                ImportTemplate.ImportViewConfigTemplate(uiapp, "", "Inexistente", "Esgoto");
                Assert.Single(doc.Elements.OfType<View>());
                // Only the project stays open, so the files opened for copying are closed again
                // even when the import finds nothing.
                Assert.Single(uiapp.Application.OpenDocuments);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LatestDownloadIsTheNewestVersionTheRunningRevitOpens()
        {
            var links = new List<DownloadLink>
            {
                new DownloadLink { version = 2021, urlDownload = "r2021" },
                new DownloadLink { version = 2023, urlDownload = "r2023" },
                new DownloadLink { version = 2022, urlDownload = "r2022" },
                new DownloadLink { version = 2020, urlDownload = "r2020" },
            };
            RevitInfo.versionNum = 2022;
            // 2022 is offered, so its link wins; the order of the list does not matter.
            Assert.Equal("r2022", PublicMethods.GetLatestUriDownload(links));
            RevitInfo.versionNum = 2025;
            // Nothing is offered for 2025, so the newest version below it, 2023, is chosen, even
            // though it sits second in the list.
            Assert.Equal("r2023", PublicMethods.GetLatestUriDownload(links));
            RevitInfo.versionNum = 2019;
            // Every offered version is above 2019, so no link is chosen and the result is the
            // empty string; a null list gives the same result.
            Assert.Equal("", PublicMethods.GetLatestUriDownload(links));
            Assert.Equal("", PublicMethods.GetLatestUriDownload(null));
        }
    }
}
