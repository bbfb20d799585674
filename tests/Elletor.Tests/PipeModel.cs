using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace Elletor.Tests
{
    /// <summary>
    /// Builds small pipe networks in the Revit stand-in: pipes of one system, and family instances
    /// (reservoirs, fittings, accessories, fixtures) whose connectors are joined to the pipe ends
    /// with the flow direction of each. Coordinates are given in metres.
    /// </summary>
    internal class PipeModel
    {
        public readonly Document Doc = new Document();
        private readonly PipingSystemType system;
        private readonly PipeType pipeType;
        private readonly Dictionary<string, FamilySymbol> symbols = new Dictionary<string, FamilySymbol>();

        public PipeModel(string systemName = "Água Fria")
        {
            system = new PipingSystemType(Doc, systemName);
            pipeType = new PipeType(Doc, "PVC Soldável");
        }

        public static XYZ M(double x, double y, double z) => new XYZ(x / 0.3048, y / 0.3048, z / 0.3048);

        /// <summary>A pipe from start to end (flow in that direction once joined), with the inner diameter, the fixture units Revit sums in it and its roughness.</summary>
        public Pipe Pipe(XYZ start, XYZ end, double innerDiameterMm, double fixtureUnits, double roughnessMm = 0.0015)
        {
            Pipe pipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, system.Id, pipeType.Id, ElementId.InvalidElementId, start, end);
            pipe.Diameter = innerDiameterMm / 304.8;
            pipe.AddParameter(BuiltInParameter.RBS_PIPE_FIXTURE_UNITS_PARAM, fixtureUnits);
            pipe.AddParameter(BuiltInParameter.RBS_PIPE_ROUGHNESS_PARAM, roughnessMm / 304.8);
            return pipe;
        }

        public static Connector Start(MEPCurve pipe) => pipe.ConnectorManager.Lookup(0);
        public static Connector End(MEPCurve pipe) => pipe.ConnectorManager.Lookup(1);

        /// <summary>
        /// An instance of the family (one type per family) at a point, with a connector joined to each
        /// given connector, at its origin and with the given flow (In: flow enters the instance).
        /// </summary>
        public FamilyInstance Part(string family, BuiltInCategory category, XYZ at, params (Connector joined, FlowDirectionType flow)[] connectors)
        {
            if (!symbols.TryGetValue(family, out FamilySymbol symbol))
                symbols[family] = symbol = new FamilySymbol(Doc, new Family(Doc, family) { FamilyCategory = Category.GetCategory(Doc, category) }, "Padrão");
            FamilyInstance instance = new FamilyInstance(Doc, symbol) { Location = new LocationPoint(at) };
            foreach ((Connector joined, FlowDirectionType flow) in connectors)
            {
                XYZ outward = joined.Origin - at;
                Connector connector = instance.AddConnector(joined.Origin, outward.IsZeroLength() ? XYZ.BasisZ : outward, flow, Domain.DomainPiping, joined.Radius);
                connector.ConnectTo(joined);
            }
            return instance;
        }

        public FamilyInstance Reservoir(XYZ at, Pipe outlet) =>
            Part("Reservatório", BuiltInCategory.OST_PlumbingFixtures, at, (Start(outlet), FlowDirectionType.Out));

        public FamilyInstance PointOfUse(string family, XYZ at, params Pipe[] inlets)
        {
            var connectors = new List<(Connector, FlowDirectionType)>();
            foreach (Pipe pipe in inlets)
                connectors.Add((End(pipe), FlowDirectionType.In));
            return Part(family, BuiltInCategory.OST_PlumbingFixtures, at, connectors.ToArray());
        }

        /// <summary>A fitting (or accessory) fed by the upstream pipe and feeding the downstream ones, with its equivalent length.</summary>
        public FamilyInstance Fitting(string family, XYZ centre, double equivalentLength, Pipe upstream, params Pipe[] downstream)
        {
            return Joint(family, BuiltInCategory.OST_PipeFitting, centre, equivalentLength, upstream, downstream);
        }

        public FamilyInstance Joint(string family, BuiltInCategory category, XYZ centre, double equivalentLength, Pipe upstream, params Pipe[] downstream)
        {
            var connectors = new List<(Connector, FlowDirectionType)> { (End(upstream), FlowDirectionType.In) };
            foreach (Pipe pipe in downstream)
                connectors.Add((Start(pipe), FlowDirectionType.Out));
            FamilyInstance part = Part(family, category, centre, connectors.ToArray());
            part.AddParameter("COMPRIMENTO EQUIVALENTE", equivalentLength);
            return part;
        }
    }
}
