using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;
using System.IO;

namespace elletor.core
{
    /// <summary>
    /// Word documents (.docx) handled through NPOI.
    /// </summary>
    public static class WordUtils
    {
        /// <summary>
        /// Puts the body of the template document in front of the target document's content and
        /// saves the result over the target, which keeps its own styles and page settings.
        /// </summary>
        public static void Merge(string targetDocxPath, string templateDocxPath)
        {
            XWPFDocument target, template;
            using (FileStream file = File.OpenRead(targetDocxPath))
                target = new XWPFDocument(file);
            using (FileStream file = File.OpenRead(templateDocxPath))
                template = new XWPFDocument(file);

            CT_Body body = target.Document.body;
            CT_Body templateBody = template.Document.body;
            body.Items.InsertRange(0, templateBody.Items);
            body.ItemsElementName.InsertRange(0, templateBody.ItemsElementName);

            using (FileStream file = new FileStream(targetDocxPath, FileMode.Create))
                target.Write(file);
            target.Close();
            template.Close();
        }
    }
}
