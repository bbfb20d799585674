// Stand-in for Revit's API (MEPSystem, MEPSystemType, PipingSystem, PipingSystemType and the system
// enums): piping systems as Revit keeps them. A new pipe gets a system of its system type; joining
// connectors merges systems of one type; a system whose parts were disconnected can be divided.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Lists only part of Revit's system classifications; Revit's enum also has values such as
    /// OtherAir and FireAlarm that this stub lacks.
    /// </summary>
    public enum MEPSystemClassification
    {
        UndefinedSystemClassification, SupplyAir, ReturnAir, ExhaustAir, SupplyHydronic, ReturnHydronic,
        DomesticHotWater, DomesticColdWater, Sanitary, Vent, Storm, OtherPipe, FireProtectWet, FireProtectDry,
        FireProtectPreaction, FireProtectOther, Fitting, Global, PowerCircuit, DataCircuit,
    }

    public partial class MEPSystemType : ElementType
    {
        protected MEPSystemType(Document document, string name, MEPSystemClassification systemClassification) : base(document)
        {
            Name = name;
            SystemClassification = systemClassification;
        }
        public MEPSystemClassification SystemClassification { get; }
        public string Abbreviation { get; set; } = "";
    }

    public abstract partial class MEPSystem : Element
    {
        private readonly Dictionary<Connector, Connector> logical = new Dictionary<Connector, Connector>();

        protected MEPSystem(Document document, ElementId typeId, string name) : base(document)
        {
            TypeId = typeId ?? ElementId.InvalidElementId;
            string typeName = document?.GetElement(TypeId)?.Name ?? "System";
            int n = 1;
            while (name == null && document != null && document.Elements.OfType<MEPSystem>().Any(s => s != this && s.Name == typeName + " " + n)) n++;
            Name = name ?? typeName + " " + n;
        }

        internal abstract MEPSystem NewSibling();
        internal Connector LogicalFor(Connector member) =>
            logical.TryGetValue(member, out var c) ? c : logical[member] = new Connector(this, member);

        /// <summary>Adds connectors of elements to the system.</summary>
        public void Add(ConnectorSet connectors) { foreach (var c in connectors) c.system = this; }

        /// <summary>True when the system's elements are no longer one connected network.</summary>
        public bool IsSystemDividable()
        {
            var members = MepNetwork.Members(this);
            return members.Count > 0 && MepNetwork.Component(members[0], c => c.system == this).Count < members.Count;
        }

        /// <summary>Splits the system into one system per connected part; returns the new systems' ids.</summary>
        public ICollection<ElementId> DivideSystem(Document document)
        {
            document.CheckModifiable();
            var ids = new List<ElementId>();
            var members = MepNetwork.Members(this);
            if (members.Count == 0) return ids;
            var rest = new HashSet<Connector>(members.Except(MepNetwork.Component(members[0], c => c.system == this)));
            while (rest.Count > 0)
            {
                var part = MepNetwork.Component(rest.First(), c => c.system == this);
                var sibling = NewSibling();
                foreach (var c in part) { c.system = sibling; rest.Remove(c); }
                ids.Add(sibling.Id);
            }
            return ids;
        }

        internal override void OnDeleting() { foreach (var c in MepNetwork.Members(this)) c.system = null; }
    }

    /// <summary>How systems spread over connected connectors (internal to the stand-in).</summary>
    internal static class MepNetwork
    {
        internal static IReadOnlyList<Connector> Of(Element e) =>
            e is MEPCurve c ? c.EndConnectors : e is FamilyInstance f ? f.connectorList : (IReadOnlyList<Connector>)new Connector[0];

        /// <summary>Pipes, fittings and accessories carry a system through; fixtures and equipment end it.</summary>
        internal static bool PassesThrough(Element e) => e is MEPCurve ||
            (e is FamilyInstance && e.Category?.BuiltInCategory is BuiltInCategory.OST_PipeFitting or BuiltInCategory.OST_PipeAccessory
                or BuiltInCategory.OST_ConduitFitting or BuiltInCategory.OST_CableTrayFitting);

        internal static List<Connector> Members(MEPSystem s) =>
            s.Document == null ? new List<Connector>() : s.Document.Elements.SelectMany(Of).Where(c => c.system == s).ToList();

        internal static List<Connector> Component(Connector start, Func<Connector, bool> accept)
        {
            var seen = new HashSet<Connector> { start };
            var queue = new Queue<Connector>(seen);
            var result = new List<Connector>();
            while (queue.Count > 0)
            {
                var c = queue.Dequeue();
                result.Add(c);
                var next = c.links.AsEnumerable();
                if (PassesThrough(c.Owner)) next = next.Concat(Of(c.Owner).Where(o => o != c && o.Domain == c.Domain));
                foreach (var n in next)
                    if (accept(n) && seen.Add(n)) queue.Enqueue(n);
            }
            return result;
        }

        /// <summary>After two piping connectors are joined, their network shares one system of its type.</summary>
        internal static void OnConnected(Connector a, Connector b)
        {
            if (a.Domain != Domain.DomainPiping || b.Domain != Domain.DomainPiping) return;
            // The older system takes in a newer one of the same type.
            var primary = a.system == null || (b.system != null && b.system.GetTypeId() == a.system.GetTypeId()
                && b.system.Id.IntegerValue < a.system.Id.IntegerValue) ? b.system : a.system;
            if (primary == null) return;
            var type = primary.GetTypeId();
            var merged = new HashSet<MEPSystem>();
            foreach (var c in Component(a, c => c.Domain == Domain.DomainPiping && (c.system == null || c.system.GetTypeId() == type)))
            {
                if (c.system == primary) continue;
                if (c.system != null) merged.Add(c.system);
                c.system = primary;
            }
            foreach (var s in merged) RemoveIfEmpty(s);
        }

        internal static void RemoveIfEmpty(MEPSystem s)
        {
            if (s?.Document != null && s.IsValidObject && Members(s).Count == 0) s.Document.RemoveQuietly(s);
        }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType
    {
        UndefinedSystemType, SupplyHydronic, ReturnHydronic, DomesticHotWater, DomesticColdWater, Sanitary, Vent, Storm,
        OtherPipe, FireProtectWet, FireProtectDry, FireProtectPreaction, FireProtectOther, Fitting, Global,
    }

    public partial class PipingSystemType : MEPSystemType
    {
        public PipingSystemType(Document document, string name,
            MEPSystemClassification systemClassification = MEPSystemClassification.DomesticColdWater, string abbreviation = "")
            : base(document, name, systemClassification)
        {
            Category = document?.GetCategory(BuiltInCategory.OST_PipingSystem);
            FamilyName = "Piping System";
            Abbreviation = abbreviation ?? "";
        }

        public static PipingSystemType Create(Document document, MEPSystemClassification systemClassification, string name) =>
            new PipingSystemType(document, name, systemClassification);
    }

    public partial class PipingSystem : MEPSystem
    {
        private PipingSystem(Document document, ElementId typeId, string name) : base(document, typeId, name)
        {
            Category = document?.GetCategory(BuiltInCategory.OST_PipingSystem);
        }

        /// <summary>A new, empty piping system of a PipingSystemType, named after the type ("Água Fria 1") unless named.</summary>
        public static PipingSystem Create(Document document, ElementId systemTypeId, string name = null)
        {
            if (!(document.GetElement(systemTypeId) is PipingSystemType))
                throw new ArgumentException("The system type is not a piping system type.", nameof(systemTypeId));
            return new PipingSystem(document, systemTypeId, name);
        }

        internal override MEPSystem NewSibling() => new PipingSystem(Document, GetTypeId(), null);
        public PipeSystemType SystemType =>
            Document.GetElement(GetTypeId()) is MEPSystemType t && Enum.TryParse(t.SystemClassification.ToString(), out PipeSystemType p) ? p : PipeSystemType.UndefinedSystemType;
    }
}
