/*
 * Revit command that checks the logged-in account, then, for each room in the active document,
 * gathers the conduits and conduit fittings found for that room. It groups them into connected
 * runs by matching connector positions and splits each run into horizontal and vertical elements.
 * Grouping is a breadth-first search over one room's elements, and splitting reads each grouped
 * element's connector directions. Both helpers are static and keep no state between rooms, so each
 * room is handled on its own.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;



namespace elletor.core
{
    /// <summary>
    /// Manual mode leaves any transaction to the command itself; the code here only reads the model
    /// and opens none.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class SetConduitSize : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {



            // When no user is logged in, both account checks are skipped and the command goes on
            // to the rooms.
            User user = LoginResponse.User;

            if (user != null && !user.IsActive)
            {
                TaskDialog.Show("Conta não ativada", "Ative sua conta para utilizar essa ferramenta");
                var loginPage = new LoginPage();
                loginPage.ShowDialog();
                return Result.Failed;
            }

            user = LoginResponse.User;
            if (user != null && !user.IsPremium && !user.FreeTrial)
            {
                TaskDialog.Show("Recurso Premium", "Faça o upgrade da sua conta para a versão premium para utilizar essa ferramenta.");

                var becomePremiumWindow = new BecomePremiumWindow();
                becomePremiumWindow.ShowDialog();
                return Result.Failed;
            }

            // Get current document
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            var rooms = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Rooms)
            .WhereElementIsNotElementType()
            .Cast<Room>()
            .ToList();

            foreach (var room in rooms)
            {
                // Conduit fittings are collected by their box, and conduits, the linear elements,
                // by the room their ends lie in.
                var fittingCategories = new List<BuiltInCategory>
                {
                    BuiltInCategory.OST_ConduitFitting
                };

                var conduitCategories = new List<BuiltInCategory>
                {
                    BuiltInCategory.OST_Conduit
                };

                var elementsInRoom = RoomUtils.GetElementsInRoom(room, fittingCategories, conduitCategories);

                // Revit measures length in feet, so 0.01 is about 3 mm: connector origins closer
                // than that count as joined.
                var groups = GroupElementsByConnectorCoordinates(elementsInRoom, 0.01);

                SeparateHorizontalVertical(groups);


            }

            return Result.Succeeded;


        }



        /// <summary>
        /// Finds connected components: an element joins a group when any of its connectors lies
        /// within tolerance of a connector of an element already in the group, so linkage is
        /// transitive. Every distinct input element ends up in exactly one group, an element with
        /// no connectors stays alone, and empty input gives an empty list. Example: conduit A ends
        /// at (0,0,0), fitting F has connectors at (0.005,0,0) and (1,0,0), and conduit B starts at
        /// (1,0,0); A seeds, F joins at distance 0.005, then B joins at distance 0 when F is
        /// dequeued.
        /// </summary>
        public static List<List<Element>> GroupElementsByConnectorCoordinates(IList<Element> elements, double tolerance)
        {
            var groups = new List<List<Element>>();
            var elementsSet = new HashSet<Element>(elements);

            while (elementsSet.Count > 0)
            {
                var seed = elementsSet.First();
                elementsSet.Remove(seed);

                var currentGroup = new HashSet<Element> { seed };
                var queue = new Queue<Element>();
                queue.Enqueue(seed);

                while (queue.Count > 0)
                {
                    var current = queue.Dequeue();
                    var currentConnectors = PipeSystemUtils.GetConnectors(current) as ConnectorSet;

                    // An element without connectors links nothing further but stays in the group
                    // it was reached from.
                    if (currentConnectors == null || currentConnectors.Size == 0)
                        continue;


                    // Iterates over a copy because matched candidates are removed from elementsSet
                    // inside this loop.
                    var remaining = elementsSet.ToList();
                    foreach (var candidate in remaining)
                    {
                        var candidateConnectors = PipeSystemUtils.GetConnectors(candidate) as ConnectorSet;

                        if (candidateConnectors == null)
                            continue;

                        foreach (Connector conn1 in currentConnectors)
                        {
                            var pt1 = conn1.Origin;

                            if (pt1 == null)
                                continue;

                            foreach (Connector conn2 in candidateConnectors)
                            {
                                var pt2 = conn2.Origin;
                                // The comparison is strict: origins exactly tolerance apart are
                                // not joined.
                                if (pt1.DistanceTo(pt2) < tolerance)
                                {
                                    currentGroup.Add(candidate);
                                    queue.Enqueue(candidate);
                                    elementsSet.Remove(candidate);
                                    break;
                                }
                            }
                        }
                    }
                }

                groups.Add(currentGroup.ToList());
            }

            return groups;
        }

        /// <summary>
        /// Returns one (horizontal, vertical) pair per group, in group order. An element counts as
        /// horizontal as soon as one connector points nearly level; otherwise it is vertical,
        /// including one with an empty connector set. An element whose connectors come back null
        /// lands in neither list.
        /// </summary>
        public static List<Tuple<List<Element>, List<Element>>> SeparateHorizontalVertical(List<List<Element>> groups)
        {
            var result = new List<Tuple<List<Element>, List<Element>>>();

            foreach (var group in groups)
            {
                var horizontal = new List<Element>();
                var vertical = new List<Element>();

                foreach (var el in group)
                {
                    var connectors = PipeSystemUtils.GetConnectors(el) as ConnectorSet;
                    if (connectors == null)
                        continue;

                    bool isHorizontal = false;

                    foreach (Connector conn in connectors)
                    {
                        // BasisZ is the connector's unit direction; |Z| below 0.1 means less than
                        // about 6 degrees from horizontal, up or down.
                        if (Math.Abs(conn.CoordinateSystem.BasisZ.Z) < .1)
                        {
                            horizontal.Add(el);
                            isHorizontal = true;
                            break;
                        }
                    }

                    if (!isHorizontal)
                    {
                        vertical.Add(el);
                    }
                }

                result.Add(new Tuple<List<Element>, List<Element>>(horizontal, vertical));
            }


            return result;
        }
    }
}
