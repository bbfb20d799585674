/*
 * Builds a descriptive Word report of the active Revit project by filling a .docx template that
 * sits next to the add-in assembly. Execute gathers the project's elements through ReportData,
 * inserts the sheet names at a placeholder paragraph, and then appends one section per element
 * category that has data. Each section is a quantity table from WriteTableInfo followed by
 * per-element entries from WriteElementInfo. The reservoir section also pulls numbered
 * recommendations from a text file via WriteTxtInfo. The finished document is saved where the user
 * chooses, opened, and the tool use is recorded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core.Relatorios;
using elletor.core.Utils;
using NPOI.Util;
using NPOI.XWPF.UserModel;
using Document = Autodesk.Revit.DB.Document;

namespace elletor.core
{
    /// <summary>
    /// ReadOnly tells Revit the command opens no model transaction; it only reads the document and
    /// writes an external file.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    internal class ExportarRelatorio : IExternalCommand
    {
        /// <summary>
        /// Runs in a fixed order: collect project data, load the template, fill the placeholder,
        /// append category sections in a fixed sequence, then save. After the template loads, it
        /// returns Succeeded even when the user cancels the save dialog or the write fails.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            XWPFDocument wordDoc = null;
            // The template is looked up in the folder of the executing add-in assembly, not in the
            // project's folder.
            string fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "//memorialdescritivo.docx";
            // Project data is collected before the template is opened, so the model is queried
            // even when the template later fails to load.
            AllElementsToReport ElementsInThisProject = ReportData.GetElementsInProject(doc);
            try
            {
                using (FileStream templateStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // The read-only flag is cleared when present, and any error doing so is
                    // ignored because the stream is opened only for reading.
                    try
                    {
                        var attributes = File.GetAttributes(fileName);
                        if (attributes.HasFlag(FileAttributes.ReadOnly))
                            File.SetAttributes(fileName, attributes & ~FileAttributes.ReadOnly);
                    }
                    catch { }

                    // NPOI parses the whole template into memory here, so the file stream is no
                    // longer needed once the XWPFDocument exists.
                    wordDoc = new XWPFDocument(new FileInputStream(templateStream));
                    templateStream.Close();
                }
            }
            catch
            {
                // Any failure opening or parsing the template ends the command here with a message
                // and Result.Failed.
                System.Windows.Forms.MessageBox.Show("Não foi possível abrir o arquivo de template " + fileName + ". Verifique se o arquivo nesse diretório está desbloqueado.");
                return Result.Failed;
            }

            // First requires the template to hold a paragraph with a run whose text exactly equals
            // this placeholder.
            var paragraph = wordDoc.Paragraphs.First(x => x.Runs.Any(y => y.Text == "Inserir folhas da documentação"));
            // Only the paragraph's first run is removed. Each sheet name then becomes its own run
            // followed by a line break, so the names stack inside this one paragraph.
            paragraph.RemoveRun(0);
            foreach (var item in ElementsInThisProject.AllSheets)
            {
                var run = paragraph.CreateRun();
                run.SetText(item);
                run.AddCarriageReturn();
            }

            // A section is written only when its element list is non-null and non-empty. The
            // quantity tables use the separate *Items lists, and the detailed entries use the
            // element list itself.
            if (ElementsInThisProject.AFAQ_TubosConexoes != null && ElementsInThisProject.AFAQ_TubosConexoes.Any())
            {
                var para = wordDoc.CreateParagraph();
                var run = para.CreateRun();
                run.SetText("ÁGUA POTÁVEL");
                para.Style = "Ttulo2";
                // isTube is true only for the pipe tables, so their quantities get a " m" suffix
                // and the description joins Type and Name.
                WriteTableInfo(ElementsInThisProject.AFAQ_TubosItems, "QUANTITATIVO TUBOS ÁGUA POTÁVEL", wordDoc, true);
                WriteTableInfo(ElementsInThisProject.AFAQ_ConexoesItems, "QUANTITATIVO CONEXÕES ÁGUA POTÁVEL", wordDoc);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                run.SetText("LINHAS DE TUBOS E CONEXÕES UTILIZADAS");
                para.Style = "Ttulo3";
                // Pipe and fitting disciplines sit under a level-2 heading, so each element entry
                // uses heading level 4 and the list style chosen for that level.
                ElementsInThisProject.AFAQ_TubosConexoes.ForEach((ElementInfoToReport elementInfo) => WriteElementInfo(elementInfo, wordDoc, 4));
            }

            if (ElementsInThisProject.ESG_TubosConexoes != null && ElementsInThisProject.ESG_TubosConexoes.Any())
            {
                var para = wordDoc.CreateParagraph();
                var run = para.CreateRun();
                run.SetText("ESGOTO");
                para.Style = "Ttulo2";
                WriteTableInfo(ElementsInThisProject.ESG_TubosItems, "QUANTITATIVO TUBOS ESGOTO", wordDoc, true);
                WriteTableInfo(ElementsInThisProject.ESG_ConexoesItems, "QUANTITATIVO CONEXÕES ESGOTO", wordDoc);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                run.SetText("LINHAS DE TUBOS E CONEXÕES UTILIZADAS");
                para.Style = "Ttulo3";
                ElementsInThisProject.ESG_TubosConexoes.ForEach((ElementInfoToReport elementInfo) => WriteElementInfo(elementInfo, wordDoc, 4));
            }

            if (ElementsInThisProject.PLUV_TubosConexoes != null && ElementsInThisProject.PLUV_TubosConexoes.Any())
            {
                var para = wordDoc.CreateParagraph();
                var run = para.CreateRun();
                run.SetText("PLUVIAL");
                para.Style = "Ttulo2";
                WriteTableInfo(ElementsInThisProject.PLUV_TubosItems, "QUANTITATIVO TUBOS PLUVIAL", wordDoc, true);
                WriteTableInfo(ElementsInThisProject.PLUV_ConexoesItems, "QUANTITATIVO CONEXÕES PLUVIAL", wordDoc);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                run.SetText("LINHAS DE TUBOS E CONEXÕES UTILIZADAS");
                para.Style = "Ttulo3";
                ElementsInThisProject.PLUV_TubosConexoes.ForEach((ElementInfoToReport elementInfo) => WriteElementInfo(elementInfo, wordDoc, 4));
            }

            // Equipment categories start at a level-1 heading, so their element entries use level
            // 3.
            if (ElementsInThisProject.Reservatorios != null && ElementsInThisProject.Reservatorios.Any())
            {
                var para = wordDoc.CreateParagraph();
                var run = para.CreateRun();
                run.SetText("RESERVATÓRIO E BARRILETES");
                para.Style = "Ttulo1";
                WriteTableInfo(ElementsInThisProject.ReservatoriosItems, "QUANTITATIVO RESERVATÓRIO E BARRILETES", wordDoc);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                run.SetText("RECOMENDAÇÕES GERAIS");
                para.Style = "Ttulo2";
                // The recommendations text file is read from the add-in folder, and each line
                // becomes a lettered list item.
                WriteTxtInfo("memorialRecomendacoesReservatorio.txt", wordDoc, 1);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                // The element count is passed so the heading's wording can match one reservoir or
                // several.
                run.SetText(StringUtils.Pluralize("RESERVATÓRIO UTILIZADO", ElementsInThisProject.Reservatorios.Count));
                para.Style = "Ttulo2";
                ElementsInThisProject.Reservatorios.ForEach((ElementInfoToReport elementInfo) => WriteElementInfo(elementInfo, wordDoc, 3));
            }

            if (ElementsInThisProject.AcessoriosValvulas != null && ElementsInThisProject.AcessoriosValvulas.Any())
            {
                var para = wordDoc.CreateParagraph();
                var run = para.CreateRun();
                run.SetText("ACESSÓRIOS E VÁLVULAS");
                para.Style = "Ttulo1";
                WriteTableInfo(ElementsInThisProject.AcessoriosValvulasItems, "QUANTITATIVO ACESSÓRIOS E VÁLVULAS", wordDoc);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                run.SetText("ACESSÓRIOS E VÁVULAS UTILIZADOS");
                para.Style = "Ttulo2";
                ElementsInThisProject.AcessoriosValvulas.ForEach((ElementInfoToReport elementInfo) => WriteElementInfo(elementInfo, wordDoc, 3));
            }

            if (ElementsInThisProject.PecasHidrossanitarias != null && ElementsInThisProject.PecasHidrossanitarias.Any())
            {
                var para = wordDoc.CreateParagraph();
                var run = para.CreateRun();
                run.SetText("PEÇAS HIDROSSANITÁRIAS");
                para.Style = "Ttulo1";
                WriteTableInfo(ElementsInThisProject.PecasHidrossanitariasItems, "QUANTITATIVO PEÇAS HIDROSSANITÁRIAS", wordDoc);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                run.SetText("PEÇAS HIDROSSANITÁRIAS UTILIZADAS");
                para.Style = "Ttulo2";
                ElementsInThisProject.PecasHidrossanitarias.ForEach((ElementInfoToReport elementInfo) => WriteElementInfo(elementInfo, wordDoc, 3));
            }

            if (ElementsInThisProject.Bombas != null && ElementsInThisProject.Bombas.Any())
            {
                var para = wordDoc.CreateParagraph();
                var run = para.CreateRun();
                run.SetText("DETALHES DO SISTEMA DE BOMBEAMENTO");
                para.Style = "Ttulo1";
                WriteTableInfo(ElementsInThisProject.BombasItems, "QUANTITATIVO BOMBAS", wordDoc);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                run.SetText(StringUtils.Pluralize("BOMBA UTILIZADA", ElementsInThisProject.Bombas.Count));
                para.Style = "Ttulo2";
                ElementsInThisProject.Bombas.ForEach((ElementInfoToReport elementInfo) => WriteElementInfo(elementInfo, wordDoc, 3));
            }

            if (ElementsInThisProject.Piscinas != null && ElementsInThisProject.Piscinas.Any())
            {
                var para = wordDoc.CreateParagraph();
                var run = para.CreateRun();
                run.SetText("EQUIPAMENTOS PARA PISCINA");
                para.Style = "Ttulo1";
                WriteTableInfo(ElementsInThisProject.PiscinasItems, "QUANTITATIVO EQUIPAMENTOS PARA PISCINA", wordDoc);
                para = wordDoc.CreateParagraph();
                run = para.CreateRun();
                run.SetText("EQUIPAMENTOS PARA PISCINA UTILIZADOS");
                para.Style = "Ttulo2";
                ElementsInThisProject.Piscinas.ForEach((ElementInfoToReport elementInfo) => WriteElementInfo(elementInfo, wordDoc, 3));
            }

            // The dialog starts on the user's desktop and filters for Word files.
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                Filter = "Word File (.docx ,.doc)|*.docx;*.doc",
                InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop)
            };
            // If the dialog is not confirmed with OK, nothing is written, but the use is still
            // recorded below.
            if (saveFileDialog.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
            {
                try
                {
                    // FileMode.Create overwrites an existing file with the same name.
                    using (FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                    {
                        wordDoc.Write(stream);
                        stream.Close();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                // Opens the saved path with the program Windows associates with it. This runs
                // whether or not the write above succeeded, and its errors only produce a message
                // box.
                try
                {
                    System.Diagnostics.Process.Start(saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Não foi possível salvar o arquivo.");
                }
            }
            // Recorded on every path that gets past template loading.
            UseInfo.AddToolUseInfo(ToolsCode.ExportarRelatorio.ToString());
            return Result.Succeeded;
        }

        /// <summary>
        /// Appends one element entry: a heading, the description lines, an optional downloaded
        /// picture with a caption, and then the "Ficha Técnica" and "Como executar" lines. level
        /// picks both the heading style and the list style for the description.
        /// </summary>
        private void WriteElementInfo(ElementInfoToReport elementInfo, XWPFDocument wordDoc, int level = 3)
        {
            // Passed as width and height to AddPicture, so every picture gets the same square
            // size.
            int cx = 2857500;
            int cy = 2857500;
            // Elements with no name, or whose name contains the "Inexistente" marker, are skipped
            // entirely. WriteTableInfo uses the same marker to drop table rows.
            if (elementInfo.Name == null || elementInfo.Name.Contains("Inexistente")) return;
            var paragraph = wordDoc.CreateParagraph();
            var run = paragraph.CreateRun();
            run.SetText(elementInfo.Name ?? "Sem nome");
            paragraph.Style = $"Ttulo{level}";
            // A missing description adds a placeholder after the heading text in the same run,
            // so the title paragraph shows both strings.
            if (elementInfo.Description == null) run.AppendText("Adicionar descrição");
            else
            {
                // The description is split on line feeds with empty entries removed. For example,
                // "a\n\nb" yields two list paragraphs, "a" and "b".
                string[] lines = elementInfo.Description.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    paragraph = wordDoc.CreateParagraph();
                    run = paragraph.CreateRun();
                    if (!String.IsNullOrEmpty(line)) run.SetText(line);
                    // Level 4 entries use the second list style, and every other level uses the
                    // first.
                    paragraph.Style = level == 4 ? "PargrafodaLista1" : "PargrafodaLista";
                }
            }

            if (!string.IsNullOrEmpty(elementInfo.ImgURL))
            {

                // The paragraph is created before the request, so when the download or insertion
                // fails, an empty paragraph stays in the document. The exception is swallowed and
                // the entry continues without a picture.
                try
                {
                    paragraph = wordDoc.CreateParagraph();
                    run = paragraph.CreateRun();
                    // The image is fetched synchronously from the URL, so a slow server delays the
                    // whole export.
                    var req = System.Net.WebRequest.Create(elementInfo.ImgURL);
                    System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)req.GetResponse();
                    var stream = response.GetResponseStream();
                    // The picture, a line break, the element name as caption, and another break
                    // all share one run in an "Imagem" paragraph.
                    run.AddPicture(stream, 5, elementInfo.Name, cx, cy);
                    run.AddCarriageReturn();
                    run.SetText(elementInfo.Name);
                    run.AddCarriageReturn();
                    paragraph.Style = "Imagem";
                    stream.Close();
                    response.Close();
                }
                catch { }
            }

            paragraph = wordDoc.CreateParagraph();
            run = paragraph.CreateRun();
            run.SetText("Ficha Técnica: ");
            paragraph.Style = "Imagem";
            
            // A null catalog, or the literal placeholder value, is written as plain text. Any
            // other value becomes a clickable external link.
            if (elementInfo.Catalog == null || elementInfo.Catalog == "link para catalogo")
            {
                run = paragraph.CreateRun();
                run.SetText(elementInfo.Catalog ?? "Link para catálogo");
                paragraph.Style = "Imagem";
            }
            else
            {
                var hyperlinkRun = CreateHyperlinkRun(paragraph, elementInfo.Catalog);
                hyperlinkRun.SetText(elementInfo.Catalog ?? "Link para catálogo");
                hyperlinkRun.SetStyle("Hyperlink");
            }

            paragraph = wordDoc.CreateParagraph();
            run = paragraph.CreateRun();
            run.SetText("Como executar: ");
            paragraph.Style = "Imagem";
            // Same rule as the catalog line, except both branches end with a carriage return to
            // leave space after the entry.
            if (elementInfo.Execution == null || elementInfo.Execution == "link para tutorial de execução")
            {
                run = paragraph.CreateRun();
                run.SetText(elementInfo.Execution ?? "link para tutorial de execução");
                paragraph.Style = "Imagem";
                run.AddCarriageReturn();
            }
            else
            {
                var hyperlinkRun = CreateHyperlinkRun(paragraph, elementInfo.Execution);
                hyperlinkRun.SetText(elementInfo.Execution);
                hyperlinkRun.SetStyle("Hyperlink");
                hyperlinkRun.AddCarriageReturn();
            }
        }

        /// <summary>
        /// Writes each line of a text file from the add-in folder as an item in a new lettered
        /// list. The id parameter is not read.
        /// </summary>
        private void WriteTxtInfo(string path, XWPFDocument wordDoc, int id)
        {
            // Each call registers a fresh abstract numbering and a fresh num, so every list
            // restarts its lettering.
            XWPFNumbering numbering = wordDoc.CreateNumbering();
            var abstractNum = new NPOI.OpenXmlFormats.Wordprocessing.CT_AbstractNum()
            {
                multiLevelType = new NPOI.OpenXmlFormats.Wordprocessing.CT_MultiLevelType
                {
                    val = NPOI.OpenXmlFormats.Wordprocessing.ST_MultiLevelType.singleLevel
                },
                lvl = new List<NPOI.OpenXmlFormats.Wordprocessing.CT_Lvl>()
                {
                    new NPOI.OpenXmlFormats.Wordprocessing.CT_Lvl()
                    {
                        // A single level using lowerLetter format and the "%1)" text, with start
                        // 1, so items read a), b), c). Indents are in twentieths of a point: 792
                        // left with 432 hanging.
                        ilvl = "0",
                        start = new NPOI.OpenXmlFormats.Wordprocessing.CT_DecimalNumber() { val = "1" },
                        numFmt = new NPOI.OpenXmlFormats.Wordprocessing.CT_NumFmt() { val = NPOI.OpenXmlFormats.Wordprocessing.ST_NumberFormat.lowerLetter },
                        lvlText = new NPOI.OpenXmlFormats.Wordprocessing.CT_LevelText(){val = "%1)"},
                        lvlJc = new NPOI.OpenXmlFormats.Wordprocessing.CT_Jc(){val = NPOI.OpenXmlFormats.Wordprocessing.ST_Jc.left},
                        pPr = new NPOI.OpenXmlFormats.Wordprocessing.CT_PPr(){ind = new NPOI.OpenXmlFormats.Wordprocessing.CT_Ind(){left = "792", hanging = 432}},
                    }
                },
            };
            String abstractNumID = numbering.AddAbstractNum(new XWPFAbstractNum(abstractNum));
            string numID = numbering.AddNum(abstractNumID);
            var para = wordDoc.CreateParagraph();
            var run = para.CreateRun();
            // Read errors are swallowed. A missing file leaves only the empty paragraph created
            // above.
            try
            {
                var allLines = File.ReadAllLines(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + path);
                foreach (var item in allLines)
                {
                    para = wordDoc.CreateParagraph();
                    run = para.CreateRun();
                    run.SetText(item);
                    para.SetNumID(numID);
                }
                // The break goes on the last item's run, or on the initial empty run when the file
                // has no lines.
                run.AddCarriageReturn();
            }
            catch { }

        }
        /// <summary>
        /// Builds a two-column quantity table with a merged title row, a header row, and one row
        /// per distinct Type. Null input writes nothing.
        /// </summary>
        private void WriteTableInfo(List<ElementsInfo> elementInfo, string tableName, XWPFDocument wordDoc, bool isTube = false)
        {
            if (elementInfo == null) return;
            List<ElementsInfo> uniqueElementInfo = new List<ElementsInfo>();
            // Items with an empty Type take their Name as Type. This mutates the caller's objects,
            // and it must happen before sorting because the sort and grouping both key on Type.
            elementInfo.ForEach(x => x.Type = string.IsNullOrEmpty(x.Type) ? x.Name : x.Type);
            // The sort key normalizes Type through the string helpers, but grouping below uses the
            // raw Type. GroupBy keeps groups in the order their first member appears, so rows come
            // out sorted.
            var orderedElementsInfo = elementInfo.OrderBy(x => x.Type.RemoveDiacriticsConn().PadNumbers().RemoveWhitespace().ToLower());
            var byType = orderedElementsInfo.GroupBy(x => x.Type);
            foreach (var item in byType)
            {
                var first = item.First();
                // The group's first item is reused as the row and its Quantity is overwritten with
                // the group total. For example, three "Tubo 50" items with quantities 2, 3 and 1.5
                // give one row showing 6.5.
                first.Quantity = item.Sum(x => x.Quantity);
                uniqueElementInfo.Add(first);
            }
            // Two extra rows are allocated for the title and the header, so data row i lives at
            // table row i + 2.
            var table = wordDoc.CreateTable(uniqueElementInfo.Count + 2, 2); // rows, cols
            // A fixed layout makes Word keep the set column widths instead of auto-fitting them to
            // content.
            var tableLayout = table.GetCTTbl().tblPr.AddNewTblLayout();
            tableLayout.type = NPOI.OpenXmlFormats.Wordprocessing.ST_TblLayoutType.@fixed;
            table.SetColumnWidth(0, 1300);
            table.SetColumnWidth(1, 7200);
            // The title row's two cells are merged so the table name spans the full width.
            table.Rows[0].MergeCells(0, 1);
            table.Rows[0].Height = 600;
            var cell = table.Rows[0].GetCell(0);
            SetCellStyle(cell, "#0784bc", "Estilo1", tableName);
            cell = table.Rows[1].GetCell(0);
            SetCellStyle(cell, "#E7E6E6", "Estilo2", "QNT");
            cell = table.Rows[1].GetCell(1);
            SetCellStyle(cell, "#E7E6E6", "Estilo2", "DESCRIÇÃO");
            table.Rows[1].Height = 450;
            // Rows for items marked "Inexistente" in Name or Type are left empty during the loop
            // and removed afterwards.
            List<int> rowsWithoutData = new List<int>();
            for (int i = 0; i < uniqueElementInfo.Count; i++)
            {
                if (uniqueElementInfo[i].Name.Contains("Inexistente") || uniqueElementInfo[i].Type.Contains("Inexistente"))
                {
                    rowsWithoutData.Add(i + 2);
                    continue;
                }
                var row = table.Rows[i + 2];
                row.Height = 400;
                cell = row.GetCell(0);
                // Pipe rows show length in meters and a combined "Type - Name" description. Other
                // rows show a plain count and only the Type.
                if(isTube)
                {
                    SetCellStyle(cell, "#F2F2F2", "Normal", uniqueElementInfo[i].Quantity.ToString() + " m");
                    cell = row.GetCell(1);
                    SetCellStyle(cell, "#F2F2F2", "Normal", uniqueElementInfo[i].Type + " - " + uniqueElementInfo[i].Name);
                }
                else
                {
                    SetCellStyle(cell, "#F2F2F2", "Normal", uniqueElementInfo[i].Quantity.ToString());
                    cell = row.GetCell(1);
                    SetCellStyle(cell, "#F2F2F2", "Normal", uniqueElementInfo[i].Type);
                }
            }
            // Rows are removed from the highest index down, so each removal leaves the indices
            // still to remove unchanged. For example, marked rows 3 and 5 are removed as 5, then
            // 3.
            rowsWithoutData.Reverse();
            rowsWithoutData.ForEach(x => table.RemoveRow(x));
            // A trailing paragraph with a line break separates the table from whatever follows.
            var para = wordDoc.CreateParagraph();
            var run = para.CreateRun();
            run.AddCarriageReturn();
        }

        /// <summary>
        /// Applies the report's cell look: white bottom and right borders with no top or left
        /// border, vertical centering, a fill color, then the text and a paragraph style.
        /// </summary>
        private void SetCellStyle(XWPFTableCell cell, string color, string style, string content)
        {
            cell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#FFFFFF");
            cell.SetBorderLeft(XWPFTable.XWPFBorderType.NONE, 0, 0, "#FFFFFF");
            cell.SetBorderTop(XWPFTable.XWPFBorderType.NONE, 0, 0, "#FFFFFF");
            cell.SetBorderRight(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#FFFFFF");
            cell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
            cell.SetColor(color);
            cell.SetText(content);
            // SetText puts the content in the cell's first paragraph, which is then styled. Zero
            // spacing keeps the row heights set by the caller in control.
            var para = cell.GetParagraphArray(0);
            para.Style = style;
            para.SpacingAfter = 0;
            para.SpacingBefore = 0;
        }

        /// <summary>
        /// Registers the URI as an external hyperlink relationship on the document's package part
        /// and uses the returned relationship id to create the link run inside the paragraph.
        /// </summary>
        private static XWPFHyperlinkRun CreateHyperlinkRun(XWPFParagraph paragraph, string uri)
        {
            var rId = paragraph.Document.GetPackagePart().AddExternalRelationship(uri, XWPFRelation.HYPERLINK.Relation).Id;
            return paragraph.CreateHyperlinkRun(rId);
        }
    }
}
