// Stand-in for Revit's API (Autodesk.Revit.Creation.Document, reached through Document.Create):
// NewUnionFitting places a union between two pipe ends and joins it to both.
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private global::Autodesk.Revit.Creation.Document create;
        public global::Autodesk.Revit.Creation.Document Create => create ??= new global::Autodesk.Revit.Creation.Document(this);
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Document
    {
        private readonly Autodesk.Revit.DB.Document document;
        internal Document(Autodesk.Revit.DB.Document document) { this.document = document; }

        /// <summary>
        /// A union (category Pipe Fittings) at the two connectors, joined to both. Its type is the pipe
        /// type's UnionFittingId, else the first pipe-fitting type whose name or family mentions "Luva"
        /// or "Union", else a "Union: Standard" type made for it. A new union takes the named parameters
        /// of an existing instance of its type (the family's instance parameters).
        /// </summary>
        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2)
        {
            if (connector1 == null || connector2 == null) throw new ArgumentNullException(connector1 == null ? nameof(connector1) : nameof(connector2));
            document.CheckModifiable();
            if (connector1.Owner == connector2.Owner) throw new ArgumentException("The connectors belong to one element.");
            if (connector1.Origin.DistanceTo(connector2.Origin) > 1e-3)
                throw new InvalidOperationException("The union could not be inserted: the connectors are not at one point.");
            if (connector1.IsConnectedTo(connector2)) connector1.DisconnectFrom(connector2);

            var symbol = UnionSymbol((connector1.Owner as Pipe)?.PipeType ?? (connector2.Owner as Pipe)?.PipeType);
            var sibling = document.Elements.OfType<FamilyInstance>().FirstOrDefault(f => f.TypeId == symbol.Id);
            var fitting = new FamilyInstance(document, symbol)
            {
                Location = new LocationPoint((connector1.Origin + connector2.Origin) / 2),
                LevelId = connector1.Owner.LevelId,
                CreatedPhaseId = connector1.Owner.CreatedPhaseId,
            };
            if (sibling != null)
                foreach (var p in sibling.parameterList.Where(p => !(p.Definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID)))
                    fitting.parameterList.Add(p.CloneFor(fitting));
            XYZ x = connector1.CoordinateSystem.BasisZ;
            XYZ y = (Math.Abs(x.Z) > 0.999 ? XYZ.BasisY : XYZ.BasisZ).CrossProduct(x).Normalize();
            fitting.SetTransform(new Transform { Origin = ((LocationPoint)fitting.Location).Point, BasisX = x, BasisY = y, BasisZ = x.CrossProduct(y) });

            var flow1 = Connector.Opposite(connector1.Direction);
            var flow2 = Connector.Opposite(connector2.Direction);
            var a = fitting.AddConnector(connector1.Origin, -connector1.CoordinateSystem.BasisZ, flow1, connector1.Domain, connector1.Radius);
            var b = fitting.AddConnector(connector2.Origin, -connector2.CoordinateSystem.BasisZ, flow2, connector2.Domain, connector2.Radius);
            a.ConnectTo(connector1);
            b.ConnectTo(connector2);
            return fitting;
        }

        private FamilySymbol UnionSymbol(PipeType pipeType)
        {
            if (document.GetElement(pipeType?.UnionFittingId) is FamilySymbol preferred) return preferred;
            var fittings = document.Elements.OfType<FamilySymbol>().Where(s => s.Category?.BuiltInCategory == BuiltInCategory.OST_PipeFitting).ToList();
            bool Mentions(string s) => s != null && (s.IndexOf("luva", StringComparison.OrdinalIgnoreCase) >= 0 || s.IndexOf("union", StringComparison.OrdinalIgnoreCase) >= 0);
            var symbol = fittings.FirstOrDefault(s => Mentions(s.Name) || Mentions(s.FamilyName));
            if (symbol != null) return symbol;
            var family = new Family(document, "Union") { FamilyCategory = document.GetCategory(BuiltInCategory.OST_PipeFitting) };
            return new FamilySymbol(document, family, "Standard");
        }
    }
}
