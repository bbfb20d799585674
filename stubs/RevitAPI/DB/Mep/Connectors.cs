// Stand-in for Revit's API (Connector, ConnectorSet, ConnectorManager, MEPModel, ConnectorElement and
// the MEP enums): connectors of pipes and family instances, linked both ways.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FlowDirectionType { Bidirectional, In, Out }
    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 3, Logical = 4, Reference = 8 }

    public partial class Connector
    {
        internal readonly List<Connector> links = new List<Connector>();
        internal MEPSystem system;
        internal FlowDirectionType? flow;
        private readonly int curveEnd = -1;   // 0 or 1 for the end connectors of an MEPCurve
        private readonly XYZ origin, outward;
        private readonly Connector member;    // for a system's logical connector: the connector it stands for
        private double radius;

        /// <summary>A connector of an MEPCurve, at one end of its location curve.</summary>
        internal Connector(MEPCurve owner, int end, Domain domain)
        {
            Owner = owner; Id = end; curveEnd = end; Domain = domain; ConnectorType = ConnectorType.End;
        }

        /// <summary>A connector at a fixed point (family instances).</summary>
        internal Connector(Element owner, int id, XYZ origin, XYZ outward, FlowDirectionType flow, Domain domain, double radius)
        {
            Owner = owner; Id = id; this.origin = origin; this.outward = outward.IsZeroLength() ? XYZ.BasisZ : outward.Normalize();
            this.flow = flow; Domain = domain; this.radius = radius; ConnectorType = ConnectorType.End;
        }

        /// <summary>The logical connector through which a system is linked to one of its terminals.</summary>
        internal Connector(MEPSystem owner, Connector member)
        {
            Owner = owner; this.member = member; Id = member.Id; Domain = member.Domain; ConnectorType = ConnectorType.Logical;
        }

        public Element Owner { get; }
        public int Id { get; }
        public Domain Domain { get; }
        public ConnectorType ConnectorType { get; }
        public ConnectorManager ConnectorManager => Owner is MEPCurve c ? c.ConnectorManager : (Owner as FamilyInstance)?.MEPModel.ConnectorManager;

        public XYZ Origin => member != null ? member.Origin : curveEnd < 0 ? origin : ((Owner.Location as LocationCurve)?.Curve)?.GetEndPoint(curveEnd);

        /// <summary>A frame at the origin whose BasisZ points out of the element.</summary>
        public Transform CoordinateSystem
        {
            get
            {
                if (member != null) return member.CoordinateSystem;
                XYZ z = outward;
                if (curveEnd >= 0)
                {
                    Curve c = (Owner.Location as LocationCurve).Curve;
                    z = curveEnd == 0 ? (c.GetEndPoint(0) - c.Evaluate(1e-3, true)).Normalize() : (c.GetEndPoint(1) - c.Evaluate(1 - 1e-3, true)).Normalize();
                }
                XYZ x = Math.Abs(z.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(z).Normalize();
                return new Transform { Origin = Origin, BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z };
            }
        }

        public double Radius
        {
            get => Owner is MEPCurve c ? c.Diameter / 2 : member?.Radius ?? radius;
            set { if (Owner is MEPCurve c) c.Diameter = value * 2; else radius = value; }
        }
        public double Width { get => Owner is MEPCurve c ? c.Width : 0; }
        public double Height { get => Owner is MEPCurve c ? c.Height : 0; }

        /// <summary>
        /// The flow direction. Family instance connectors have the one they were made with. A pipe's
        /// end takes the opposite of the family connector it is joined to (flow leaving a fixture
        /// enters the pipe), else the opposite of its other end, else In at the start and Out at the
        /// end. Setting it is a stand-in member.
        /// </summary>
        public FlowDirectionType Direction
        {
            get
            {
                if (member != null) return member.Direction;
                if (flow.HasValue) return flow.Value;
                if (curveEnd < 0 || Domain != Domain.DomainPiping) return FlowDirectionType.Bidirectional;
                var own = FromNeighbours(this);
                if (own.HasValue) return own.Value;
                var other = FromNeighbours(((MEPCurve)Owner).EndConnectors[1 - curveEnd]);
                if (other.HasValue) return Opposite(other.Value);
                return curveEnd == 0 ? FlowDirectionType.In : FlowDirectionType.Out;
            }
            set => flow = value;
        }

        private static FlowDirectionType? FromNeighbours(Connector c)
        {
            foreach (var l in c.links)
                if (!(l.Owner is MEPCurve) && l.flow.HasValue && l.flow != FlowDirectionType.Bidirectional) return Opposite(l.flow.Value);
            return null;
        }

        internal static FlowDirectionType Opposite(FlowDirectionType f) =>
            f == FlowDirectionType.In ? FlowDirectionType.Out : f == FlowDirectionType.Out ? FlowDirectionType.In : f;

        public MEPSystem MEPSystem => member != null ? Owner as MEPSystem : system;
        public Plumbing.PipeSystemType PipeSystemType =>
            Owner.Document?.GetElement(MEPSystem?.GetTypeId()) is MEPSystemType t && Enum.TryParse(t.SystemClassification.ToString(), out Plumbing.PipeSystemType p)
                ? p : Plumbing.PipeSystemType.UndefinedSystemType;

        /// <summary>
        /// The connectors this one is joined to. A terminal's (fixture, equipment) piping connector
        /// that belongs to a system also lists, first, a logical connector owned by the PipingSystem.
        /// </summary>
        public ConnectorSet AllRefs
        {
            get
            {
                var set = new ConnectorSet();
                if (member != null) { set.Insert(member); return set; }
                if (system != null && Owner is FamilyInstance && !MepNetwork.PassesThrough(Owner)) set.Insert(system.LogicalFor(this));
                foreach (var l in links) set.Insert(l);
                return set;
            }
        }

        public bool IsConnected => member != null || links.Count > 0;
        public bool IsConnectedTo(Connector other) => links.Contains(other) || (member != null && member == other) || (other?.member == this);

        public void ConnectTo(Connector other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (other == this || other.Owner == Owner) throw new ArgumentException("A connector cannot be connected to its own element.");
            if (member != null || other.member != null) throw new InvalidOperationException("Logical connectors cannot be connected.");
            if (links.Contains(other)) return;
            links.Add(other);
            other.links.Add(this);
            MepNetwork.OnConnected(this, other);
        }

        public void DisconnectFrom(Connector other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            links.Remove(other);
            other.links.Remove(this);
        }

        internal void DisconnectAll() { foreach (var l in links.ToList()) DisconnectFrom(l); }

        public override string ToString() => $"Connector {Id} of {Owner} at {Origin}";
    }

    public partial class ConnectorSet : IEnumerable<Connector>
    {
        private readonly List<Connector> items = new List<Connector>();
        public ConnectorSet() { }
        internal ConnectorSet(IEnumerable<Connector> connectors) { items.AddRange(connectors); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Insert(Connector connector) { if (connector == null || items.Contains(connector)) return false; items.Add(connector); return true; }
        public int Erase(Connector connector) => items.Remove(connector) ? 1 : 0;
        public bool Contains(Connector connector) => items.Contains(connector);
        public void Clear() { items.Clear(); }
        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(items);
        public IEnumerator<Connector> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class ConnectorSetIterator
    {
        private readonly List<Connector> items;
        private int index = -1;
        internal ConnectorSetIterator(List<Connector> items) { this.items = items; }
        public bool MoveNext() => ++index < items.Count;
        public object Current => index >= 0 && index < items.Count ? items[index] : null;
        public void Reset() { index = -1; }
    }

    public partial class ConnectorManager
    {
        private readonly IReadOnlyList<Connector> connectors;
        internal ConnectorManager(Element owner, IReadOnlyList<Connector> connectors) { Owner = owner; this.connectors = connectors; }
        public Element Owner { get; }
        public ConnectorSet Connectors => new ConnectorSet(connectors);
        public ConnectorSet UnusedConnectors => new ConnectorSet(connectors.Where(c => !c.IsConnected));
        public Connector Lookup(int index) => connectors.FirstOrDefault(c => c.Id == index);
    }

    /// <summary>The MEP side of a family instance (FamilyInstance.MEPModel).</summary>
    public partial class MEPModel
    {
        private readonly FamilyInstance owner;
        internal MEPModel(FamilyInstance owner) { this.owner = owner; }
        /// <summary>Null when the family has no connectors, as in Revit.</summary>
        public ConnectorManager ConnectorManager => owner.connectorList.Count == 0 ? null : new ConnectorManager(owner, owner.connectorList);
    }

    /// <summary>A connector in a family document.</summary>
    public partial class ConnectorElement : Element
    {
        private MEPSystemClassification classification;
        public ConnectorElement(Document document, Domain domain = Domain.DomainPiping,
            MEPSystemClassification systemClassification = MEPSystemClassification.UndefinedSystemClassification) : base(document)
        {
            Domain = domain;
            classification = systemClassification;
        }
        public Domain Domain { get; }
        public MEPSystemClassification SystemClassification
        {
            get => classification;
            set { Document?.CheckModifiable(); classification = value; }
        }
    }
}
