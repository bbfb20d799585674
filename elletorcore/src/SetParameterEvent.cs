/*
 * Writes int, double or string values to named parameters of element lists inside a transaction.
 * SetParameterVariables carries one parameter name, its elements and the value; SetParameterEvent
 * runs a batch either from a direct call with a UIApplication or as an external event through
 * Execute.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Windows;

namespace elletor.core
{
    /// <summary>
    /// Only the value arguments given to the constructor are non-null; the others stay null and are
    /// not written.
    /// </summary>
    public class SetParameterVariables
    {
        public List<Element> elements { get; set; }
        public int? valueInt { get; set; }
        public double? valueDouble { get; set; }
        public string valueString { get; set; } = null;
        public string paramName { get; set; }
        public SetParameterVariables(List<Element> elements, string paramName, int? valueInt = null, double? valueDouble = null, string valueString = null)
        {
            this.elements = elements;
            this.paramName = paramName;
            this.valueDouble = valueDouble;
            this.valueInt = valueInt;
            this.valueString = valueString;
        }
    }

    public class SetParameterEvent : ExternalEventWrapper<List<SetParameterVariables>>
    {
        /// <summary>
        /// Needs an open transaction; a value type left null is skipped, and when several are set
        /// each is written in turn in the order double, int, string.
        /// </summary>
        public static bool SetParameters(List<SetParameterVariables> args)
        {
            foreach (var arg in args)
            {
                if (arg.valueDouble.HasValue)
                {
                    foreach (var element in arg.elements)
                    {
                        // If an element lacks the named parameter, LookupParameter returns null
                        // and this call throws, which ends the whole batch.
                        element.LookupParameter(arg.paramName).Set(arg.valueDouble.Value);
                    }
                }

                if (arg.valueInt.HasValue)
                {
                    foreach (var element in arg.elements)
                    {
                        element.LookupParameter(arg.paramName).Set(arg.valueInt.Value);
                    }
                }

                if (arg.valueString != null)
                {
                    foreach (var element in arg.elements)
                    {
                        element.LookupParameter(arg.paramName).Set(arg.valueString);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// On any exception the message is shown and false is returned; the transaction is disposed
        /// without a commit, so its changes are rolled back.
        /// </summary>
        public static bool SetParameters(UIApplication app, List<SetParameterVariables> args)
        {
            var doc = app.ActiveUIDocument.Document;
            try
            {
                using (var tr = new Transaction(doc))
                {
                    tr.Start("SetParameters");
                    SetParameters(args);
                    // Regenerates before commit so values that depend on the new parameters are
                    // updated in the same transaction.
                    doc.Regenerate();
                    tr.Commit();
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
        }
        /// <summary>
        /// Same sequence as the UIApplication overload, but any failure is only shown in a message
        /// box, with no result returned to the caller.
        /// </summary>
        public override void Execute(UIApplication app, List<SetParameterVariables> args)
        {
            var doc = app.ActiveUIDocument.Document;
            try
            {
                using (var tr = new Transaction(doc))
                {
                    tr.Start("SetParameters");
                    SetParameters(args);
                    doc.Regenerate();
                    tr.Commit();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }


}
