using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace elletor.core
{
    /// <summary>
    /// Writes Revit schedules to an Excel workbook, one sheet per schedule.
    /// </summary>
    public static class ExportExcelMethods
    {
        /// <summary>
        /// Asks where to save the .xlsx and writes the chosen schedules there. A cancelled dialog
        /// writes nothing.
        /// </summary>
        public static void ExportSchedules(UIDocument uidoc, List<ViewSchedule> schedules)
        {
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                Filter = "Excel File (.xlsx)|*.xlsx",
                FileName = Path.GetFileNameWithoutExtension(uidoc.Document.Title) + ".xlsx",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            // Cancel or any other result returns before any file is touched.
            if (!saveFileDialog.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK)) return;
            try
            {
                // Only IOException is caught, for example when the file is open elsewhere. Other
                // exceptions propagate.
                ExportSchedules(schedules, saveFileDialog.FileName);
            }
            catch (IOException ex)
            {
                TaskDialog.Show("Não foi possível salvar o arquivo.", ex.Message);
            }
        }

        /// <summary>
        /// Writes each schedule's header and body cells, as the schedule shows them, to a sheet
        /// named after the schedule.
        /// </summary>
        public static void ExportSchedules(List<ViewSchedule> schedules, string path)
        {
            var workbook = new XSSFWorkbook();
            foreach (var schedule in schedules)
            {
                // CreateSafeSheetName replaces characters Excel rejects and cuts the name to 31
                // characters.
                string baseName = WorkbookUtil.CreateSafeSheetName(schedule.Name);
                string sheetName = baseName;
                // Repeated names become "Name (2)", "Name (3)", and so on. The base is cut so that
                // base plus suffix fits in 31 characters: with " (2)" (4 characters), a
                // 31-character base keeps its first 27.
                for (int n = 2; workbook.GetSheet(sheetName) != null; n++)
                {
                    string suffix = " (" + n + ")";
                    sheetName = baseName.Substring(0, Math.Min(baseName.Length, 31 - suffix.Length)) + suffix;
                }
                var sheet = workbook.CreateSheet(sheetName);
                // Header rows are followed directly by body rows on the same sheet, with no blank
                // row between them.
                int rowIndex = 0;
                TableData tableData = schedule.GetTableData();
                foreach (var sectionType in new[] { SectionType.Header, SectionType.Body })
                {
                    TableSectionData section = tableData.GetSectionData(sectionType);
                    for (int r = section.FirstRowNumber; r <= section.LastRowNumber; r++)
                    {
                        var row = sheet.CreateRow(rowIndex++);
                        // Columns are shifted so the schedule's first column lands in column A.
                        for (int c = section.FirstColumnNumber; c <= section.LastColumnNumber; c++)
                            row.CreateCell(c - section.FirstColumnNumber).SetCellValue(section.GetCellText(r, c));
                    }
                }
            }
            // The workbook is fully built before the file is opened. FileMode.Create overwrites an
            // existing file.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
        }
    }
}
