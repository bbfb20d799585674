/*
 * Checks the report output. ReportData.GetElementsInProject groups a hand-built model's sheets,
 * pipes, fittings, fixtures and pumps. ExportarRelatorio's private writers are then invoked
 * through reflection to fill the memorial Word template, which is saved, reopened with NPOI and
 * checked table by table and paragraph by paragraph. A second test calls the quantity-table and
 * element writers on their own with odd input. The third test exports two schedules to an Excel
 * workbook through ExportExcelMethods and reads the cells back. Temporary files get unique names
 * and are deleted in finally blocks.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using elletor.core;
using elletor.core.Relatorios;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Document = Autodesk.Revit.DB.Document;
using Xunit;

namespace Elletor.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without hyphens, so parallel runs never share a
        /// file name.
        /// </summary>
        private static string TempFile(string extension) =>
            Path.Combine(Path.GetTempPath(), "elletor-report-" + System.Guid.NewGuid().ToString("N") + extension);

        /// <summary>
        /// The Word template and the recommendations text are read from the folder next to the core
        /// assembly.
        /// </summary>
        private static readonly string CoreFolder = Path.GetDirectoryName(typeof(ReportData).Assembly.Location);

        /// <summary>
        /// Place reuses an existing family of that name and its first symbol, so repeated calls
        /// share one symbol. The category is set only when the family is new, and type parameters
        /// are added to the shared symbol on every call.
        /// </summary>
        private static FamilyInstance Place(Document doc, BuiltInCategory category, string familyName, params (string name, string value)[] typeParameters)
        {
            var family = doc.Elements.OfType<Family>().FirstOrDefault(f => f.Name == familyName)
                ?? new Family(doc, familyName) { FamilyCategory = Category.GetCategory(doc, category) };
            var symbol = doc.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Family == family) ?? new FamilySymbol(doc, family, "Padrão");
            foreach (var (name, value) in typeParameters) symbol.AddParameter(name, value);
            return new FamilyInstance(doc, symbol);
        }

        /// <summary>Runs one of ExportarRelatorio's writers (private, below its Execute) with all its arguments.</summary>
        private static void Write(string writer, params object[] args)
        {
            // A fresh command instance is made per call, with non-public constructors allowed. An
            // exception thrown by a writer reaches the test wrapped in TargetInvocationException.
            var command = typeof(ReportData).Assembly.GetType("elletor.core.ExportarRelatorio");
            command.GetMethod(writer, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(System.Activator.CreateInstance(command, true), args);
        }

        /// <summary>
        /// Turns a table into rows of cell text so whole tables can be compared at once.
        /// </summary>
        private static string[][] Cells(XWPFTable table) =>
            table.Rows.Select(r => r.GetTableCells().Select(c => c.GetText()).ToArray()).ToArray();

        [Fact]
        public void MemorialHoldsTheProjectsSheetsQuantitiesAndDescriptions()
        {
            // pt-BR makes lengths print with a decimal comma ("4,5 m"). The old culture is put
            // back in finally, even when an assertion fails.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            string path = TempFile(".docx");
            try
            {
                var doc = new Document();
                // The sheets are created out of order so the report's sorting by sheet number
                // shows.
                new ViewSheet(doc, "H-10", "Detalhes");
                new ViewSheet(doc, "H-02", "Planta térreo");
                new ViewSheet(doc, "H-01", "Isométricos");
                var level = new Level(doc, "Térreo", 0);
                var water = new PipingSystemType(doc, "Água Fria");
                var pvc = new PipeType(doc, "AF_PVC Soldável");
                pvc.AddParameter("ElleTor: Nome", "Tubo PVC soldável");
                pvc.AddParameter("ElleTor: Informações", "Tubo de PVC rígido soldável\nNorma NBR 5648");
                pvc.AddParameter("ElleTor: Catálogo", "https://catalogo.example/pvc");
                var generic = new PipeType(doc, "Genérico");
                var sewer = new PipeType(doc, "ESG_Série Normal");
                sewer.AddParameter("ElleTor: Nome", "Tubo esgoto série normal");
                // Length is in feet and the diameter is converted from mm to feet (÷304.8). Only
                // pipes carrying "ElleTor: Descrição" take part in the report.
                Pipe Run(PipeType type, double lengthFeet, double diameterMm, bool elletor = true)
                {
                    var pipe = Pipe.Create(doc, water.Id, type.Id, level.Id, new XYZ(0, 0, 0), new XYZ(lengthFeet, 0, 0));
                    pipe.Diameter = diameterMm / 304.8;
                    if (elletor) pipe.AddParameter("ElleTor: Descrição", "");
                    return pipe;
                }
                // 10 + 5 ft of 25 mm is 4.572 m, shown as "4,5 m". 4 ft of 32 mm is 1.2192 m,
                // shown as "1,2 m". The 100 ft pipe without the marker parameter is left out of
                // the 4,5.
                Run(pvc, 10, 25);
                Run(pvc, 5, 25);
                Run(pvc, 4, 32);
                Run(pvc, 100, 25, elletor: false);
                Run(generic, 50, 25);
                Run(sewer, 10, 100);
                // Three elbows on one shared symbol give a quantity of "3" in the fittings table.
                for (int i = 0; i < 3; i++)
                    Place(doc, BuiltInCategory.OST_PipeFitting, "AF_Joelho 90", ("ElleTor: Nome", "Joelho 90° PVC")).AddParameter("ElleTor: Descrição", "Joelho 90° soldável 25 mm");
                Place(doc, BuiltInCategory.OST_PipeFitting, "AF_Tê").AddParameter("ElleTor: Descrição", "Tê soldável 25 mm");
                Place(doc, BuiltInCategory.OST_PipeFitting, "Luva genérica").AddParameter("ElleTor: Descrição", "Luva");
                Place(doc, BuiltInCategory.OST_PlumbingFixtures, "RES_Caixa d'água", ("ElleTor: Nome", "Caixa d'água 1000 L"),
                    ("ElleTor: Descrição", "Reservatório de polietileno com tampa\nCapacidade de 1000 litros"));
                // The second lavatory reuses the first one's symbol, so it carries the same name.
                // The table counts 2 with the instance description as the text.
                Place(doc, BuiltInCategory.OST_PlumbingFixtures, "UT_Lavatório", ("ElleTor: Nome", "Lavatório de louça")).AddParameter("ElleTor: Descrição", "Lavatório com coluna");
                Place(doc, BuiltInCategory.OST_PlumbingFixtures, "UT_Lavatório").AddParameter("ElleTor: Descrição", "Lavatório com coluna");
                Place(doc, BuiltInCategory.OST_PlumbingFixtures, "Bacia sanitária");
                Place(doc, BuiltInCategory.OST_PlumbingFixtures, "PÇ_Ralo");
                Place(doc, BuiltInCategory.OST_PipeAccessory, "BMB_Bomba centrífuga", ("ElleTor: Nome", "Bomba centrífuga 1/2 cv"),
                    ("ElleTor: Descrição", "Bomba de recalque\nVazão de 2 m³/h"), ("ElleTor: Execução", "https://videos.example/bomba"));

                // All the grouping happens in this one call; the writers below only format its
                // lists.
                AllElementsToReport report = ReportData.GetElementsInProject(doc);

                // Sheets are ordered by number and written as "Folha number - name".
                Assert.Equal(new[] { "Folha H-01 - Isométricos", "Folha H-02 - Planta térreo", "Folha H-10 - Detalhes" }, report.AllSheets);
                Assert.Equal(new[] { "Tubo PVC soldável" }, report.AFAQ_TubosConexoes.Select(x => x.Name));
                Assert.Equal(new[] { "Caixa d'água 1000 L" }, report.Reservatorios.Select(x => x.Name));
                Assert.Equal(new[] { "Bacia sanitária", "Lavatório de louça" }, report.PecasHidrossanitarias.Select(x => x.Name));
                Assert.Equal(new[] { "Bomba centrífuga 1/2 cv" }, report.Bombas.Select(x => x.Name));
                // Groups with no elements in the model come back as null, not as empty lists.
                Assert.Null(report.AcessoriosValvulas);
                Assert.Equal(new[] { "Tubo esgoto série normal" }, report.ESG_TubosConexoes.Select(x => x.Name));
                Assert.Null(report.Piscinas);

                XWPFDocument wordDoc;
                using (var template = File.OpenRead(Path.Combine(CoreFolder, "memorialdescritivo.docx"))) wordDoc = new XWPFDocument(template);
                // The template must still hold the placeholder paragraph that the sheet list
                // replaces.
                Assert.Contains(wordDoc.Paragraphs, p => p.Runs.Any(r => r.Text == "Inserir folhas da documentação"));
                // Only the pipes table is written with true, and only it shows lengths in metres
                // instead of counts.
                Write("WriteTableInfo", report.AFAQ_TubosItems, "QUANTITATIVO TUBOS ÁGUA POTÁVEL", wordDoc, true);
                Write("WriteTableInfo", report.AFAQ_ConexoesItems, "QUANTITATIVO CONEXÕES ÁGUA POTÁVEL", wordDoc, false);
                report.AFAQ_TubosConexoes.ForEach(x => Write("WriteElementInfo", x, wordDoc, 4));
                report.ESG_TubosConexoes.ForEach(x => Write("WriteElementInfo", x, wordDoc, 4));
                Write("WriteTableInfo", report.ReservatoriosItems, "QUANTITATIVO RESERVATÓRIO E BARRILETES", wordDoc, false);
                // The last argument to the writers here is a level: 4 gives the
                // Ttulo4/PargrafodaLista1 styles, 3 gives Ttulo3/PargrafodaLista.
                Write("WriteTxtInfo", "memorialRecomendacoesReservatorio.txt", wordDoc, 1);
                report.Reservatorios.ForEach(x => Write("WriteElementInfo", x, wordDoc, 3));
                Write("WriteTableInfo", report.PecasHidrossanitariasItems, "QUANTITATIVO PEÇAS HIDROSSANITÁRIAS", wordDoc, false);
                Write("WriteTableInfo", report.BombasItems, "QUANTITATIVO BOMBAS", wordDoc, false);
                report.Bombas.ForEach(x => Write("WriteElementInfo", x, wordDoc, 3));
                using (var stream = File.Create(path)) wordDoc.Write(stream);

                XWPFDocument written;
                // Reading the saved file back checks what was actually written, not the in-memory
                // objects.
                using (var stream = File.OpenRead(path)) written = new XWPFDocument(stream);
                var tables = written.Tables.Select(Cells).ToList();
                Assert.Equal(new[]
                {
                    new[] { "QUANTITATIVO TUBOS ÁGUA POTÁVEL" }, new[] { "QNT", "DESCRIÇÃO" },
                    new[] { "4,5 m", "25 mm - AF_PVC Soldável" }, new[] { "1,2 m", "32 mm - AF_PVC Soldável" },
                }, tables[0]);
                // Skip(2) drops the title and header rows of each quantity table.
                Assert.Equal(new[] { new[] { "3", "Joelho 90° soldável 25 mm" }, new[] { "1", "Tê soldável 25 mm" } }, tables[1].Skip(2));
                Assert.Equal(new[] { new[] { "1", "Caixa d'água 1000 L" } }, tables[2].Skip(2));
                Assert.Equal(new[] { new[] { "1", "Bacia sanitária" }, new[] { "2", "Lavatório com coluna" } }, tables[3].Skip(2));
                Assert.Equal(new[] { new[] { "1", "Bomba centrífuga 1/2 cv" } }, tables[4].Skip(2));

                var paragraphs = written.Paragraphs.Select(p => (p.Text, p.Style)).ToList();
                // Takes the paragraph with the given title and the next ones, as "style: text", so
                // the style IDs are checked along with the text.
                string[] Block(string title, int count) => paragraphs.SkipWhile(p => p.Text != title).Take(count).Select(p => p.Style + ": " + p.Text).ToArray();
                // Each line of a description becomes its own list paragraph. Where no catalogue or
                // execution parameter is set, fixed placeholder text stands in its place.
                Assert.Equal(new[]
                {
                    "Ttulo4: Tubo PVC soldável", "PargrafodaLista1: Tubo de PVC rígido soldável", "PargrafodaLista1: Norma NBR 5648",
                    "Imagem: Ficha Técnica: https://catalogo.example/pvc", "Imagem: Como executar: link para tutorial de execução\n",
                }, Block("Tubo PVC soldável", 5));
                // A type with no description keeps its name in the title, with the placeholder after it.
                Assert.Contains(("Tubo esgoto série normalAdicionar descrição", "Ttulo4"), paragraphs);
                Assert.Equal(new[]
                {
                    "Ttulo3: Caixa d'água 1000 L", "PargrafodaLista: Reservatório de polietileno com tampa", "PargrafodaLista: Capacidade de 1000 litros",
                    "Imagem: Ficha Técnica: link para catalogo", "Imagem: Como executar: link para tutorial de execução\n",
                }, Block("Caixa d'água 1000 L", 5));
                Assert.Equal(new[]
                {
                    "Ttulo3: Bomba centrífuga 1/2 cv", "PargrafodaLista: Bomba de recalque", "PargrafodaLista: Vazão de 2 m³/h",
                    "Imagem: Ficha Técnica: link para catalogo", "Imagem: Como executar: https://videos.example/bomba\n",
                }, Block("Bomba centrífuga 1/2 cv", 5));
                // Only numbered paragraphs are compared: they must be the text file's lines, in
                // order, with the trailing newline removed.
                var recommendations = written.Paragraphs.Where(p => p.GetNumID() != null).Select(p => p.Text.TrimEnd('\n')).ToArray();
                Assert.Equal(File.ReadAllLines(Path.Combine(CoreFolder, "memorialRecomendacoesReservatorio.txt")), recommendations);
                Assert.NotEmpty(recommendations);
                // Every style used in body paragraphs or in table cells must be defined in the
                // document, or the file would point to missing styles.
                var styles = written.GetStyles();
                Assert.All(written.Paragraphs.Select(p => p.Style).Concat(written.Tables.SelectMany(t => t.Rows).SelectMany(r => r.GetTableCells())
                    .SelectMany(c => c.Paragraphs).Select(p => p.Style)).Where(s => s != null).Distinct(), s => Assert.True(styles.StyleExist(s), s));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void QuantityTablesMergeEqualTypesAndLeaveOutPlaceholders()
        {
            var wordDoc = new XWPFDocument();
            // Rows with the same Type are merged (3 + 4 = 7). An empty Type falls back to the
            // Name. Rows named "Inexistente…" are dropped.
            var items = new List<ElementsInfo>
            {
                new ElementsInfo { Name = "Registro de gaveta", Type = "Registro 25 mm", Quantity = 3 },
                new ElementsInfo { Name = "Inexistente", Type = "Inexistente", Quantity = 1 },
                new ElementsInfo { Name = "Válvula de retenção", Type = "", Quantity = 2 },
                new ElementsInfo { Name = "Inexistente 2", Type = "Registro 100 mm", Quantity = 1 },
                new ElementsInfo { Name = "Registro de gaveta", Type = "Registro 25 mm", Quantity = 4 },
                new ElementsInfo { Name = "Registro de esfera", Type = "Registro 20 mm", Quantity = 1 },
            };

            Write("WriteTableInfo", items, "QUANTITATIVO ACESSÓRIOS E VÁLVULAS", wordDoc, false);
            // An element named "Inexistente" or with a null name writes no title and no "Ficha
            // Técnica" paragraph.
            Write("WriteElementInfo", new ElementInfoToReport { Name = "Inexistente" }, wordDoc, 3);
            Write("WriteElementInfo", new ElementInfoToReport { Name = null }, wordDoc, 3);
            var stream = new MemoryStream();
            wordDoc.Write(stream);
            // The document is reloaded from its bytes so the test reads the serialized form.
            wordDoc = new XWPFDocument(new MemoryStream(stream.ToArray()));

            // Rows are sorted by description text after merging.
            Assert.Equal(new[]
            {
                new[] { "QUANTITATIVO ACESSÓRIOS E VÁLVULAS" }, new[] { "QNT", "DESCRIÇÃO" },
                new[] { "1", "Registro 20 mm" }, new[] { "7", "Registro 25 mm" }, new[] { "2", "Válvula de retenção" },
            }, Cells(wordDoc.Tables.Single()));
            Assert.DoesNotContain(wordDoc.Paragraphs, p => p.Text.Contains("Inexistente") || p.Text.Contains("Ficha Técnica"));
        }

        [Fact]
        public void ExportSchedulesWritesEachScheduleAsASheetWithTheCellsItShows()
        {
            var doc = new Document();
            var level = new Level(doc, "Térreo", 0);
            var systemType = new PipingSystemType(doc, "Água Fria");
            var pvc = new PipeType(doc, "AF_PVC Soldável");
            var fixtureFamily = new Family(doc, "UT_Lavatório") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PlumbingFixtures) };
            var fixtureSymbol = new FamilySymbol(doc, fixtureFamily, "Padrão");
            ViewSchedule pipes, fixtures;
            // Elements and schedules are created inside a started transaction and committed before
            // export.
            using (var t = new Transaction(doc, "model"))
            {
                t.Start();
                Pipe.Create(doc, systemType.Id, pvc.Id, level.Id, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
                Pipe.Create(doc, systemType.Id, pvc.Id, level.Id, new XYZ(0, 0, 0), new XYZ(0, 5, 0));
                new FamilyInstance(doc, fixtureSymbol);
                new FamilyInstance(doc, fixtureSymbol);
                pipes = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_PipeCurves));
                pipes.Name = "Tubos";
                pipes.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ELEM_TYPE_PARAM));
                var length = pipes.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.CURVE_ELEM_LENGTH));
                // Sorting by length puts the 5 ft pipe before the 10 ft one, whatever the creation
                // order.
                pipes.Definition.AddSortGroupField(new ScheduleSortGroupField(length.FieldId));
                fixtures = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_PlumbingFixtures));
                fixtures.Name = "Peças";
                var family = fixtures.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM));
                fixtures.Definition.AddField(ScheduleFieldType.Count);
                fixtures.Definition.AddSortGroupField(new ScheduleSortGroupField(family.FieldId));
                // IsItemized false, together with grouping by family, folds the two lavatories
                // into one row with a count of 2.
                fixtures.Definition.IsItemized = false;
                t.Commit();
            }
            string path = TempFile(".xlsx");
            try
            {
                // Each schedule becomes a sheet named after the schedule, in the order given.
                ExportExcelMethods.ExportSchedules(new List<ViewSchedule> { fixtures, pipes }, path);

                XSSFWorkbook workbook;
                using (var stream = File.OpenRead(path)) workbook = new XSSFWorkbook(stream);
                Assert.Equal(2, workbook.NumberOfSheets);
                // Reads every row and cell as a string. The first row holds the schedule title
                // followed by an empty cell.
                string[][] Cells(string sheetName)
                {
                    var sheet = workbook.GetSheet(sheetName);
                    return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r))
                        .Select(row => Enumerable.Range(0, row.LastCellNum).Select(c => row.GetCell(c).StringCellValue).ToArray()).ToArray();
                }
                Assert.Equal(new[] { new[] { "Peças", "" }, new[] { "Family", "Count" }, new[] { "UT_Lavatório", "2" } }, Cells("Peças"));
                Assert.Equal(new[] { new[] { "Tubos", "" }, new[] { "Type", "Length" }, new[] { "AF_PVC Soldável", "5" }, new[] { "AF_PVC Soldável", "10" } }, Cells("Tubos"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
