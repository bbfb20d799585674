using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace elletor.core
{
    /// <summary>
    /// Connectors, flow and system names of piping elements.
    /// </summary>
    public static class PipeSystemUtils
    {
        public static ConnectorManager GetConnectorManager(Element element)
        {
            if (element is MEPCurve curve)
                return curve.ConnectorManager;
            return (element as FamilyInstance)?.MEPModel?.ConnectorManager;
        }

        /// <summary>
        /// The element's connectors; an empty set for elements that have none.
        /// </summary>
        public static ConnectorSet GetConnectors(this Element element)
        {
            return GetConnectorManager(element)?.Connectors ?? new ConnectorSet();
        }

        public static IEnumerable<XYZ> GetConnectorsPoints(Element element)
        {
            return GetConnectors(element).Cast<Connector>().Select(x => x.Origin);
        }

        /// <summary>
        /// The unit vector from the connector where the flow enters the element to the one where it
        /// leaves; null when the element has no such pair.
        /// </summary>
        public static XYZ GetFlowDirection(Element element)
        {
            List<Connector> connectors = GetConnectors(element).Cast<Connector>().Where(x => x.Domain == Domain.DomainPiping).ToList();
            Connector inlet = connectors.FirstOrDefault(x => x.Direction == FlowDirectionType.In);
            Connector outlet = connectors.FirstOrDefault(x => x.Direction == FlowDirectionType.Out);
            if (inlet == null || outlet == null || inlet.Origin.IsAlmostEqualTo(outlet.Origin))
                return null;
            return (outlet.Origin - inlet.Origin).Normalize();
        }

        /// <summary>
        /// The name of the piping system the element's connectors belong to; empty when none.
        /// </summary>
        public static string GetConnectionSystemName(Element element)
        {
            return GetConnectors(element).Cast<Connector>().Select(x => x.MEPSystem?.Name).FirstOrDefault(x => !string.IsNullOrEmpty(x))
                ?? element.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsString() ?? "";
        }

        /// <summary>
        /// The points of the connectors that join the elements (and the extra element, if given) to
        /// something outside them: the two ends of a run, in the order of the list.
        /// </summary>
        public static List<XYZ> OuterMostConnectors(List<Element> elements, Element element)
        {
            List<Element> run = element == null ? elements : elements.Concat(new[] { element }).ToList();
            HashSet<ElementId> ids = new HashSet<ElementId>(run.Select(x => x.Id));
            return run.SelectMany(x => GetConnectors(x).Cast<Connector>())
                .Where(c => !c.AllRefs.Cast<Connector>().Any(r => r.Owner.Id != c.Owner.Id && ids.Contains(r.Owner.Id)))
                .Select(c => c.Origin).ToList();
        }

        /// <summary>
        /// The connector of each pipe that is nearest to the other pipe: [of the first, of the second].
        /// </summary>
        public static List<Connector> ClosestConnectors(Pipe first, Pipe second)
        {
            return (from a in GetConnectors(first).Cast<Connector>()
                    from b in GetConnectors(second).Cast<Connector>()
                    orderby a.Origin.DistanceTo(b.Origin)
                    select new List<Connector> { a, b }).First();
        }
    }
}
