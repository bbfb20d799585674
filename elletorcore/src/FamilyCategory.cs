/*
 * Holds family-category configuration. Each category lists the Revit built-in categories a family
 * may belong to, its subcategories, and the parameter definitions to create on member families.
 * CreateParameterData stores a parameter's group and type as plain strings and builds ParamGroup
 * and ParamType objects from those strings on demand.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;

namespace elletor.core
{
    public class FamilyCategory
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// FamilyToUpdate casts a family's category id to BuiltInCategory and looks it up in this
        /// list.
        /// </summary>
        public List<BuiltInCategory> AllowedRevitCategories { get; set; }
        public List<FamilySubCategory> SubCategories { get; set; }
        public List<CreateParameterData> ParametersToCreate { get; set; }
        public Action UpdateFamilyConfigurations { get; set; }
    }

    public class CreateParameterData
    {
        public bool IsShared { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
        [JsonIgnore]
        public ParamGroup Group
        {
            // A new ParamGroup is built from GroupName on every read. The empty setter discards
            // assigned values, so only GroupName changes what this returns.
            get => new ParamGroup(GroupName);
            set { }
        }
        public string TypeName { get; set; }
        public ParamType Type 
        {
            // Follows the same pattern as Group: it is rebuilt from TypeName on each read, and
            // writes are ignored.
            get => new ParamType(TypeName);
            set { }
        }
        public string Description { get; set; }
        public bool IsInstance { get; set; }

        public string Formula { get; set; }

        /// <summary>
        /// The group and type arguments are stored by name, which Group and Type are rebuilt from.
        /// </summary>
        public CreateParameterData(bool isShared, bool isInstance, string name, string type, string group, string description = null, string formula = null)
        {
            IsShared = isShared;
            Name = name;
            GroupName = group;
            TypeName = type;
            Description = description;
            IsInstance = isInstance;
            Formula = formula;
        }
    }
}
