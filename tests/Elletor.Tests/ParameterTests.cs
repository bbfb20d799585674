/*
 * Checks UnifyParameters, which fills a target parameter on each part with the first non-empty
 * value among the source parameters, in the order chosen. It also checks the download and
 * extraction of the schedule images archive. The unify test runs twice on one document, to see the
 * new source order take effect and the binding stay single. It then runs once on a document whose
 * Application has no shared parameter file set. The image test points the global downloadsUrl at a
 * ServerFixture and restores the setting afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using elletor.core;
using elletor.core.Properties;
using Xunit;

namespace Elletor.Tests
{
    [Collection("Revit")]
    public class ParameterTests
    {
        [Fact]
        public void UnifyCopiesTheFirstFilledSourceInTheOrderChosen()
        {
            // The first document's shared parameter file: a new temporary file that the target
            // parameter is later expected to appear in.
            string sharedFile = Path.GetTempFileName();
            // The path where the add-in's own shared parameter file is expected when Revit has
            // none set; the finally block deletes it.
            string ownSharedFile = Path.Combine(Path.GetDirectoryName(typeof(UnifyParameters).Assembly.Location), "res", "ElleTorParameters.txt");
            try
            {
                var doc = new Document("", new Application { SharedParametersFilename = sharedFile });
                // The type carries Código T-9, which instances without a Código of their own fall
                // back to.
                var symbol = new FamilySymbol(doc, new Family(doc, "Joelho"), "25 mm") { Category = Category.GetCategory(doc, BuiltInCategory.OST_PipeFitting) };
                symbol.AddParameter("Código", "T-9");
                var noCode = new FamilyInstance(doc, symbol);
                // An empty instance Código is expected to be passed over for Descrição, giving
                // Joelho 90 rather than the type's T-9.
                noCode.AddParameter("Código", "");
                noCode.AddParameter("Descrição", "Joelho 90");
                var coded = new FamilyInstance(doc, symbol);
                coded.AddParameter("Código", "C-01");
                coded.AddParameter("Descrição", "Tê");
                var typeCoded = new FamilyInstance(doc, symbol);
                var numbered = new FamilyInstance(doc, symbol);
                // An integer source value is expected to come out as the text 7.
                numbered.AddParameter("Código", 7);

                var dataContext = new UnifyParametersDataContext
                {
                    Document = doc,
                    ParamName = "Código unificado",
                    AvailableParameters = new List<string> { "Código", "Descrição" },
                    SortedParameters = new ObservableCollection<string> { "Código", "Descrição" }
                };
                UnifyParameters.Execute(dataContext);

                string Unified(Element e) => e.LookupParameter("Código unificado").AsString();
                Assert.Equal("Joelho 90", Unified(noCode));
                Assert.Equal("C-01", Unified(coded));
                Assert.Equal("T-9", Unified(typeCoded));
                Assert.Equal("7", Unified(numbered));
                Assert.Contains("Código unificado", File.ReadAllText(sharedFile));

                // Descrição now leads, so coded gives Tê; typeCoded, with no Descrição, still
                // falls back to T-9.
                dataContext.MoveUp("Descrição");
                UnifyParameters.Execute(dataContext);

                Assert.Equal("Tê", Unified(coded));
                Assert.Equal("T-9", Unified(typeCoded));
                // Running a second time keeps a single parameter binding instead of adding
                // another.
                Assert.Equal(1, doc.ParameterBindings.Size);

                // A Revit with no shared parameter file set gets the add-in's own, in its res folder.
                var fresh = new Document("", new Application());
                var part = new FamilyInstance(fresh, new FamilySymbol(fresh, new Family(fresh, "Tê"), "25 mm") { Category = Category.GetCategory(fresh, BuiltInCategory.OST_PipeFitting) });
                part.AddParameter("Código", "C-02");
                // Only the document, the target name and the source order are given here.
                UnifyParameters.Execute(new UnifyParametersDataContext { Document = fresh, ParamName = "Código unificado", SortedParameters = new ObservableCollection<string> { "Código" } });

                Assert.Equal("C-02", Unified(part));
                Assert.Contains("Código unificado", File.ReadAllText(ownSharedFile));
            }
            finally
            {
                File.Delete(sharedFile);
                File.Delete(ownSharedFile);
            }
        }

        [Fact]
        public void ImagesForSchedulesComeFromTheDownloadsHostNamedInCodePage850()
        {
            using var fx = new ServerFixture();
            // downloadsUrl is a global setting, so it is saved here and restored in finally.
            string previous = Settings.Default.downloadsUrl;
            string folder = Path.Combine(Path.GetTempPath(), "elletor-img-" + Guid.NewGuid().ToString("N"));
            try
            {
                Settings.Default.downloadsUrl = fx.Server.BaseUrl + "files/";
                string zip = Path.Combine(folder, "img_conn.zip");

                Assert.True(Api.DownloadFile(Settings.Default.downloadsUrl + "img_inserir_imagens/img_conn.zip", zip));
                // Entry names are decoded with code page 850, so names such as joelho_90° and tê
                // come out as listed below.
                ZipFile.ExtractToDirectory(zip, Path.Combine(folder, "img_conn"), Encoding.GetEncoding(850));

                // An ordinal sort gives a fixed order, whatever order the file system returns.
                Assert.Equal(new[] { "joelho_90°.png", "registro_de_gaveta.png", "tê.png" },
                    Directory.GetFiles(Path.Combine(folder, "img_conn")).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
            }
            finally
            {
                Settings.Default.downloadsUrl = previous;
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
