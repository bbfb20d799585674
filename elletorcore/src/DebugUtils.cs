/*
 * Turns lists of Revit elements, strings and numbers into numbered text and shows it in a Revit
 * TaskDialog titled by the caller's tipo argument. ListElements is the exception: it returns the
 * text instead of showing it. Each method builds its result by appending to one string inside
 * nested loops, adding a header per inner list and a counter from 1 per item. For example,
 * PrintMatrixI with [[5, 7]] yields the lines "Lista: 1", "1- 5" and "2- 7". An empty list gives
 * an empty dialog body, and a null list throws.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace elletor.core
{
    public class DebugUtils
    {
        /// <summary>
        /// Three levels: each outer list gets a "Matriz" header, each middle list a "Lista" header
        /// numbered again from 1 inside its parent, and each element is shown by its Name.
        /// </summary>
        public static void PrintMatrixMatrix(List<List<List<Element>>> myMatrix, string tipo)
        {
            string strRes = "";
            for (var i = 0; i < myMatrix.Count; i++)
            {
                strRes += "Matriz: " + (i + 1) + "\n";
                for (var j = 0; j < myMatrix[i].Count; j++)
                {
                    strRes += "Lista: " + (j + 1) + "\n";
                    for (var k = 0; k < myMatrix[i][j].Count; k++) strRes += (k + 1) + " -" + myMatrix[i][j][k].Name + "\n";
                }
            }

            TaskDialog.Show(tipo, strRes);
        }

        public static void PrintMatrixMatrixS(List<List<List<string>>> myMatrix, string tipo)
        {
            string strRes = "";
            for (var i = 0; i < myMatrix.Count; i++)
            {
                strRes += "Matriz: " + (i + 1) + "\n";
                for (var j = 0; j < myMatrix[i].Count; j++)
                {
                    strRes += "Lista: " + (j + 1) + "\n";
                    for (var k = 0; k < myMatrix[i][j].Count; k++) strRes += (k + 1) + " -" + myMatrix[i][j][k] + "\n";
                }
            }

            TaskDialog.Show(tipo, strRes);
        }

        /// <summary>
        /// Numbers are formatted with the current culture, so 1.5 appears as 1,5 when the user's
        /// culture uses a decimal comma.
        /// </summary>
        public static void PrintMatrixD(List<List<double>> myMatrix, string tipo)
        {
            string strRes = "";
            for (var j = 0; j < myMatrix.Count; j++)
            {
                strRes += "Lista: " + (j + 1) + "\n";
                for (var k = 0; k < myMatrix[j].Count; k++) strRes += (k + 1) + "- " + myMatrix[j][k].ToString(CultureInfo.CurrentCulture) + "\n";
            }

            TaskDialog.Show(tipo, strRes);
        }
        public static void PrintListOfElementInfo(List<ElementInfoPost> list)
        {
            string strRes = "";

            for (int i = 0; i < list.Count; i++)
            {
                // Each entry is counter, name, quantity and then the unit written straight after
                // the quantity; no line break is appended between entries.
                strRes += (i + 1) + " - " + list[i].Name + "  : " + list[i].Quantity + list[i].Unity;
            }
            TaskDialog.Show("Resultado", strRes);
        }
        public static void PrintMatrixE(List<List<Element>> myMatrix, string tipo)
        {
            string strRes = "";
            for (var j = 0; j < myMatrix.Count; j++)
            {
                strRes += "Lista: " + (j + 1) + "\n";
                for (var k = 0; k < myMatrix[j].Count; k++) strRes += (k + 1) + "- " + myMatrix[j][k].Name + "\n";
            }

            TaskDialog.Show(tipo, strRes);
        }

        /// <summary>
        /// Uses the same numbered layout under a fixed header but returns the text for the caller
        /// to display; each line comes from ElementUtils.GetFamilyNameAndType rather than the
        /// element's Name.
        /// </summary>
        public static string ListElements(List<Element> myList)
        {
            string strRes = "Elementos a montante:\n\n";

            for (var k = 0; k < myList.Count; k++) { 
                strRes += (k + 1) + "- " + ElementUtils.GetFamilyNameAndType(myList[k]) + "\n";
            }

            return strRes;

        }

        public static void PrintMatrixS(List<List<string>> myMatrix, string tipo)
        {
            string strRes = "";
            for (var j = 0; j < myMatrix.Count; j++)
            {
                strRes += "Lista: " + (j + 1) + "\n";
                for (var k = 0; k < myMatrix[j].Count; k++) strRes += (k + 1) + "- " + myMatrix[j][k] + "\n";
            }

            TaskDialog.Show(tipo, strRes);
        }

        public static void PrintMatrixI(List<List<int>> myMatrix, string tipo)
        {
            string strRes = "";
            for (var j = 0; j < myMatrix.Count; j++)
            {
                strRes += "Lista: " + (j + 1) + "\n";
                for (var k = 0; k < myMatrix[j].Count; k++) strRes += (k + 1) + "- " + myMatrix[j][k] + "\n";
            }

            TaskDialog.Show(tipo, strRes);
        }

        /// <summary>
        /// Shows only element names, without the family and type lookup that ListElements does.
        /// </summary>
        public static void PrintListE(List<Element> myList, string tipo)
        {
            string strRes = "";
            for (var k = 0; k < myList.Count; k++) strRes += (k + 1) + "- " + myList[k].Name + "\n";

            TaskDialog.Show(tipo, strRes);
        }
        public static void PrintListD(List<double> myList, string tipo)
        {
            string strRes = "";
            for (var k = 0; k < myList.Count; k++) strRes += (k + 1) + "- " + myList[k].ToString(CultureInfo.CurrentCulture) + "\n";

            TaskDialog.Show(tipo, strRes);
        }
        public static void PrintListS(List<string> myList, string tipo)
        {
            string strRes = "";
            for (var k = 0; k < myList.Count; k++) strRes += (k + 1) + "- " + myList[k] + "\n";

            TaskDialog.Show(tipo, strRes);
        }

        public static void PrintListSNoNumbering(List<string> myList, string tipo)
        {
            // Aggregate starts from an empty string and appends each item followed by a newline,
            // so ["a", "b"] gives two lines with no counters.
            string strRes = myList.Aggregate("", (current, t) => current + (t + "\n"));

            TaskDialog.Show(tipo, strRes);
        }
    }
}
