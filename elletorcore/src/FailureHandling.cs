/*
 * Posts Revit failure messages that flag model elements, so that Revit's failure processing
 * reports them when a transaction commits. Each method opens its own transaction, posts one
 * message per element using a FailureDefinitionId held in a static field of FailureTypes, and
 * commits. The commit is what hands the posted messages to Revit. The ids stay null until a
 * FailureTypes instance has been constructed, so that must happen before any call here. Any
 * exception is caught and shown in a dialog instead of reaching the caller.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace elletor.core
{
    /// <summary>
    /// Holds no state; every method is static and independent, and they differ only in which
    /// failure id they post and whether they take one element or a list.
    /// </summary>
    public class FailureHandling
    {
        /// <summary>
        /// Show error messages.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="doc"></param>
        public static void ShowCompEqError(List<Element> elements, Document doc)
        {
            // Any exception lands here and is shown in a dialog, so callers get no error back.
            // This includes a null list or element, or a transaction that cannot start.
            try
            {
                // Disposing an uncommitted transaction rolls it back, so an exception partway
                // through discards the messages already posted in it.
                using (Transaction t = new Transaction(doc, "Show Failures"))
                {
                    // PostFailure needs an open transaction, and the posted messages stay attached
                    // to it until commit.
                    t.Start();
                    
                    // An empty list posts nothing and the commit changes nothing. A duplicate
                    // element gets one message per occurrence.
                    foreach (Element element in elements)
                    {
                        // compEquivalente_idWarning is registered with Warning severity, while
                        // every other id posted in this class uses Error.
                        FailureMessage FM = new FailureMessage(FailureTypes.compEquivalente_idWarning);

                        FM.SetFailingElement(element.Id);

                        doc.PostFailure(FM);
                    }

                    // Revit processes failures at commit, showing the posted messages with their
                    // failing elements and the resolution registered in FailureTypes.
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erro", ex.Message);
            }
        }
        /// <summary>
        /// Show error messages.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="doc"></param>
        public static void ShowDoublePipeError(List<Element> elements, Document doc)
        {
            try
            {
                using (Transaction t = new Transaction(doc, "Show Failures"))
                {
                    t.Start();

                    foreach (Element element in elements)
                    {
                        // Same flow as ShowCompEqError; only the posted id differs, and this one
                        // is registered as an Error.
                        FailureMessage FM = new FailureMessage(FailureTypes.doublePipe_idWarning);

                        FM.SetFailingElement(element.Id);

                        doc.PostFailure(FM);
                    }

                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erro", ex.Message);
            }
        }
        /// <summary>
        /// Show error messages.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="doc"></param>
        public static void ShowDisconnectedTubeError(List<Element> elements, Document doc)
        {
            try
            {
                using (Transaction t = new Transaction(doc, "Show Failures"))
                {
                    t.Start();

                    foreach (Element element in elements)
                    {
                        // Posts tuboDesconectado_idWarning, registered as an Error, so the user
                        // must resolve it or cancel the commit.
                        FailureMessage FM = new FailureMessage(FailureTypes.tuboDesconectado_idWarning);

                        FM.SetFailingElement(element.Id);

                        doc.PostFailure(FM);
                    }

                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erro", ex.Message);
            }
        }
        /// <summary>
        /// Show error messages.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="doc"></param>
        public static void ShowPipeAccessorySysClassificationError(List<Element> elements, Document doc)
        {
            try
            {
                using (Transaction t = new Transaction(doc, "Show Failures"))
                {
                    t.Start();

                    foreach (Element element in elements)
                    {
                        // Same flow, posting connSysClassification_idWarning with Error severity.
                        FailureMessage FM = new FailureMessage(FailureTypes.connSysClassification_idWarning);

                        FM.SetFailingElement(element.Id);

                        doc.PostFailure(FM);
                    }

                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erro", ex.Message);
            }
        }
        /// <summary>
        /// Show error messages.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="doc"></param>
        public static void ShowSystemNameError(List<Element> elements, Document doc)
        {
            try
            {
                using (Transaction t = new Transaction(doc, "Show Failures"))
                {
                    t.Start();

                    foreach (Element element in elements)
                    {
                        // Same flow, posting tipoSistema_idWarning with Error severity.
                        FailureMessage FM = new FailureMessage(FailureTypes.tipoSistema_idWarning);

                        FM.SetFailingElement(element.Id);

                        doc.PostFailure(FM);
                    }

                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erro", ex.Message);
            }
        }
        /// <summary>
        /// Show error messages.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="doc"></param>
        public static void NoConnectorsError(Element element, Document doc)
        {
            // Takes a single element, so it posts exactly one message. A null element throws at
            // element.Id, and the exception is caught below.
            try
            {
                using (Transaction t = new Transaction(doc, "Show Failures"))
                {
                    t.Start();

                    FailureMessage FM = new FailureMessage(FailureTypes.noConnector_idWarning);

                    FM.SetFailingElement(element.Id);

                    doc.PostFailure(FM);

                    // Nothing else changes in this transaction, so cancelling the Error at commit
                    // only discards the message.
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erro", ex.Message);
            }
        }

    }
}
