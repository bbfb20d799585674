/*
 * Downloads a zip of connection images, imports each PNG or JPG into the active Revit document as
 * an image type, and assigns an image to every pipe fitting, pipe accessory and plumbing fixture
 * instance whose family name and description contain all the words of that image's file name. The
 * local folder is cleared first. Then the archive is downloaded and unpacked, and the images are
 * imported in one transaction. A second transaction creates the image parameter if needed and
 * fills it. Two parallel lists carry the imported images and their file-name tokens between the
 * transactions, and a dialog reports how many values were set.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    public class AddConnectionImages : IExternalCommand
    {
        private readonly string zipFileUrl = Properties.Settings.Default.downloadsUrl + "img_inserir_imagens/img_conn.zip";
        /// <summary>
        /// Resolves to a res folder beside the running assembly, and both the downloaded zip and
        /// the extracted img_conn folder live under it.
        /// </summary>
        private readonly string destinationFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\res\";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;

            DirectoryInfo directory = new DirectoryInfo(destinationFolder + @"img_conn");

            // ExtractToDirectory throws when a target file already exists, so files left by an
            // earlier run are deleted first. Subfolders are left in place.
            if (directory.Exists)
            {
                foreach (var fileToDelete in directory.GetFiles()) //removendo imagens da pasta importada anteriormente
                {
                    fileToDelete.Delete();
                }
            }


            if (Api.DownloadFile(zipFileUrl, destinationFolder + "img_conn.zip") == false)
                return Result.Failed;


            try
            {
                // Entry names are read with code page 850. If extraction fails, only a message is
                // shown, and the method goes on with whatever files the folder already holds.
                ZipFile.ExtractToDirectory(destinationFolder + "img_conn.zip", destinationFolder + @"img_conn\", Encoding.GetEncoding(850));
            }
            catch (Exception)
            {

                MessageBox.Show("Não foi possível extrair os arquivos de imagem. Entre em contato com a equipe ElleTor.");
            }

            // EndsWith here is case-sensitive, so files ending in .PNG or .JPG are not picked up.
            var validFiles = Directory.GetFiles(destinationFolder + @"img_conn\").Where(x => x.EndsWith(".png") || x.EndsWith(".jpg"));

            var imagesList = new List<ImageType>();
            var validFilesFilteredList = new List<List<string>>();

            // Each lowercased file name is cut into tokens on these separators. For example,
            // "Joelho 90-PVC.png" yields joelho, 90 and pvc.
            string[] separators = { "-", "_", " ", "an_" };

            using (var t = new Transaction(doc))
            {
                t.Start("Import Images");
                // imagesList and validFilesFilteredList grow in the same try block, so index pos2
                // refers to the same file in both lists.
                foreach (var imPath in validFiles)
                {
                    ImageTypeOptions options = new ImageTypeOptions(imPath, false, ImageTypeSource.Import);
                    try
                    {
                        imagesList.Add(ImageType.Create(doc, options));
                        string[] parts = Path.GetFileNameWithoutExtension(imPath).ToLower().Split(separators, StringSplitOptions.RemoveEmptyEntries);
                        StringUtils.ReplaceAll(parts, "tê", "tê soldável");
                        validFilesFilteredList.Add(parts.ToList());
                    }
                    catch
                    {
                        MessageBox.Show("Não foi possível importar os arquivos de imagem. Entre em contato com a equipe ElleTor.");
                        // Returning here leaves the transaction uncommitted, so disposing it rolls
                        // back every image imported so far.
                        return Result.Failed;
                    }
                }

                t.Commit();
            }

            FilteredElementCollector collector = new FilteredElementCollector(doc);

            ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_PipeFitting,
                BuiltInCategory.OST_PipeAccessory,
                BuiltInCategory.OST_PlumbingFixtures
            });

            var familyInstances = collector.WherePasses(categoryFilter).WhereElementIsNotElementType().ToList();

            var familiesNamesAndDescription = familyInstances.Select(x => ElementUtils.GetFamilyName(x) + " " + x.LookupParameter("ElleTor: Descrição")?.AsString()).ToList();

            // The ordinal sign º is turned into the degree sign °, so a name written "90º" can
            // match a file token written "90°".
            familiesNamesAndDescription = familiesNamesAndDescription.Select(x => x.ToLower().Replace('º', '°')).ToList();

            // All returns true for an empty collection, so no parameter is created when there are
            // no instances.
            var imageParameterExists = familyInstances.All(x => x.LookupParameter("ElleTor: Imagem para tabela") != null);

            int count = 0;
            using (Transaction t = new Transaction(doc))
            {
                t.Start("Set Images");

                if (!imageParameterExists)
                {
                    ParametersUtils.CreateProjectParameter(doc, "ElleTor: Imagem para tabela", new ParamGroup("Invalido"), "Invalido", true, new List<Category>
                    {
                        Category.GetCategory(doc, BuiltInCategory.OST_PipeFitting),
                        Category.GetCategory(doc, BuiltInCategory.OST_PipeAccessory),
                        Category.GetCategory(doc, BuiltInCategory.OST_PlumbingFixtures)
                    },
                    new ParamType("Image"));
                }

                for (int pos1 = 0; pos1 < familiesNamesAndDescription.Count; pos1++)
                {
                    for (int pos2 = 0; pos2 < validFilesFilteredList.Count; pos2++)
                    {
                        // An image matches when every one of its tokens is a substring of the
                        // lowercased name and description. For example, the tokens joelho and 90
                        // match "joelho 90° pvc". An instance that matches several files is set
                        // once per match, and the last match wins. Because count grows on every
                        // set, it counts assignments, not distinct instances.
                        if (validFilesFilteredList[pos2].All(x => familiesNamesAndDescription[pos1].Contains(x)))
                        {
                            try
                            {
                                // If the instance lacks the parameter, LookupParameter returns
                                // null. That exception, or a rejected Set, is swallowed below and
                                // is not counted.
                                familyInstances[pos1].LookupParameter("ElleTor: Imagem para tabela").Set(imagesList[pos2].Id);
                                count++;
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                }
                t.Commit();
            }

            TaskDialog.Show("Imagens adicionadas", $"Foram adicionadas {count} imagens de famílias.");

            return Result.Succeeded;
        }
    }
}
