using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using elletor.core;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Elletor.Tests
{
    public class ReportTests
    {
        private static string TempFile(string extension) =>
            Path.Combine(Path.GetTempPath(), "elletor-report-" + System.Guid.NewGuid().ToString("N") + extension);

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
                pipes.Definition.AddSortGroupField(new ScheduleSortGroupField(length.FieldId));
                fixtures = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_PlumbingFixtures));
                fixtures.Name = "Peças";
                var family = fixtures.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM));
                fixtures.Definition.AddField(ScheduleFieldType.Count);
                fixtures.Definition.AddSortGroupField(new ScheduleSortGroupField(family.FieldId));
                fixtures.Definition.IsItemized = false;
                t.Commit();
            }
            string path = TempFile(".xlsx");
            try
            {
                ExportExcelMethods.ExportSchedules(new List<ViewSchedule> { fixtures, pipes }, path);

                XSSFWorkbook workbook;
                using (var stream = File.OpenRead(path)) workbook = new XSSFWorkbook(stream);
                Assert.Equal(2, workbook.NumberOfSheets);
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
