/*
 * Builds a calculation memorial as a Word document from two template files kept next to the
 * running assembly. The first table of memorialcalculo.docx is copied once per sanitary unit,
 * filled with a title and one row per section, and written into consecutive table slots. The
 * second template table is then put in the slot after them. The result is saved to fileName and
 * merged with memorialcalculotexto.docx. It is then reopened from fileName so its first body
 * element can be dropped and its XXX placeholders filled in order, and saved again. fileName is
 * thus written twice, and tool usage is recorded only if no early return or uncaught exception
 * stops the run.
 */
using NPOI.OpenXml4Net.OPC;
using NPOI.OpenXmlFormats.Dml.WordProcessing;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.Util;
using NPOI.XWPF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using System.Windows;
using System.Diagnostics;
using System.Windows.Documents;
using elletor.res;

namespace elletor.core
{
    public class ExportMemorialData
    {
        /// <summary>
        /// Each memorialUTs entry yields one table, and a null waterDistributionData leaves the
        /// placeholders untouched. A failure to open the template or to do the first save shows a
        /// message box and returns early. Errors in the merge, the reload or the second save are
        /// not caught here and reach the caller.
        /// </summary>
        public static void ExportToWord(List<SanitaryUnitMemorial> memorialUTs, string fileName, List<string> waterDistributionData)
        {
            // The template is looked up in the folder of the executing assembly, not in the
            // working directory.
            string filePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "//" + @"memorialcalculo.docx";


            XWPFDocument _doc;

            try
            {
                // The read-only attribute is cleared before opening. GetAttributes throws when the
                // file is missing, which lands in the catch below and shows the same message.
                FileAttributes attributes = File.GetAttributes(filePath);
                if (attributes.HasFlag(FileAttributes.ReadOnly))
                    File.SetAttributes(filePath, attributes & ~FileAttributes.ReadOnly);

                using (FileStream file = File.OpenRead(filePath))
                {
                    _doc = new XWPFDocument(new FileInputStream(file));
                    file.Dispose();
                }
            }
            catch
            {
                // No output has been written yet, so returning here leaves fileName as it was.
                MessageBox.Show("Não foi possível abrir o arquivo de template " + filePath + ". Verifique se o arquivo nesse diretório está desbloqueado.");
                return;
            }

            int count = 0;
            // Only drives the header shading loop for AQ units. Data rows index their 19 cells
            // explicitly, so a template with another column count needs both places changed.
            int numberOfColumns = 19;

            List<XWPFTable> tables = new List<XWPFTable>();
            // Table 0 is the per-unit layout: row 0 holds the title in cell 0, rows 1 and 2 are
            // headers, and row 3 is a template row that is deleted once the data rows are
            // appended.
            XWPFTable originalTable = _doc.GetTableArray(0);

            // Kept as the raw CT_Tbl so each unit starts from a fresh copy. Only the copies are
            // edited, so this stays blank even after slot 0 is replaced.
            CT_Tbl templateTable = originalTable.GetCTTbl();

            // Held by reference before the loop because the second unit's table overwrites slot 1.
            // It is put back into the slot after the last unit table once the loop ends.
            XWPFTable waterDistributionTable = _doc.GetTableArray(1);

            
            //Preencher N tabelas criadas a paritr do template com os dados de memoria de calculo
            foreach (SanitaryUnitMemorial unit in memorialUTs)
            {
                // From the second unit on, an empty table is appended to add one more slot, and
                // SetTable(count) after filling writes this unit's copy into slot count. With
                // three units the slots go [U0, W] → [U0, U1, empty] → [U0, U1, U2, empty], and
                // the closing SetTable puts W into slot 3. With one unit, W simply stays in slot
                // 1.
                if (count > 0)
                    _doc.CreateTable();

                // The copy only enters the body through SetTable at the end of this pass. After
                // the section rows are added, RemoveRow(3) drops the template row that precedes
                // them. The last cell written is then shaded #D0CECE: cell 18 of the final section
                // row or, for a unit with no sections, the title cell (row 2, cell 18 when the
                // unit is AQ).
                tables.Add(new XWPFTable(templateTable.Copy(), _doc));


                //linha 01 do template
                XWPFTableRow tableRow = tables[count].GetRow(0);
                XWPFTableCell tableCell = tableRow.GetCell(0);

                string title = unit.Name + " - " + unit.Level;
                // Ambient is appended unless it is exactly "-". For example, Name "UT1", Level
                // "L2" and Ambient "-" give "UT1 - L2".
                if (unit.Ambient != "-")
                {
                    title += " - " + unit.Ambient;
                }


                tableCell.SetText(title);

                //Preencher trecho do material AQ com cor
                if (unit.isAQ)
                {
                    // AQ units get a red title cell and a lighter red across both header rows,
                    // columns 0 to 18. This requires template rows 1 and 2 to have at least 19
                    // cells.
                    tableCell.SetColor("#BA2C2C");
                   
                    for (int i = 0; i < numberOfColumns; i++)
                    {
                        tableRow = tables[count].GetRow(1);
                        tableCell = tableRow.GetCell(i);
                        tableCell.SetColor("#D44C4C");

                        tableRow = tables[count].GetRow(2);
                        tableCell = tableRow.GetCell(i);
                        tableCell.SetColor("#D44C4C");
                    }
                }

                //Preencher N linhas com os dados dos sections (trechos)
                foreach (Section_Data section in unit.sections)
                {
                    //Adicionar linha na tabela a paritr do template
                    tableRow = tables[count].CreateRow();
                    // CreateRow appends at the end of the copied table, after the template rows.
                    // The height of 400 is in twentieths of a point, i.e. 20 pt.
                    tableRow.Height = 400;
                    //criar células
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();

                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();
                    tableRow.AddNewTableCell();

                    //Preencher
                    tableCell = tableRow.GetCell(0);
                    // Each data cell gets the same treatment before its text is set: centred
                    // vertically, a light grey fill, and a single grey bottom border of size 3
                    // (eighths of a point).
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.Name);
                    // Only cells 0, 17 and 18 have a paragraph style set; the other cells keep the
                    // default.
                    XWPFParagraph Paragrafo = tableCell.GetParagraphArray(0);
                    Paragrafo.Style = "PargrafodaLista1";

                    tableCell = tableRow.GetCell(1);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    // Values use "0.##", which gives at most two decimals, drops trailing zeros
                    // and uses the current culture's decimal separator. So 3.456 shows as 3.46 and
                    // 2.0 as 2.
                    tableCell.SetText(section.Peso.ToString("0.##"));

                    tableCell = tableRow.GetCell(2);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.Q.ToString("0.##"));

                    tableCell = tableRow.GetCell(3);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.Qlmin.ToString("0.##"));

