/*
 * Walks a Revit piping network upstream from an element, one connector step at a time, and then
 * turns the elements it collects into lists of hydraulic values. The three upstream walkers call
 * NextElement or NextElementConn in a loop. They stop on a category id, a repeated element, a null
 * step or a counter cap, and return the collected list with an ErrorMessage, or null when the walk
 * ended normally. GetLEquivalenteAndDz reverses such a list and produces equivalent lengths and
 * height differences, merging consecutive non-pipe elements into one entry. The remaining numeric
 * methods combine parallel lists index by index and read the other lists up to the first list's
 * count, so every list passed with it must be at least that long.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;
using Point = Autodesk.Revit.DB.Point;
using Parameter = Autodesk.Revit.DB.Parameter;
using Transaction = Autodesk.Revit.DB.Transaction;


namespace elletor.core
{
    /// <summary>
    /// Holds no fields and keeps no state between calls; methods connect only through the lists one
    /// returns and another takes.
    /// </summary>
    internal class Methods
    {
        /// <summary>
        /// Only runs in a document with no open transaction that is not read-only, as editing a
        /// family requires. It edits the family, sets the part type
        /// and sets every connector to Global classification. Then it saves a copy to the temp
        /// folder and reloads it into doc. Any failure is swallowed.
        /// </summary>
        public static void EditConnectorSystemClassificationInFamily(FamilySymbol element, Document doc)
        {
            // IsModifiable is true while a transaction is open, and EditFamily cannot run then, so
            // the method returns without doing anything.
            if (doc.IsModifiable || doc.IsReadOnly)
                return;

            var family = element.Family;
            // EditFamily opens a separate family document; every edit below is made on familyDoc,
            // not on doc.
            var familyDoc = doc.EditFamily(family);
            var tempPath = System.IO.Path.GetTempPath();
            var fileName = familyDoc.Title + ".rfa";
            // GetTempPath ends with a directory separator, so plain concatenation gives a full
            // file path in the temp folder.
            var pathName = tempPath + fileName;
            var fc = new FilteredElementCollector(familyDoc);
            // The connectors are collected into a list before the transaction starts and are
            // modified inside it.
            var result = fc.OfClass(typeof(ConnectorElement)).ToList();
            // OwnerFamily is the family element inside the family document, and it carries the
            // part-type parameter changed below.
            var owner = familyDoc.OwnerFamily;
            try
            {
                using (var familyTransaction = new Transaction(familyDoc, "Change part type"))
                {
                    familyTransaction.Start();
                    // The bool returned by Set is not checked; a null parameter here throws and
                    // ends in the empty catch, so the family is then left open and not reloaded.
                    owner.get_Parameter(BuiltInParameter.IFAMILY_PART_TYPE_PARAM).Set(4);
                    if (result.Count > 0)
                    {
                        foreach (ConnectorElement connectorElement in result)
                        {
                            connectorElement.SystemClassification = MEPSystemClassification.Global;
                        }
                    }
                    // Commit comes before SaveAs so that the saved copy, and therefore the
                    // reloaded family, contains the new part type and classifications.
                    familyTransaction.Commit();
                }
                familyDoc.SaveAs(pathName);
                // The family is loaded from familyDoc into doc; the FamilyOption instance is
                // passed as the load options for overwrite decisions.
                familyDoc.LoadFamily(doc, new FamilyOption());
                // Close(false) discards the family document without saving it again; these two
                // steps are skipped if any earlier step throws.
                familyDoc.Close(false);
                familyDoc.Dispose();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Walks upstream from myelement, which is not added to the result, until it reaches
        /// category -2001160 (a normal end with error null) or a stop condition sets error. The
        /// first element found is at index 0.
        /// </summary>
        public static (List<Element>, ErrorMessage) GetElementsUpstream(Element myelement)
        {
            ErrorMessage error = null;
            List<Element> result = new List<Element>();
            List<ElementId> visitedIds = new List<ElementId>();
            Element next = myelement;
            // cont is raised once per step and once more per accepted element, so it grows by 2
            // per element; the cap check breaks when cont reaches 1002, after 501 elements were
            // added.
            int cont = 0;
            while (true)
            {
                if (cont > 1000)
                {
                    // At this point next is the last element that was added, so the error points
                    // at it.
                    error = new ErrorMessage("end of loop", next.Id);
                    break;
                }
                Element last;
                try
                {
                    // last is set before the step, so when NextElement throws, next still holds
                    // the element whose step failed, and the catch names it.
                    last = next;
                    next = NextElement(next);
                    cont++;
                }
                catch
                {
                    error = new ErrorMessage("Provavelmente um erro de direção no elemento " + next.Name, next.Id);
                    break;
                }
                if (next == null)
                {
                    // next is null here, so next?.Id passes a null id; only the message names the
                    // element (last) where the walk broke off.
                    error = new ErrorMessage("Desconexão ou tipo de sistema diferente no elemento " + last.Name, next?.Id);
                    break;
                }
                // Reaching category -2008043 always ends the walk with an error. When the element
                // before it has category -2008055, the message instead asks for that family's
                // connectors to be set to Global, which is the change
                // EditConnectorSystemClassificationInFamily makes.
                if (-2008043 == next.Category.Id.IntegerValue)
                {
                    if (-2008055 == last.Category.Id.IntegerValue)
                    {
                        error = new ErrorMessage("Acessório de tubo com classificação de sistema de conectores errada:  " + last.Name + ".\nEdite classificação de sistema dos conectores da família para 'Global' e o tipo de parte para 'Quebra em'.", next.Id);
                        break;
                    }
                    error = new ErrorMessage("A categoria do ultimo elemento não pode ser do tipo Tubulação: " + next.Name, next.Id);
                    break;
                }
                // A repeated id means the connections lead back to an element already collected;
                // the walk stops instead of cycling until the cap.
                if (visitedIds.Contains(next.Id))
                {
                    error = new ErrorMessage("Elemento Duplicado ou sem vazão: " + next.Name, next.Id);
                    break;
                }
                else
                {
                    cont++;
                    visitedIds.Add(next.Id);
                    result.Add(next);
                }

                // This check comes after the add, so the element of category -2001160 is included
                // as the last item of the result.
                if (-2001160 == next.Category.Id.IntegerValue)
                {
                    break;
                }
            }
            return new(result, error);
        }
        /// <summary>
        /// Same walk as GetElementsUpstream, with three differences: the first step may start from
        /// the given connector, the walk ends normally at category -2008049, and category -2008043
        /// always gives the same error, with the id of the element before it.
        /// </summary>
        public static (List<Element>, ErrorMessage) GetFirstConnUpstream(Element myelement, Connector conn = null)
        {
            ErrorMessage error = null;
            List<Element> result = new List<Element>();
            List<ElementId> visitedIds = new List<ElementId>();
            Element next = myelement;
            int cont = 0;
            while (true)
            {
                if (cont > 1000)
                {
                    error = new ErrorMessage("end of loop", next.Id);
                    break;
                }
                // last is assigned outside the try, so in the catch both last and next are the
                // element whose step threw.
                Element last = next;
                try
                {
                    // The given connector is used only on the very first step (cont is 0 only
                    // then); every later step goes through NextElement.
                    if (cont == 0 && conn is not null)
                        next = NextElementConn(next, conn);
                    else
                        next = NextElement(next);
                    cont++;
                }
                catch
                {
                    error = new ErrorMessage("Provavelmente um erro de direção no elemento " + last.Name, next.Id);
                    break;
                }
                if (next == null)
                {
                    // Unlike GetElementsUpstream, the error carries the id of the last reachable
                    // element instead of a null id.
                    error = new ErrorMessage("Desconexão ou tipo de sistema diferente no elemento " + last.Name, last.Id);
                    break;
                }
                if (-2008043 == next.Category.Id.IntegerValue)
                {
                    error = new ErrorMessage("A categoria do ultimo elemento não pode ser do tipo Tubulação: " + next.Name, last.Id);
                    break;
                }
                if (visitedIds.Contains(next.Id))
                {
                    error = new ErrorMessage("Elemento Duplicado ou sem vazão: " + next.Name, next.Id);
                    break;
                }
                else
                {
                    cont++;
                    visitedIds.Add(next.Id);
                    result.Add(next);
                }

                // The element of category -2008049 is added before this check, so it closes the
                // result list.
                if (-2008049 == next.Category.Id.IntegerValue)
                {
                    break;
                }
            }
            return new(result, error);
        }

        /// <summary>
        /// Same as GetFirstConnUpstream, except that conn is always used for the first step and the
        /// walk ends normally at category -2001160, as GetElementsUpstream does.
        /// </summary>
        public static (List<Element>, ErrorMessage) GetElementsUpstreamConn(Element myelement, Connector conn)
        {
            ErrorMessage error = null;
            List<Element> result = new List<Element>();
            List<ElementId> visitedIds = new List<ElementId>();
            Element next = myelement;
            int cont = 0;
            while (true)
            {
                if (cont > 1000)
                {
                    error = new ErrorMessage("end of loop", next.Id);
                    break;
                }
                Element last = next;
                try
                {
                    // conn is read on the first step regardless of its value, so callers must
                    // supply the connector to start from.
                    if (cont == 0)
                        next = NextElementConn(next, conn);
                    else
                        next = NextElement(next);
                    cont++;
                }
                catch
                {
                    error = new ErrorMessage("Provavelmente um erro de direção no elemento " + last.Name, next.Id);
                    break;
                }
                if (next == null)
                {
                    error = new ErrorMessage("Desconexão ou tipo de sistema diferente no elemento " + last?.Name, last?.Id);
                    break;
                }
                if (-2008043 == next.Category.Id.IntegerValue)
                {
                    error = new ErrorMessage("A categoria do ultimo elemento não pode ser do tipo Tubulação: " + next.Name, last.Id);
                    break;
                }
                if (visitedIds.Contains(next.Id))
                {
                    error = new ErrorMessage("Elemento Duplicado ou sem vazão: " + next.Name, next.Id);
                    break;
                }
                else
                {
                    cont++;
                    visitedIds.Add(next.Id);
                    result.Add(next);
                }

                if (-2001160 == next.Category.Id.IntegerValue)
                {
                    break;
                }
            }
            return new(result, error);
        }


        /// <summary>
        /// Returns the element one step upstream of elem, or null when there is none. The first
        /// pass takes the last piping connector that is not Out and returns the owner of a linked
        /// connector that belongs to another element. Any exception in that pass, including AllRefs
        /// on a null pipingConnector when every piping connector is Out, switches to the catch
        /// branch, which chooses the connector according to how many connectors elem has.
        /// </summary>
        private static Element NextElement(Element elem)
        {

            ConnectorManager conMngr = PipeSystemUtils.GetConnectorManager(elem);
            if (conMngr == null)
                return null;

            // When several piping connectors are not Out, the loop keeps the last one in
            // enumeration order.
            Connector pipingConnector = null;
            Element nextElement = null;
            var outDirection = FlowDirectionType.Out;

            try
            {
                ConnectorSet conjuntoConectores = conMngr.Connectors;
                foreach (Connector ownConnector in conjuntoConectores)
                {
                    if (ownConnector.Domain != Domain.DomainPiping)
                    { continue; }
                    if (ownConnector.Direction == outDirection)
                    { continue; }
                    pipingConnector = ownConnector;
                }

                // AllRefs also holds the connector's own link back to elem, which is skipped. If
                // several other owners are linked, the last one wins; if none are, null is
                // returned.
                foreach (Connector linkedConnector in pipingConnector.AllRefs)
                {
                    if (linkedConnector.Owner.Id.Equals(elem.Id))
                    {
                        continue;
                    }
                    // A linked owner whose Name equals this string stops the step with null
                    // instead of returning it.
                    if (linkedConnector.Owner.Name == "Autodesk.Revit.DB.Plumbing.Pipe")
                    {
                        return null;
                    }
                    nextElement = linkedConnector.Owner;
                }
                return nextElement;
            }
            catch
            {
                ConnectorSet conjuntoConectores = conMngr.Connectors;
                // Fallback: the number of connectors decides how the connector to follow is
                // chosen; every case skips PipingSystem owners, which are logical links rather
                // than neighbouring elements.
                switch (conjuntoConectores.Size)
                {
                    // With a single connector, its direction is ignored, so an element whose only
                    // connector is Out can still take a step.
                    case 1:
                        foreach (Connector ownConnector in conjuntoConectores)
                        {
                            if (ownConnector.Domain != Domain.DomainPiping)
                            { continue; }
                            pipingConnector = ownConnector;
                        }
                        if (pipingConnector == null)
                        {
                            return null;
                        }
                        // When the only reference is a PipingSystem, the connector has no physical
                        // neighbour and the step ends with null.
                        if (pipingConnector.AllRefs.Size == 1)
                            if (pipingConnector.AllRefs.Cast<Connector>().Any(c => c.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem)))
                                return null;
                        foreach (Connector linkedConnector in pipingConnector.AllRefs)
                        {
                            if (linkedConnector.Owner.Id.Equals(elem.Id))
                            {
                                continue;
                            }
                            if (linkedConnector.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem))
                            {
                                continue;
                            }
                            nextElement = linkedConnector.Owner;
                        }
                        return nextElement;
                    // Two connectors use the same non-Out filter as the first pass; if both are
                    // Out, pipingConnector stays null and null is returned.
                    case 2:
                        foreach (Connector ownConnector in conjuntoConectores)
                        {
                            if (ownConnector.Domain != Domain.DomainPiping)
                            { continue; }
                            if (ownConnector.Direction == outDirection)
                            { continue; }
                            pipingConnector = ownConnector;
                        }
                        if (pipingConnector == null)
                        {
                            return null;
                        }
                        if (pipingConnector.AllRefs.Size == 1)
                            foreach (Connector linkedConnector in pipingConnector.AllRefs)
                                if (linkedConnector.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem))
                                {
                                    return null;
                                }

                        foreach (Connector linkedConnector in pipingConnector.AllRefs)
                        {
                            if (linkedConnector.Owner.Id.Equals(elem.Id))
                            {
                                continue;
                            }
                           
                            if (linkedConnector.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem))
                            {
                                continue;
                            }
                            nextElement = linkedConnector.Owner;
                        }
                        return nextElement;
                    // Covers zero and three or more connectors; with zero, the loop does nothing
                    // and the null nextElement is returned.
                    default:
                        foreach (Connector ownConnector in conjuntoConectores)
                        {
                            if (ownConnector.Domain != Domain.DomainPiping)
                            { continue; }
                            if (ownConnector.Direction == outDirection)
                            { continue; }
                            pipingConnector = ownConnector;
                        }
                       
                        // nextElement is still null here, so this returns null just as the other
                        // cases do.
                        if (pipingConnector == null) { return nextElement; }

                        if (pipingConnector.AllRefs.Size == 1)
                        {
                            foreach (Connector linkedConnector in pipingConnector.AllRefs)
                            {
                                if (linkedConnector.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem))
                                {
                                    return null;
                                }
                            }
                        }

                        foreach (Connector linkedConnector in pipingConnector.AllRefs)
                        {
                            if (linkedConnector.Owner.Id.Equals(elem.Id))
                            {
                                continue;
                            }
                           
                            if (linkedConnector.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem))
                            {
                                continue;
                            }
                            nextElement = linkedConnector.Owner;
                        }
                        return nextElement;
                }
            }
        }

        /// <summary>
        /// Same as NextElement, but it starts from the given connector. That connector is used only
        /// when it is a piping connector that is not Out. Otherwise pipingConnector stays null and the catch
        /// path handles it.
        /// </summary>
        private static Element NextElementConn(Element elem, Connector connector)
        {

            ConnectorManager conMngr = PipeSystemUtils.GetConnectorManager(elem);
            if (conMngr == null)
                return null;

            Connector pipingConnector = null;
            Element nextElement = null;
            var outDirection = FlowDirectionType.Out;

            try
            {
                // When this condition fails, pipingConnector stays null and the loop below throws, which
                // sends control to the catch branch.
                if (connector.Direction != outDirection && connector.Domain == Domain.DomainPiping)
                    pipingConnector = connector;


                foreach (Connector linkedConnector in pipingConnector.AllRefs)
                {
                    if (linkedConnector.Owner.Id.Equals(elem.Id))
                    {
                        continue;
                    }
                    if (linkedConnector.Owner.Name == "Autodesk.Revit.DB.Plumbing.Pipe")
                    {
                        return null;
                    }
                    nextElement = linkedConnector.Owner;
                }
                return nextElement;
            }
            catch
            {
                // Reached when the given connector was not usable or the first pass threw for
                // another reason.
                ConnectorSet conjuntoConectores = conMngr.Connectors;
                switch (conjuntoConectores.Size)
                {
                    // With a single connector, the given connector is ignored and the element's
                    // only piping connector is used, whatever its direction.
                    case 1:
                        foreach (Connector ownConnector in conjuntoConectores)
                        {
                            if (ownConnector.Domain != Domain.DomainPiping)
                            { continue; }
                            pipingConnector = ownConnector;
                        }
                        if (pipingConnector == null)
                        {
                            return null;
                        }
                        if (pipingConnector.AllRefs.Size == 1)
                            if (pipingConnector.AllRefs.Cast<Connector>().Any(c => c.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem)))
                                return null;
                        foreach (Connector linkedConnector in pipingConnector.AllRefs)
                        {
                            if (linkedConnector.Owner.Id.Equals(elem.Id))
                            {
                                continue;
                            }
                            if (linkedConnector.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem))
                            {
                                continue;
                            }
                            nextElement = linkedConnector.Owner;
                        }
                        return nextElement;
                    // The two-connector and larger cases retry the same test on the given
                    // connector. If the first pass failed on that test they return null; otherwise
                    // they follow it again while skipping PipingSystem owners.
                    case 2:
                        if (connector.Direction != outDirection && connector.Domain == Domain.DomainPiping)
                            pipingConnector = connector;
                        if (pipingConnector == null)
                        {
                            return null;
                        }
                        if (pipingConnector.AllRefs.Size == 1)
                            if (pipingConnector.AllRefs.Cast<Connector>().Any(c => c.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem)))
                                return null;

                        foreach (Connector linkedConnector in pipingConnector.AllRefs)
                        {
                            if (linkedConnector.Owner.Id.Equals(elem.Id))
                            {
                                continue;
                            }

                            if (linkedConnector.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem))
                            {
                                continue;
                            }
                            nextElement = linkedConnector.Owner;
                        }
                        return nextElement;
                    default:
                        if (connector.Direction != outDirection && connector.Domain == Domain.DomainPiping)
                            pipingConnector = connector;


                        if (pipingConnector == null) { return nextElement; }

                        if (pipingConnector.AllRefs.Size == 1)
                            if (pipingConnector.AllRefs.Cast<Connector>().Any(c => c.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem)))
                                return null;

                        foreach (Connector linkedConnector in pipingConnector.AllRefs)
                        {
                            if (linkedConnector.Owner.Id.Equals(elem.Id))
                            {
                                continue;
                            }
                         
                            if (linkedConnector.Owner.GetType() == typeof(Autodesk.Revit.DB.Plumbing.PipingSystem))
                            {
                                continue;
                            }
                            nextElement = linkedConnector.Owner;
                        }
                        return nextElement;
                }
            }
        }
        /// <summary>
        /// Returns each connector's origin and direction in two lists filled in the same order, so
        /// index k of both describes one connector.
        /// </summary>
        public static (List<Point>, List<FlowDirectionType>) GetPointAndFlowOld(Element e)
        {
            ConnectorSet Conexao = PipeSystemUtils.GetConnectors(e);
            List<Point> ptPontos = new List<Point>();
            List<FlowDirectionType> fluxo = new List<FlowDirectionType>();
            foreach (Connector con in Conexao)
            {
                try
                {
                    fluxo.Add(con.Direction);
                    ptPontos.Add(Point.Create(con.Origin));
                }
                catch
                {

                    // A connector that throws shows a dialog, and the loop goes on to the next
                    // connector.
                    TaskDialog.Show("failed", "Couldn't get flow direction");
                }
            }
            return (ptPontos, fluxo);
        }
        /// <summary>
        /// Splits connector origins by direction; connectors whose direction is neither In nor Out
        /// appear in neither list.
        /// </summary>
        public static (List<Point> ptIn, List<Point> ptOut) GetPointsPerFlow(Element e)
        {
            ConnectorSet Conexao = PipeSystemUtils.GetConnectors(e);
            List<Point> ptIn = new List<Point>();
            List<Point> ptOut = new List<Point>();
            foreach (Connector con in Conexao)
            {
                if (con.Direction == FlowDirectionType.Out)
                {
                    ptOut.Add(Point.Create(con.Origin));
                }
                if (con.Direction == FlowDirectionType.In)
                {
                    ptIn.Add(Point.Create(con.Origin));
                }
            }
            return (ptIn, ptOut);
        }
        /// <summary>
        /// Produces one inner list per element, in input order, in the shape GetNivel reads.
        /// </summary>
        public static (List<List<Point>>, List<List<FlowDirectionType>>) GetPointsAndFlow(List<Element> elements)
        {
            List<List<Point>> pH = new List<List<Point>>();
            List<List<FlowDirectionType>> fdH = new List<List<FlowDirectionType>>();
            foreach (var element in elements)
            {
                (List<Point> Pt, List<FlowDirectionType> Fld) = GetPointAndFlowOld(element);
                pH.Add(Pt);
                fdH.Add(Fld);
            }
            return (pH, fdH);
        }
        /// <summary>
        /// Every In point is paired with the non-In point at the same position in encounter order.
        /// Each value is -(Zout - Zin) converted from internal feet to meters: In at Z=10 ft and
        /// out at Z=7 ft give 3 ft, or 0.9144 m. pOut must hold at least as many points as pIn.
        /// </summary>
        public static List<double> GetNivel(List<List<Point>> pH, List<List<FlowDirectionType>> fdH)
        {
            List<Point> pIn = new List<Point>();
            List<Point> pOut = new List<Point>();
            // Any direction other than In, Bidirectional included, goes to pOut.
            for (int j = 0; j < pH.Count; j++)
                for (int k = 0; k < pH[j].Count; k++)
                    if (fdH[j][k] == FlowDirectionType.In)
                        pIn.Add(pH[j][k]);
                    else
                        pOut.Add(pH[j][k]);
            List<double> nivel = new List<double>();
            for (int k = 0; k < pIn.Count; k++)
                nivel.Add(UnitUtils.ConvertFromInternalUnits((pOut[k].Coord.Subtract(pIn[k].Coord)).Z * -1, UnitTypes.Meters));
            return nivel;
        }

        /// <summary>
        /// Keeps the row structure; a row with no matching element becomes an empty list instead of
        /// being dropped.
        /// </summary>
        public static List<List<Element>> FilterByCategoryMatrix(List<List<Element>> elemList, int categoryId)
        {
            List<List<Element>> filteredList = new List<List<Element>>();
            foreach (var row in elemList)
                filteredList.Add(FilterByCategory(row, categoryId));
            return filteredList;
        }
        public static List<Element> FilterByCategory(List<Element> elemList, int categoryId)
        {
            // The null-conditional chain compares a null int? to categoryId, which is false, so
            // null elements and elements without a category are dropped instead of throwing.
            var filteredList = elemList.Where(x => x?.Category?.Id?.IntegerValue == categoryId).ToList();
            return filteredList;
        }

        /// <summary>
        /// Returns, in degrees, the absolute difference between two angles measured from the vector
        /// ptOut→ptIn. Example: ptIn (0,0,0), ptOut (1,0,0), ptDis (0,1,0) give 90° for disToIn and
        /// 45° for outToDis, so the result is 45.
        /// </summary>
        public static double AngleBetweenConnectors(XYZ ptIn, XYZ ptOut, XYZ ptDis)
        {
            XYZ outToIn = ptIn - ptOut;
            XYZ disToIn = ptIn - ptDis;
            XYZ outToDis = ptDis - ptOut;
            // AngleTo returns radians between 0 and π, so the difference lies between -π and π
            // before Math.Abs.
            double newAngle = outToIn.AngleTo(disToIn) - outToIn.AngleTo(outToDis);
            return Math.Abs(newAngle) * 180 / Math.PI;
        }
        public static double FlowAngleInT(List<Point> pt, Element last, Element next)
        {
            //Vet separating e to n and e to i connection
            (XYZ lastPt, XYZ inPt, XYZ outPt) = GetConnectedPoints(pt, last, next);


            // Any point that was not found gives 0, which keeps the caller's 10-degree test false,
            // so the first equivalent length stays chosen.
            if (lastPt == null || inPt == null || outPt == null)
                return 0;
            else
                return AngleBetweenConnectors(lastPt, inPt, outPt);
        }

        /// <summary>
        /// Classifies each point of pt against the connectors of last and next. A point on a
        /// connector of last becomes lastPt, a point on a connector of next becomes inPt, and a
        /// point not on any connector of next becomes outPt. One point can fill two roles, and when
        /// several points qualify for a role, the later one in pt wins.
        /// </summary>
        public static (XYZ, XYZ, XYZ) GetConnectedPoints(List<Point> pt, Element last, Element next)
        {
            List<XYZ> lastConnections = new List<XYZ>();
            List<XYZ> nextConnections = new List<XYZ>();
            foreach (Connector conector in PipeSystemUtils.GetConnectors(last))
            {
                lastConnections.Add(conector.Origin);
            }
            foreach (Connector conector in PipeSystemUtils.GetConnectors(next))
            {
                nextConnections.Add(conector.Origin);
            }

            var fPt = pt.Select(x => x.Coord).ToList(); // [P1, P2, P3]

            XYZ lastPt = null;
            XYZ inPt = null;
            XYZ outPt = null;
            foreach (var conn in fPt)
            {
                // A Compare result of 0 is treated as the two points coinciding within
                // DEFAULT_TOLERANCE.
                if (lastConnections.Any(x => XYZComparer.Compare(x, conn, XYZComparer.DEFAULT_TOLERANCE) == 0))
                {
                    lastPt = conn;
                }
                if (nextConnections.Any(x => XYZComparer.Compare(x, conn, XYZComparer.DEFAULT_TOLERANCE) == 0))
                {
                    inPt = conn;
                }
                if (!nextConnections.Any(x => XYZComparer.Compare(x, conn, XYZComparer.DEFAULT_TOLERANCE) == 0))
                {
                    outPt = conn;
                }
            }
            return (lastPt, inPt, outPt);
        }

        /// <summary>
        /// Returns the height of the out point minus the in point, in meters. In at Z=3 ft and out
        /// at Z=4 ft give 1 ft, or 0.3048 m. Either list being empty gives 0, which is how callers
        /// suppress the value.
        /// </summary>
        public static double GetDz(List<Point> ptIn, List<Point> ptOut, Element nextElement = null)
        {
            if (ptIn.Count == 0 || ptOut.Count == 0) return 0;
            try
            {
                var pIn = ptIn.FirstOrDefault()?.Coord;


                XYZ pOut = null;
                // With several out points, the one lying on a connector of nextElement is used;
                // with one out point, or with no match, the highest out point is used instead.
                if (ptOut.Count > 1)
                {
                    var nextElementPoints = PipeSystemUtils.GetConnectorsPoints(nextElement);
                    pOut = ptOut.FirstOrDefault(x => nextElementPoints.Any(y => XYZComparer.Compare(x.Coord, y, XYZComparer.DEFAULT_TOLERANCE) == 0))?.Coord;
                }

                // pIn is the first In point, so the Max fallback applies only when that entry or
                // its coordinate is null.
                var pInZ = pIn?.Z ?? ptIn.Max(x => x.Coord.Z);
                var pOutZ = pOut?.Z ?? ptOut.Max(x => x.Coord.Z);

                var dZ = UnitUtils.ConvertFromInternalUnits(pOutZ - pInZ, UnitTypes.Meters);
                return dZ;
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// Reverses the list in place, so the caller's list is left reversed; after that, index 0
        /// is the element the walk reached last. joinElement holds one bool per element (true for
        /// pipes), while lEq and dZ_conn hold one entry per run of consecutive non-pipe elements.
        /// Example: reversed [fixture, fitting A, fitting B, pipe, fitting C] gives joinElement
        /// [false,false,false,true,false] and two entries, the first summing the fixture, A and B.
        /// </summary>
        public static (List<double>, List<double>, List<Element>, List<bool>) GetLEquivalenteAndDz(List<Element> elementsUpstream)
        {
            elementsUpstream.Reverse();
            List<double> lEq = new List<double>();
            List<double> dZ_conn = new List<double>();
            List<bool> joinElement = new List<bool>();
            List<Element> NotCounted = new List<Element>();

            for (int i = 0; i < elementsUpstream.Count; i++)
            {
                var a = elementsUpstream[i];
                // A pipe adds no length or height, only a true mark, which makes the next non-pipe
                // element start a new entry.
                if (a.IsOfCategory(BuiltInCategory.OST_PipeCurves))
                {
                    joinElement.Add(true);
                    continue;
                }

                (List<Point> ptIn, List<Point> ptOut) = GetPointsPerFlow(a);

                // Parameters are looked up by name and may be null; the length is added as
                // AsDouble returns it, without unit conversion.
                Parameter paramL = a.LookupParameter("COMPRIMENTO EQUIVALENTE");
                Parameter paramL2 = a.LookupParameter("COMPRIMENTO EQUIVALENTE 2");
                var l = paramL;
                // The second equivalent length only applies to three-connector elements that have
                // a previous and a next element and a filled second parameter. It is chosen when
                // the flow turns by more than 10 degrees through the element.
                if (ptIn?.Count + ptOut?.Count == 3 && i > 0 && i < elementsUpstream.Count - 1 && paramL2?.HasValue == true)
                {
                    // In the reversed list, the element before is passed as last and the element
                    // after as next.
                    var angle = FlowAngleInT(ptIn.Concat(ptOut).ToList(), elementsUpstream[i - 1], elementsUpstream[i + 1]);
                    if (angle > 10)
                        l = paramL2;
                }
                if (l?.HasValue == true)
                {
                    // The previous element was a non-pipe, so this length is added into its entry
                    // instead of opening a new one.
                    if (joinElement.Any() && joinElement.Last() == false)
                        lEq[lEq.Count - 1] = lEq.Last() + l.AsDouble();
                    else
                    {
                        lEq.Add(l.AsDouble());
                    }
                }
                else
                {
                    // A zero entry keeps lEq aligned with dZ_conn, unless the previous element
                    // was also a non-pipe, whose entry this element joins. A fixture is reported
                    // as not counted only when it is the last element in reversed order. Any other
                    // element without a length is always reported.
                    if (!joinElement.Any() || joinElement.Last())
                        lEq.Add(0);
                    if (a.IsOfCategory(BuiltInCategory.OST_PlumbingFixtures) && (i == elementsUpstream.Count - 1))
                    {
                        NotCounted.Add(a);
                    }
                    if (!a.IsOfCategory(BuiltInCategory.OST_PlumbingFixtures))
                    {
                        NotCounted.Add(a);
                    }
                }

                // The following element in reversed order helps GetDz choose among several out
                // points; the last element has none.
                var nextElement = i < elementsUpstream.Count - 1 ? elementsUpstream[i + 1] : null;
                if (a.IsOfCategory(BuiltInCategory.OST_PlumbingFixtures))
                {
                    // Clearing ptIn makes GetDz return 0, so a fixture contributes no height
                    // difference.
                    ptIn = new List<Point>();
                }


                // dZ_conn is merged with the same rule as lEq, so both lists keep the same length.
                if (joinElement.Any() && joinElement.Last() == false)
                    dZ_conn[dZ_conn.Count - 1] = dZ_conn.Last() + GetDz(ptIn, ptOut, nextElement);
                else
                {
                    dZ_conn.Add(GetDz(ptIn, ptOut, nextElement));
                }

                joinElement.Add(false);
            }
            return (lEq, dZ_conn, NotCounted, joinElement);
        }
        /// <summary>
        /// Both arguments must be FamilyInstance or the cast throws; only family names are
        /// compared, not types.
        /// </summary>
        public static bool IsTheSameFamily(Element e, Element i)
        {
            return ((FamilyInstance)e).Symbol.Family.Name == ((FamilyInstance)i).Symbol.Family.Name;
        }
        /// <summary>
        /// For each i, the unit value is 0.0018172·q²/(dn/1000)^5 and the total is that value times
        /// lReal[i]. Example: q=0.001 and dn=25 give 1.8172e-9 / 9.765625e-9 ≈ 0.1861. dn and lReal
        /// must be at least as long as vazao.
        /// </summary>
        public static (List<double>, List<double>) PerdaDeCargaUnitaria(List<double> vazao, List<double> dn, List<double> lReal)
        {
            List<double> pCUnitaria = new List<double>();
            List<double> pCTotal = new List<double>();
            for (int i = 0; i < vazao.Count; i++)
            {
                pCUnitaria.Add((0.0018172 * Math.Pow(vazao[i], 2)) / Math.Pow((dn[i] / 1000), 5));
                pCTotal.Add(pCUnitaria[i] * lReal[i]);
            }
            return (pCUnitaria, pCTotal);
        }
        /// <summary>
        /// Uses the same constant and diameter term as the three-list overload, but its first
        /// argument enters linearly, not squared. Example: lTotal=2 and dn=50 give 0.0036344 /
        /// 3.125e-7 = 11630.08.
        /// </summary>
        public static List<double> PerdaDeCargaUnitaria(List<double> lTotal, List<double> dn)
        {
            List<double> pCUnitaria = new List<double>(); ;
            for (int i = 0; i < lTotal.Count; i++)
                pCUnitaria.Add((0.0018172 * lTotal[i]) / Math.Pow((dn[i] / 1000), 5));
            return pCUnitaria;
        }
        /// <summary>
        /// Both flow and diameter are divided by 1000 before the powers 1.75 and -4.75; q=1000 and
        /// dn=1000 give exactly 0.000869.
        /// </summary>
        public static List<double> PerdaDeCargaUnitariaAFAQ(List<double> vazao, List<double> dn)
        {
            List<double> pCUnitaria = new List<double>(); ;
            for (int i = 0; i < vazao.Count; i++)
                pCUnitaria.Add(0.000869 * Math.Pow(vazao[i] / 1000, 1.75) * Math.Pow(dn[i] / 1000, -4.75));
            return pCUnitaria;
        }
        /// <summary>
        /// Sums element by element up to the length of lReal, so lEq must be at least that long.
        /// </summary>
        public static List<double> GetLTotal(List<double> lReal, List<double> lEq)
        {
            List<double> l = new List<double>();
            for (int i = 0; i < lReal.Count; i++)
                l.Add(lReal[i] + lEq[i]);
            return l;
        }
        /// <summary>
        /// The result has one entry per perdaUnitaria entry, and lTotal is read at the same
        /// indices.
        /// </summary>
        public static List<double> PerdaCargaTotal(List<double> perdaUnitaria, List<double> lTotal)
        {
            List<double> pTotal = new List<double>();
            for (int i = 0; i < perdaUnitaria.Count; i++)
                pTotal.Add(lTotal[i] * perdaUnitaria[i]);
            return pTotal;
        }

        /// <summary>
        /// Each entry is nivel minus dZconn minus loss; pReservatorio is then inserted at index 0,
        /// so the result is one longer than nivel. Example: nivel [3], dZconn [0.5], loss [1] and
        /// reservoir 5 give [5, 1.5].
        /// </summary>
        public static List<double> GetDz_dH(List<double> nivel, List<double> pCargaTotal, List<double> dZconn, double pReservatorio = 0)
        {
            List<double> d_h = new List<double>();
            for (int i = 0; i < nivel.Count; i++)
                d_h.Add(nivel[i] - dZconn[i] - pCargaTotal[i]);
            d_h.Insert(0, pReservatorio);
            return d_h;
        }

        /// <summary>
        /// Both lists are running sums of dz_dh, so each downstream value equals the next upstream
        /// one. Example: [10, 2, -1] gives pMontantes [10, 12] and pJusantes [12, 11]. Input with
        /// fewer than two entries gives two empty lists.
        /// </summary>
        public static (List<double>, List<double>) GetPJusantePMontante(List<double> dz_dh)
        {
            List<double> pJusantes = new List<double>();
            List<double> pMontantes = new List<double>();
            for (int i = 0; i < dz_dh.Count - 1; i++)
                if (i == 0)
                    pMontantes.Add(dz_dh[i]);
                else
                    pMontantes.Add(pMontantes.Last() + dz_dh[i]);
            double pJusLast = 0;
            for (int i = 0; i < dz_dh.Count; i++)
            {
                pJusLast += dz_dh[i];
                if (i == 0) continue;
                pJusantes.Add(pJusLast);
            }
            return (pJusantes, pMontantes);
        }
        /// <summary>
        /// Chains the pressures segment by segment: each downstream value is the upstream value
        /// plus dZ[i] minus dZconn[i+1], the real-length loss of i and the equivalent-length loss
        /// of i+1, and it becomes the next upstream value. perdaUnitaria needs at least two
        /// entries, because with one the loop does not run and pJusantes.Last() throws.
        /// </summary>
        public static (List<double>, List<double>) GetPJusantePMontante1(List<double> dZ, List<double> dZconn, List<double> perdaUnitaria, List<double> lReal, List<double> lEq, double pReservatorio = 0)
        {
            List<double> pJusantes = new List<double>();
            List<double> pMontantes = new List<double>();
            double PMontanteTrecho = 0;
            double PJusanteTrecho = 0;
            for (int i = 0; i < perdaUnitaria.Count - 1; i++)
            {
                double perdaReal = perdaUnitaria[i] * lReal[i];
                double perdaEq = perdaUnitaria[i] * lEq[i];
                double perdaEqSeguinte = perdaUnitaria[i + 1] * lEq[i + 1];
                if (i == 0)
                {
                    // Only the first segment subtracts its own connector height and
                    // equivalent-length loss from the reservoir value; later segments receive both
                    // through the previous downstream value.
                    PMontanteTrecho = pReservatorio - dZconn[i] - perdaEq; // P1 Montante
                    PJusanteTrecho = PMontanteTrecho + (dZ[i] - dZconn[i + 1] - (perdaReal + perdaEqSeguinte));
                }
                else
                {
                    PMontanteTrecho = pJusantes.Last();
                    PJusanteTrecho = PMontanteTrecho + (dZ[i] - dZconn[i + 1] - (perdaReal + perdaEqSeguinte));
                }
                pMontantes.Add(PMontanteTrecho);
                pJusantes.Add(PJusanteTrecho);
            }
            // The last segment has no following segment, so its downstream value adds dZ minus the
            // real-length loss only. Example: reservoir 10, dZconn [1, 0.5], unit [0.1, 0.2], lEq
            // [2, 1], lReal [5, 3] and dZ [4, 2] give pMontantes [8.8, 11.6] and pJusantes [11.6,
            // 13.0].
            pMontantes.Add(pJusantes.Last());
            pJusantes.Add(pJusantes.Last() + (dZ.Last() - perdaUnitaria.Last() * lReal.Last()));
            return (pJusantes, pMontantes);
        }
        /// <summary>
        /// Subtracts the connector height and the equivalent-length loss from each upstream value;
        /// 8.8 - (1 + 2·0.1) gives 7.6.
        /// </summary>
        public static List<double> GetPMontanteConn(List<double> pMontante, List<double> dzCon, List<double> lEquivalente, List<double> pCargaUnitaria)
        {
            List<double> pMontanteConn = new List<double>();
            for (int i = 0; i < pMontante.Count; i++)
                pMontanteConn.Add(pMontante[i] - (dzCon[i] + lEquivalente[i] * pCargaUnitaria[i]));
            return pMontanteConn;
        }
        /// <summary>
        /// Returns the elements whose calculated size lies within 0.00015 of paramValue, together
        /// with their positions in e. Every element must have RBS_PIPE_CALCULATED_SIZE, which is
        /// compared in internal units as returned by AsDouble.
        /// </summary>
        public static (List<Element>, List<int>) GetElementsWithParamValue(List<Element> e, double paramValue)
        {
            List<Element> elements = new List<Element>();
            List<int> indeces = new List<int>();
            for (int i = 0; i < e.Count; i++)
            {
                var val = e[i].get_Parameter(BuiltInParameter.RBS_PIPE_CALCULATED_SIZE).AsDouble();
                if (Math.Abs(val - paramValue) < 0.00015)
                {
                    elements.Add(e[i]);
                    indeces.Add(i);
                }
            }
            return (elements, indeces);

        }

        

    }
}
