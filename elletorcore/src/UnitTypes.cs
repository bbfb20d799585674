using Autodesk.Revit.DB;

namespace elletor.core
{
    /// <summary>
    /// The units the add-in converts to and from, in the running Revit version's form.
    /// </summary>
    public static class UnitTypes
    {
        public static ForgeTypeId Meters => UnitTypeId.Meters;
        public static ForgeTypeId Millimeters => UnitTypeId.Millimeters;
        public static ForgeTypeId MetersSymbol => SymbolTypeId.Meter;
    }

    /// <summary>
    /// A parameter's data type named as the add-in names it ("Text", "Integer", "Image"…).
    /// </summary>
    public class ParamType
    {
        private readonly string name;

        public ParamType(string name)
        {
            this.name = name;
        }

        public static implicit operator ForgeTypeId(ParamType type)
        {
            switch (type?.name)
            {
                case "Integer": return SpecTypeId.Int.Integer;
                case "Number": return SpecTypeId.Number;
                case "Length": return SpecTypeId.Length;
                case "YesNo": return SpecTypeId.Boolean.YesNo;
                case "Image": return SpecTypeId.Reference.Image;
                case "URL": return SpecTypeId.String.Url;
                default: return SpecTypeId.String.Text;
            }
        }
    }

    /// <summary>
    /// A parameter group named as the add-in names it ("Text", "Data", "Invalid"…).
    /// </summary>
    public class ParamGroup
    {
        private readonly string name;

        public ParamGroup(string name)
        {
            this.name = name;
        }

        public static implicit operator ForgeTypeId(ParamGroup group)
        {
            switch (group?.name)
            {
                case "Text": return GroupTypeId.Text;
                case "Data": return GroupTypeId.Data;
                case "IdentityData": return GroupTypeId.IdentityData;
                default: return new ForgeTypeId("");
            }
        }
    }
}