                    tableCell = tableRow.GetCell(4);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.DN.ToString("0.##"));

                    tableCell = tableRow.GetCell(5);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.DI.ToString("0.##"));

                    tableCell = tableRow.GetCell(6);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.V.ToString("0.##"));

                    tableCell = tableRow.GetCell(7);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.Hinicial.ToString("0.##"));

                    tableCell = tableRow.GetCell(8);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.Hfinal.ToString("0.##"));

                    tableCell = tableRow.GetCell(9);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.DH.ToString("0.##"));

                    tableCell = tableRow.GetCell(10);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.PCun.ToString("0.##"));

                    tableCell = tableRow.GetCell(11);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.LReal.ToString("0.##"));

                    tableCell = tableRow.GetCell(12);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.LEq.ToString("0.##"));

                    tableCell = tableRow.GetCell(13);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.Ltotal.ToString("0.##"));

                    tableCell = tableRow.GetCell(14);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.PCd.ToString("0.##"));

                    tableCell = tableRow.GetCell(15);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.PCl.ToString("0.##"));

                    tableCell = tableRow.GetCell(16);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.PCt.ToString("0.##"));

                    tableCell = tableRow.GetCell(17);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.Pmontante.ToString("0.##"));
                    Paragrafo = tableCell.GetParagraphArray(0);
                    // The upstream value picks the style by range: below 0 gives PargrafodaLista2,
                    // from 0 up to but not including 1 gives PargrafodaLista3, and 1 or more gives
                    // PargrafodaLista1. So both 0 and 0.5 give Lista3.
                    if (section.Pmontante < 0)
                        Paragrafo.Style = "PargrafodaLista2";
                    else
                        if (section.Pmontante < 1) Paragrafo.Style = "PargrafodaLista3";
                    else Paragrafo.Style = "PargrafodaLista1";

                    tableCell = tableRow.GetCell(18);
                    tableCell.SetVerticalAlignment(XWPFTableCell.XWPFVertAlign.CENTER);
                    tableCell.SetColor("#F2F2F2");
                    tableCell.SetBorderBottom(XWPFTable.XWPFBorderType.SINGLE, 3, 0, "#A6A6A6");
                    tableCell.SetText(section.Pjusante.ToString("0.##"));
                    Paragrafo = tableCell.GetParagraphArray(0);
                    // This test uses <= 0, so exactly 0 gets PargrafodaLista2 here, while the same
                    // value in the upstream column gets PargrafodaLista3. A value of 0.4 gives
                    // Lista3 and 1.2 gives Lista1.
                    if (section.Pjusante <= 0)
                        Paragrafo.Style = "PargrafodaLista2";
                    else
                        if (section.Pjusante < 1) Paragrafo.Style = "PargrafodaLista3";
                    else Paragrafo.Style = "PargrafodaLista1";


                }
                //Remover linha do template
                tables[count].RemoveRow(3);

                //pintar cinza escuro a última célula preenchida
                tableCell.SetColor("#D0CECE");

                //Atualizar as tables no docx
                _doc.SetTable(count, tables[count]);

                //Criar e preencher paragrafos no docx
                XWPFParagraph paragraph = _doc.CreateParagraph();
                // Each pass appends a paragraph holding a carriage return to the body.
                XWPFRun Run = paragraph.CreateRun();
                Run.AddCarriageReturn();

                // count is both the index into tables and the slot passed to SetTable, so it must
                // advance exactly once per unit.
                count++;
            }

            //Atualizar a última table (linhas de RGB) no docx
            _doc.SetTable(count, waterDistributionTable);

            //salvar o novo documento no arquivo escolhido
            try
            {
                // This first save holds only the tables, and FileMode.Create truncates any
                // existing file. Any write failure is reported as the folder being in use and ends
                // the method before the merge.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    _doc.Write(fs);
                    fs.Close();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Não é possível salvar o arquivo pois o diretório selecionado está em uso.");
                _doc.Close();
                return;
            }

            // The template document is closed before the text template is processed.
            _doc.Close();

            //mesclando texto com tabela de memoria de calculo

            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "//" + @"memorialcalculotexto.docx";
            // Clearing read-only on the text template is best effort: any error is swallowed and
            // the merge is attempted anyway.
            try
            {
                FileAttributes attributes = File.GetAttributes(path);
                if (attributes.HasFlag(FileAttributes.ReadOnly))
                    File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
            }
            catch { }

            // fileName is read back right after this call, so the merged result must be in
            // fileName when it returns.
            WordUtils.Merge(fileName, path);

            // The merged file is reopened for editing, since the earlier _doc is already closed.
            using (FileStream file = File.OpenRead(fileName))
            {
                _doc = new XWPFDocument(new FileInputStream(file));
                file.Dispose();
            }

            //remover o primeiro paragrafo pois causava quebra de linha na primeira pagina.
            _doc.RemoveBodyElement(0);

            //adicionar dados de rede de agua nos placeholders do texto do memorial de calculo
            if (waterDistributionData != null)
            {
                // position walks waterDistributionData in document order, and each run containing
                // XXX consumes the next entry. With entries ["12.5", "3"], the first matching run
                // gets 12.5 and the next gets 3.
                int position = 0;
                foreach (XWPFParagraph paragraph in _doc.Paragraphs)
                {
                    List<XWPFRun> runs = paragraph.Runs.ToList();
                    foreach (XWPFRun run in runs)
                    {
                        // Only the run's first text element is inspected, so XXX split across two
                        // runs, or sitting in a later text element, is not found.
                        string text = run.GetText(0);
                        if (text != null && text.Contains("XXX"))
                        {
                            try
                            {
                                // Replace swaps every XXX in the run for the same entry, and
                                // position advances once per run. Once the list runs out, the
                                // indexer throws and the catch leaves the run unchanged. position
                                // then stops, so every later placeholder keeps XXX.
                                text = text.Replace("XXX", waterDistributionData[position]);
                                run.SetText(text, 0);
                                position++;
                            }
                            catch { }
                        }
                    }
                }
            }

            //salvando documentos mesclados
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                // Overwrites fileName with the merged, filled document. Unlike the first save,
                // this one is not wrapped in a try.
                _doc.Write(fs);
                fs.Close();
            }
            _doc.Close();

            try
            {
                // Opens the saved file with its associated application. A launch failure only
                // shows a message because the file is already written, and the tool usage is still
                // recorded afterwards.
                Process.Start(fileName);
            }
            catch (Exception e1)
            {
                System.Windows.MessageBox.Show(e1.Message, "Não foi possível salvar o arquivo.");
            }

            //Contabilizar uso desta ferramenta
            UseInfo.AddToolUseInfo(ToolsCode.ExportarMemorialCalculo.ToString());
        }
    }
}
