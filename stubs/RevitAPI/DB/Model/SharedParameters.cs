// Stand-in for Revit's API (shared parameter files: DefinitionFile, DefinitionGroups, Definitions,
// ExternalDefinitionCreationOptions; Application.SharedParametersFilename/OpenSharedParameterFile and
// Application.Create): the file is Revit's tab-separated text (*META, *GROUP, *PARAM lines), read
// when opened and written again after each creation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB
{
    public partial class ExternalDefinitionCreationOptions
    {
        private ForgeTypeId dataType;
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            SetDataType(dataType);
        }
        public string Name { get; set; }
        public Guid GUID { get; set; } = Guid.Empty;
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
        public bool HideWhenNoValue { get; set; }
        public string Description { get; set; } = "";
        public ForgeTypeId GetDataType() => dataType;
        public void SetDataType(ForgeTypeId dataType) { this.dataType = dataType ?? throw new ArgumentNullException(nameof(dataType)); }
    }

    public partial class ExternalDefinition
    {
        public DefinitionGroup OwnerGroup { get; internal set; }
        public bool Visible { get; internal set; } = true;
        public bool UserModifiable { get; internal set; } = true;
        public bool HideWhenNoValue { get; internal set; }
        public string Description { get; internal set; } = "";
    }

    public partial class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }
        public bool IsValidObject => true;

        /// <summary>Reads the file; null when it is missing or not a shared parameter file (an empty file is a valid one).</summary>
        internal static DefinitionFile Read(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return null;
            var file = new DefinitionFile(filename);
            var groupsById = new Dictionary<string, DefinitionGroup>();
            try
            {
                foreach (var line in File.ReadAllLines(filename))
                {
                    if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("*")) continue;
                    var f = line.Split('\t');
                    if (f[0] == "META") continue;
                    if (f[0] == "GROUP")
                        groupsById[f[1]] = file.Groups.Add(f[2]);
                    else if (f[0] == "PARAM")
                    {
                        string At(int i) => i < f.Length ? f[i] : "";
                        var definition = new ExternalDefinition(f[2], new Guid(f[1]), SpecNames.FromFileName(f[3]))
                        {
                            Visible = At(6) != "0",
                            Description = At(7),
                            UserModifiable = At(8) != "0",
                            HideWhenNoValue = At(9) == "1",
                        };
                        groupsById[f[5]].Definitions.Add(definition);
                    }
                    else return null;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException)
            {
                return null;
            }
            return file;
        }

        internal void Write()
        {
            var text = new StringBuilder();
            text.Append("# This is a Revit shared parameter file.\r\n# Do not edit manually.\r\n");
            text.Append("*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n*GROUP\tID\tNAME\r\n");
            var groups = Groups.ToList();
            for (int i = 0; i < groups.Count; i++) text.Append($"GROUP\t{i + 1}\t{groups[i].Name}\r\n");
            text.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE\r\n");
            for (int i = 0; i < groups.Count; i++)
                foreach (ExternalDefinition d in groups[i].Definitions)
                    text.Append($"PARAM\t{d.GUID:D}\t{d.Name}\t{SpecNames.ToFileName(d.GetDataType())}\t\t{i + 1}\t{(d.Visible ? 1 : 0)}\t{d.Description}\t{(d.UserModifiable ? 1 : 0)}\t{(d.HideWhenNoValue ? 1 : 0)}\r\n");
            File.WriteAllText(Filename, text.ToString(), Encoding.Unicode);
        }

        internal IEnumerable<ExternalDefinition> AllDefinitions => Groups.SelectMany(g => g.Definitions.Cast<ExternalDefinition>());
    }

    /// <summary>The spec names a shared parameter file uses (Revit's older names where there is one).</summary>
    internal static class SpecNames
    {
        private static readonly (string name, Func<ForgeTypeId> spec)[] names =
        {
            ("TEXT", () => SpecTypeId.String.Text), ("URL", () => SpecTypeId.String.Url), ("LENGTH", () => SpecTypeId.Length),
            ("NUMBER", () => SpecTypeId.Number), ("INTEGER", () => SpecTypeId.Int.Integer), ("YESNO", () => SpecTypeId.Boolean.YesNo),
            ("PIPING_PRESSURE", () => SpecTypeId.PipingPressure), ("PIPING_FLOW", () => SpecTypeId.Flow), ("IMAGE", () => SpecTypeId.Reference.Image),
        };

        internal static string ToFileName(ForgeTypeId spec) =>
            names.FirstOrDefault(n => n.spec() == spec).name ?? spec?.TypeId ?? "TEXT";

        internal static ForgeTypeId FromFileName(string name) =>
            names.FirstOrDefault(n => n.name == name).spec?.Invoke() ?? new ForgeTypeId(name);

        /// <summary>How a parameter of the spec keeps its value.</summary>
        internal static StorageType StorageOf(ForgeTypeId spec)
        {
            if (spec == null || spec.Empty() || spec == SpecTypeId.String.Text || spec == SpecTypeId.String.Url) return StorageType.String;
            if (spec == SpecTypeId.Int.Integer || spec == SpecTypeId.Boolean.YesNo) return StorageType.Integer;
            if (spec.TypeId.StartsWith("autodesk.spec:string") || spec.TypeId.StartsWith("autodesk.spec.string")) return StorageType.String;
            if (spec.TypeId.StartsWith("autodesk.spec.reference")) return StorageType.ElementId;
            return StorageType.Double;
        }
    }

    public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile file;
        private readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();
        internal DefinitionGroups(DefinitionFile file) { this.file = file; }

        public DefinitionGroup this[string name] => groups.FirstOrDefault(g => g.Name == name);
        public int Size => groups.Count;
        public bool IsEmpty => groups.Count == 0;
        public bool Contains(DefinitionGroup group) => groups.Contains(group);

        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The group name is empty.", nameof(name));
            if (this[name] != null) throw new ArgumentException("A group with this name already exists in the shared parameter file.", nameof(name));
            var group = Add(name);
            file.Write();
            return group;
        }

        internal DefinitionGroup Add(string name)
        {
            var group = new DefinitionGroup(file, name);
            groups.Add(group);
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => groups.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file, this);
        }
        public string Name { get; }
        public Definitions Definitions { get; }
        public bool IsValidObject => true;
    }

    public partial class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionFile file;
        private readonly DefinitionGroup group;
        private readonly List<Definition> definitions = new List<Definition>();
        internal Definitions(DefinitionFile file, DefinitionGroup group) { this.file = file; this.group = group; }

        public Definition this[string name] => definitions.FirstOrDefault(d => d.Name == name);
        public int Size => definitions.Count;
        public bool IsEmpty => definitions.Count == 0;
        public bool Contains(Definition definition) => definitions.Contains(definition);

        /// <summary>Adds a definition to the group and writes the file; a name taken in the group or a GUID taken in the file is refused.</summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (string.IsNullOrWhiteSpace(options.Name) || options.Name.IndexOfAny(new[] { '\t', '\r', '\n', '[', ']', '{', '}', '|', ';', '<', '>', '?', '`', '~', '\\' }) >= 0)
                throw new ArgumentException("The parameter name is empty or contains prohibited characters.", nameof(options));
            if (this[options.Name] != null) throw new ArgumentException("A parameter with this name already exists in the group.", nameof(options));
            var guid = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
            if (file.AllDefinitions.Any(d => d.GUID == guid)) throw new ArgumentException("A parameter with this GUID already exists in the file.", nameof(options));
            var definition = new ExternalDefinition(options.Name, guid, options.GetDataType())
            {
                Visible = options.Visible,
                UserModifiable = options.UserModifiable,
                HideWhenNoValue = options.HideWhenNoValue,
                Description = options.Description ?? "",
            };
            Add(definition);
            file.Write();
            return definition;
        }

        internal void Add(ExternalDefinition definition)
        {
            definition.OwnerGroup = group;
            definitions.Add(definition);
        }

        public IEnumerator<Definition> GetEnumerator() => definitions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        private Autodesk.Revit.Creation.Application modelCreate;

        public Autodesk.Revit.Creation.Application Create => modelCreate ??= new Autodesk.Revit.Creation.Application();

        /// <summary>The shared parameter file's path ("" when none is set).</summary>
        public string SharedParametersFilename { get => modelSharedParametersFilename; set => modelSharedParametersFilename = value ?? ""; }
        private string modelSharedParametersFilename = "";

        /// <summary>The shared parameter file, read anew; null when no file is set, it is missing, or it is not a shared parameter file.</summary>
        public DefinitionFile OpenSharedParameterFile() => DefinitionFile.Read(SharedParametersFilename);

        public static FailureDefinitionRegistry GetFailureDefinitionRegistry() => FailureDefinitionRegistry.Current;
    }
}

namespace Autodesk.Revit.Creation
{
    /// <summary>Application.Create: makes bindings and category sets.</summary>
    public partial class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding() => new InstanceBinding();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
        public TypeBinding NewTypeBinding() => new TypeBinding();
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }
}
