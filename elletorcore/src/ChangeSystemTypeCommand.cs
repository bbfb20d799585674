using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace elletor.core
{
    /// <summary>
    /// The elements whose system type changes and the type they take.
    /// </summary>
    public class ChangeSystemTypeModel
    {
        public List<Element> Elements { get; set; }
        public PipingSystemType SystemType { get; set; }
    }

    public class ChangeSystemTypeCommand
    {
        /// <summary>
        /// Disconnects the pipes from every element outside the list and returns the pairs cut:
        /// the pipes' connectors in the first list, the ones they were joined to in the second.
        /// </summary>
        public static List<List<Connector>> DisconnectFromElementsOutsideList(List<Pipe> pipes, List<ElementId> ids)
        {
            List<Connector> pipeConnectors = new List<Connector>();
            List<Connector> outsideConnectors = new List<Connector>();
            foreach (Pipe pipe in pipes)
            {
                foreach (Connector connector in pipe.ConnectorManager.Connectors)
                {
                    List<Connector> outside = connector.AllRefs.Cast<Connector>()
                        .Where(x => x.Owner.Id != pipe.Id && !(x.Owner is MEPSystem) && !ids.Contains(x.Owner.Id)).ToList();
                    foreach (Connector other in outside)
                    {
                        connector.DisconnectFrom(other);
                        pipeConnectors.Add(connector);
                        outsideConnectors.Add(other);
                    }
                }
            }
            return new List<List<Connector>> { pipeConnectors, outsideConnectors };
        }
    }
}
