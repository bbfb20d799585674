/*
 * Declares a class with no members in the elletor.core namespace.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace elletor.core
{
    public class ArrayUtils
    {

    }

}
