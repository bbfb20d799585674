/*
 * Changes the system type of the pipes in the given selection. It cuts their connections to
 * elements outside the selection and divides their system when that is possible. It then sets the
 * new type on each pipe and rejoins the cut connectors, all inside one transaction. Any exception
 * outside the per-pipe step shows a message and leaves the transaction uncommitted, so the model
 * is rolled back.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ChangeSystemTypeEvent : ExternalEventWrapper<ChangeSystemTypeModel>
    {
        public override void Execute(UIApplication app, ChangeSystemTypeModel args)
        {
            Document doc = app.ActiveUIDocument.Document;
            List<Element> utilitiesAndTubes = args.Elements;
            ElementId systemTypeId = args.SystemType.Id;

            List<Pipe> pipes = new List<Pipe>();
            List<List<Connector>> cutConnections = new List<List<Connector>>();

            try
            {
                using (Transaction t1 = new Transaction(doc, "Disconnect pipes"))
                {
                    t1.Start();

                    List<ElementId> idList = utilitiesAndTubes.Select(x => x.Id).ToList();
                    // This is an exact runtime-type comparison, so only Pipe elements get the new
                    // type. The other selected elements only count as inside the selection for the
                    // disconnect step.
                    pipes = utilitiesAndTubes.Where(x => x.GetType() == typeof(Pipe)).Cast<Pipe>().ToList();

                    // Returns two connector lists paired by position. Index 0 and index 1 hold the
                    // two sides of each cut joint, and the loop below rejoins them.
                    cutConnections = ChangeSystemTypeCommand.DisconnectFromElementsOutsideList(pipes, idList);

                    // With no pipes in the selection, First throws and the outer catch reports it.
                    if (pipes.First().MEPSystem.IsSystemDividable())
                    {
                        pipes.First().MEPSystem.DivideSystem(doc);
                    }

                    // The model is regenerated so the disconnection and the division take effect
                    // before the system type is set.
                    doc.Regenerate();

                    foreach (var pipe in pipes)
                    {
                        try
                        {
                            pipe.SetSystemType(systemTypeId);
                        }
                        catch (Exception e)
                        {
                            // The second argument is the caption. A failure on one pipe does not
                            // stop the others.
                            MessageBox.Show("Não foi possível alterar", e.Message);
                        }

                    }

                    for (int i = 0; i < cutConnections[0].Count; i++)
                    {
                        cutConnections[0][i].ConnectTo(cutConnections[1][i]);
                    }

                    t1.Commit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível alterar", ex.Message);
            }
            

        }
    }
}
