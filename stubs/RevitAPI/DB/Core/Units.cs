// Stand-in for Revit's API (ForgeTypeId, UnitTypeId, SpecTypeId, GroupTypeId, SymbolTypeId,
// UnitUtils): units as Revit 2022 names them. Revit keeps lengths in feet internally.
using System;

namespace Autodesk.Revit.DB
{
    public partial class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId Centimeters { get; } = new ForgeTypeId("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId General { get; } = new ForgeTypeId("autodesk.unit.unit:general-1.0.1");
    }

    public static class SymbolTypeId
    {
        public static ForgeTypeId Meter { get; } = new ForgeTypeId("autodesk.unit.symbol:meter-1.0.1");
        public static ForgeTypeId Mm { get; } = new ForgeTypeId("autodesk.unit.symbol:mm-1.0.1");
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec:number-2.0.0");
        public static class Int
        {
            public static ForgeTypeId Integer { get; } = new ForgeTypeId("autodesk.spec:int64-2.0.0");
        }
        public static class Reference
        {
            public static ForgeTypeId Image { get; } = new ForgeTypeId("autodesk.spec.reference:image-1.0.0");
        }
        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:string-2.0.0");
            public static ForgeTypeId Url { get; } = new ForgeTypeId("autodesk.spec.string:url-2.0.0");
        }
        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new ForgeTypeId("autodesk.spec:bool-1.0.0");
        }
        public static ForgeTypeId PipingPressure { get; } = new ForgeTypeId("autodesk.spec.aec.piping:pressure-2.0.0");
        public static ForgeTypeId Flow { get; } = new ForgeTypeId("autodesk.spec.aec.piping:flow-2.0.0");
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Data { get; } = new ForgeTypeId("autodesk.parameter.group:data-1.0.0");
        public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.parameter.group:text-1.0.0");
        public static ForgeTypeId IdentityData { get; } = new ForgeTypeId("autodesk.parameter.group:identityData-1.0.0");
        public static ForgeTypeId Invalid { get; } = new ForgeTypeId("");
    }

    public static class UnitUtils
    {
        /// <summary>
        /// Only these three metric units are converted; any other unit, General included, gets
        /// factor 1 here, so its values pass through unchanged, whereas Revit converts each length
        /// unit by its own factor.
        /// </summary>
        private static double FeetPer(ForgeTypeId unit)
        {
            if (unit == UnitTypeId.Meters) return 1 / 0.3048;
            if (unit == UnitTypeId.Centimeters) return 1 / 30.48;
            if (unit == UnitTypeId.Millimeters) return 1 / 304.8;
            return 1;
        }

        /// <summary>Internal (feet) to the given unit.</summary>
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value / FeetPer(unit);

        /// <summary>The given unit to internal (feet).</summary>
        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) => value * FeetPer(unit);
    }
}
