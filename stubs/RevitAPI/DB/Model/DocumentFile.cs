// Stand-in for Revit's API (Document.SaveAs/Save/Close, Application.OpenDocumentFile, ElementTransformUtils.CopyElements
// between documents, and the files LoadFamily reads): documents (.rvt, .rfa) are kept in the stand-in's own plain-text format.
//
// The first line is "REVIT-STAND-IN DOCUMENT 1", a tab and "project" or "family". Then one record a
// line, tab-separated fields, "key=value" fields escaped with \\ \t \n \r and \e (for '='):
//   E  <id> <class full name> cat=<category id> name= type=<type id> fam=<family id> lvl= phase= fcat=
//      owner=1 (a family document's own family) src=<a loaded family's document text> guid= spec=
//      loc=p:x,y,z,rotation | loc=l:x1,y1,z1,x2,y2,z2
//      @BUILT_IN_PARAMETER=<value> #name=<value> %<parameter element id>=<value> $<guid>|<name>=<value>
//      (a leading ! marks a read-only parameter) .Property=<value> (settable simple properties)
//   B  <parameter element id> instance|type <group type id> <category id>,<category id>...
//   FP <name or @BUILT_IN> inst=0|1 guid= spec= group= formula= desc= storage=     (family parameters)
//   FT <type name> <parameter name or @BUILT_IN>=<value>...                         (family types)
//   X  <element id> <schema guid> <schema name> <field>=<value>...                  (entities)
// Values: s:text  i:int  d:double  b:0|1  e:element id  g:guid  f:float  h:short  x:x,y,z  m:enum name
//         n:<StorageType> (a parameter without a value).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public partial class SaveAsOptions
    {
        public SaveAsOptions() { }
        public bool OverwriteExistingFile { get; set; }
        public int MaximumBackups { get; set; } = 3;
        public bool Compact { get; set; }
    }

    public partial class Document
    {
        public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions { OverwriteExistingFile = true });

        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (string.IsNullOrEmpty(filepath)) throw new ArgumentException("The file path is empty.", nameof(filepath));
            if (File.Exists(filepath) && !(options?.OverwriteExistingFile ?? false))
                throw new InvalidOperationException("The file already exists and OverwriteExistingFile is not set.");
            // This stub raises no event on SaveAs, unlike Revit, which raises DocumentSavingAs and
            // DocumentSavedAs; Save below only calls RaiseDocumentSaved after writing, with
            // nothing before it in the place of Revit's DocumentSaving.
            ModelWriteTo(filepath);
            PathName = filepath;
            Title = null;
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(PathName)) throw new InvalidOperationException("The document has never been saved: use SaveAs.");
            ModelWriteTo(PathName);
            Application?.RaiseDocumentSaved(this);
        }

        private void ModelWriteTo(string path)
        {
            if (!IsValidObject) throw new InvalidOperationException("The document is closed.");
            if (OpenTransactions > 0) throw new InvalidOperationException("The document cannot be saved while a transaction is open.");
            File.WriteAllText(path, ModelDocumentFile.Write(this), new UTF8Encoding(false));
        }

        public bool Close() => Close(true);

        /// <summary>Saves first if asked and it has a path; it then leaves the session and is no longer valid.</summary>
        public bool Close(bool saveModified)
        {
            if (!IsValidObject) return false;
            if (OpenTransactions > 0) throw new InvalidOperationException("The document cannot be closed while a transaction is open.");
            if (Application != null && Application.ActiveDocument == this) throw new InvalidOperationException("The active document cannot be closed from the API.");
            if (saveModified && !string.IsNullOrEmpty(PathName)) Save();
            if (Application != null && Application.OpenDocuments.Contains(this)) Application.CloseDocument(this);
            IsValidObject = false;
            return true;
        }

        /// <summary>Drops the elements added after the first count ones (a failed construction while reading).</summary>
        internal void ModelTrimTo(int count)
        {
            while (elements.Count > count)
            {
                var e = elements[elements.Count - 1];
                elements.RemoveAt(elements.Count - 1);
                byId.Remove(e.Id.IntegerValue);
            }
        }

        internal Category ModelCategory(int id) => GetCategory((BuiltInCategory)id);
    }

    internal static class ModelDocumentFile
    {
        internal const string Header = "REVIT-STAND-IN DOCUMENT 1";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ---- writing ----

        internal static string Write(Document doc)
        {
            var text = new StringBuilder(Header).Append('\t').Append(doc.IsFamilyDocument ? "family" : "project").Append('\n');
            var owner = doc.OwnerFamily;
            void Line(params string[] fields) => text.Append(string.Join("\t", fields)).Append('\n');
            string F(string key, string value) => Esc(key) + "=" + Esc(value);

            foreach (var e in doc.Elements.ToList())
            {
                var f = new List<string> { "E", Id(e.Id), e.GetType().FullName };
                if (e.Category != null) f.Add(F("cat", Id(e.Category.Id)));
                f.Add(F("name", e.Name));
                if (e.GetTypeId() != ElementId.InvalidElementId) f.Add(F("type", Id(e.GetTypeId())));
                if (e is FamilySymbol s && s.Family != null) f.Add(F("fam", Id(s.Family.Id)));
                if (e.LevelId != ElementId.InvalidElementId) f.Add(F("lvl", Id(e.LevelId)));
                if (e.CreatedPhaseId != ElementId.InvalidElementId) f.Add(F("phase", Id(e.CreatedPhaseId)));
                if (e is Family family)
                {
                    if (family.FamilyCategory != null) f.Add(F("fcat", Id(family.FamilyCategory.Id)));
                    if (family == owner) f.Add(F("owner", "1"));
                    if (family.ModelSource != null) f.Add(F("src", family.ModelSource));
                }
                if (e is ParameterElement pe) f.Add(F("spec", pe.GetDefinition().GetDataType().TypeId));
                if (e is SharedParameterElement spe) f.Add(F("guid", spe.GuidValue.ToString()));
                if (e.Location is LocationPoint lp) f.Add(F("loc", "p:" + Xyz(lp.Point) + "," + lp.Rotation.ToString("R", Inv)));
                else if (e.Location is LocationCurve lc && lc.Curve != null) f.Add(F("loc", "l:" + Xyz(lc.Curve.GetEndPoint(0)) + "," + Xyz(lc.Curve.GetEndPoint(1))));
                foreach (var p in e.parameterList)
                {
                    string key = p.Definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? "@" + d.BuiltInParameter
                        : p.Definition is InternalDefinition b && doc.GetElement(b.Id) is ParameterElement bound && bound.GetDefinition() == b ? "%" + Id(b.Id)
                        : p.Definition is ExternalDefinition x ? "$" + x.GUID + "|" + x.Name
                        : "#" + p.Definition.Name;
                    f.Add(F((p.IsReadOnly ? "!" : "") + key, p.ModelValue == null ? "n:" + p.StorageType : Value(p.ModelValue)));
                }
                foreach (var prop in SavedProperties(e))
                {
                    object v;
                    try { v = prop.GetValue(e); } catch { continue; }
                    if (v != null) f.Add(F("." + prop.Name, Value(v)));
                }
                Line(f.ToArray());
            }

            foreach (var entry in doc.ParameterBindings.Entries)
                Line("B", Id(entry.Key.Id), entry.Binding is TypeBinding ? "type" : "instance", Esc(entry.Key.GetGroupTypeId().TypeId),
                    string.Join(",", ((ElementBinding)entry.Binding).Categories.Select(c => Id(c.Id))));

            if (doc.IsFamilyDocument)
            {
                var manager = doc.FamilyManager;
                foreach (var p in manager.ParameterList)
                    Line("FP", Esc(p.Key), F("inst", p.IsInstance ? "1" : "0"), F("guid", p.GUID.ToString()), F("spec", p.Definition.GetDataType().TypeId),
                        F("group", p.Definition.GetGroupTypeId().TypeId), F("formula", p.Formula ?? ""), F("desc", p.Description), F("storage", p.StorageType.ToString()));
                foreach (var t in manager.TypeList)
                    Line(new[] { "FT", Esc(t.Name) }.Concat(t.Values.Where(v => v.Value != null).Select(v => F(v.Key.Key, Value(v.Value)))).ToArray());
            }

            foreach (var e in doc.Elements)
                foreach (var entity in e.ModelEntities)
                    Line(new[] { "X", Id(e.Id), entity.Schema.GUID.ToString(), Esc(entity.Schema.SchemaName) }
                        .Concat(entity.Values.Where(v => v.Value != null).Select(v => F(v.Key, Value(v.Value)))).ToArray());
            return text.ToString();
        }

        private static IEnumerable<PropertyInfo> SavedProperties(Element e) =>
            e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p =>
                p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(Element)
                && p.Name != "Name" && p.Name != "FamilyName" && p.Name != "Category"
                && (p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(int) || p.PropertyType == typeof(double) || p.PropertyType == typeof(bool)));

        private static string Id(ElementId id) => id.IntegerValue.ToString(Inv);
        private static string Xyz(XYZ p) => $"{p.X.ToString("R", Inv)},{p.Y.ToString("R", Inv)},{p.Z.ToString("R", Inv)}";

        private static string Value(object v) => v switch
        {
            string s => "s:" + s,
            int i => "i:" + i.ToString(Inv),
            double d => "d:" + d.ToString("R", Inv),
            bool b => "b:" + (b ? "1" : "0"),
            ElementId id => "e:" + Id(id),
            Guid g => "g:" + g,
            float f => "f:" + f.ToString("R", Inv),
            short h => "h:" + h.ToString(Inv),
            XYZ x => "x:" + Xyz(x),
            Enum m => "m:" + m,
            _ => "s:" + Convert.ToString(v, Inv),
        };

        private static string Esc(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");

        private static string Unesc(string s)
        {
            var r = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { r.Append(s[i]); continue; }
                char c = s[++i];
                r.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c);
            }
            return r.ToString();
        }

        /// <summary>
        /// Copies elements between documents through their records. As in Revit, the types,
        /// families and levels they refer to come along: those the destination has under the same
        /// class and name (a symbol also under its family's name) are used, the others are copied
        /// too. Other references follow the copies or become invalid. Returns the ids of the copies
        /// of the elements asked for.
        /// </summary>
        internal static ICollection<ElementId> Copy(Document source, ICollection<ElementId> ids, Document destination)
        {
            var records = Write(source).Split('\n').Skip(1).Where(l => l.Length > 0).Select(l => l.Split('\t')).Where(r => r[0] == "E").ToList();
            var byId = records.ToDictionary(r => int.Parse(r[1], Inv));
            var asked = new HashSet<int>(ids.Select(id => id.IntegerValue));
            var map = new Dictionary<int, ElementId>();
            var copied = new HashSet<int>();
            var pending = new Stack<int>(asked.Where(byId.ContainsKey));
            while (pending.Count > 0)
            {
                int id = pending.Pop();
                if (copied.Contains(id) || map.ContainsKey(id)) continue;
                var f = Fields(byId[id], 3);
                string family = int.TryParse(f.Get("fam"), out int familyId) && byId.TryGetValue(familyId, out var familyRecord) ? Fields(familyRecord, 3).Get("name") : null;
                var existing = asked.Contains(id) ? null : destination.Elements.FirstOrDefault(e => e.GetType().FullName == byId[id][2] && e.Name == f.Get("name")
                    && (family == null || (e as FamilySymbol)?.FamilyName == family));
                if (existing != null)
                {
                    map[id] = existing.Id;
                    continue;
                }
                copied.Add(id);
                foreach (var key in new[] { "type", "fam", "lvl", "phase" }.Where(f.ContainsKey))
                    if (int.TryParse(f[key], NumberStyles.Integer, Inv, out int reference) && byId.ContainsKey(reference)) pending.Push(reference);
            }
            var made = new List<(Element element, Dictionary<string, string> fields)>();
            ElementId Map(string id) => map.TryGetValue(int.Parse(id, Inv), out var n) ? n : ElementId.InvalidElementId;
            foreach (var r in records.Where(r => copied.Contains(int.Parse(r[1], Inv))))
            {
                var fields = Fields(r, 3);
                var element = Make(destination, r[2], fields, map);
                map[int.Parse(r[1], Inv)] = element.Id;
                made.Add((element, fields));
            }
            foreach (var (e, fields) in made) Fill(destination, e, fields, map, Map);
            return ids.Where(id => copied.Contains(id.IntegerValue)).Select(id => map[id.IntegerValue]).ToList();
        }

        // ---- reading ----

        internal static Document Read(string path, Autodesk.Revit.ApplicationServices.Application application) =>
            Parse(File.ReadAllText(path), application, path);

        internal static Document Parse(string text, Autodesk.Revit.ApplicationServices.Application application, string path)
        {
            var lines = text.Replace("\r\n", "\n").Split('\n');
            if (!lines[0].StartsWith(Header)) throw new InvalidDataException("The file is not a document in the Revit stand-in's format.");
            var doc = new Document(path ?? "", application) { IsFamilyDocument = lines[0].EndsWith("family") };
            var records = lines.Skip(1).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
            var map = new Dictionary<int, ElementId>();
            var made = new List<(Element element, Dictionary<string, string> fields)>();
            ElementId Map(string id) { int i = int.Parse(id, Inv); return map.TryGetValue(i, out var n) ? n : new ElementId(i); }

            doc.ModelModify(() =>
            {
                foreach (var r in records.Where(r => r[0] == "E"))
                {
                    var fields = Fields(r, 3);
                    var element = Make(doc, r[2], fields, map);
                    map[int.Parse(r[1], Inv)] = element.Id;
                    made.Add((element, fields));
                }
                foreach (var (e, fields) in made) Fill(doc, e, fields, map, Map);

                foreach (var r in records)
                {
                    if (r[0] == "B" && doc.GetElement(Map(r[1])) is ParameterElement pe)
                    {
                        var categories = new CategorySet();
                        foreach (var c in r[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) categories.Insert(doc.ModelCategory(int.Parse(c, Inv)));
                        pe.GetDefinition().ModelGroup = new ForgeTypeId(Unesc(r[3]));
                        doc.ParameterBindings.Entries.Add(new BindingMap.Entry
                        {
                            Key = pe.GetDefinition(),
                            Binding = r[2] == "type" ? new TypeBinding(categories) : (Binding)new InstanceBinding(categories),
                        });
                    }
                    else if (r[0] == "FP")
                    {
                        var f = Fields(r, 2);
                        var definition = ModelFamilies.DefinitionFor(Unesc(r[1]), new ForgeTypeId(f.Get("spec")));
                        definition.ModelGroup = new ForgeTypeId(f.Get("group"));
                        doc.FamilyManager.Add(new FamilyParameter(definition, f.Get("inst") == "1", Guid.TryParse(f.Get("guid"), out var g) ? g : Guid.Empty)
                        {
                            Formula = f.Get("formula").Length > 0 ? f.Get("formula") : null,
                            Description = f.Get("desc"),
                            ModelStorage = Enum.TryParse(f.Get("storage"), out StorageType st) ? st : (StorageType?)null,
                        });
                    }
                    else if (r[0] == "FT")
                    {
                        var type = doc.FamilyManager.AddType(Unesc(r[1]));
                        foreach (var kv in Fields(r, 2))
                            if (doc.FamilyManager.ParameterList.FirstOrDefault(p => p.Key == kv.Key) is FamilyParameter fp)
                                type.Values[fp] = Decode(kv.Value, Map);
                    }
                    else if (r[0] == "X" && doc.GetElement(Map(r[1])) is Element owner)
                    {
                        var values = Fields(r, 4).ToDictionary(kv => kv.Key, kv => Decode(kv.Value, Map));
                        var schema = Schema.Lookup(new Guid(r[2]));
                        if (schema == null)
                        {
                            var builder = new SchemaBuilder(new Guid(r[2])).SetSchemaName(Unesc(r[3]));
                            foreach (var kv in values.Where(v => v.Value != null)) builder.AddSimpleField(kv.Key, kv.Value.GetType());
                            schema = builder.Finish();
                        }
                        var entity = new Entity(schema);
                        foreach (var kv in values)
                            if (schema.GetField(kv.Key) is Field field && kv.Value != null && field.ValueType == kv.Value.GetType()) entity.Values[kv.Key] = kv.Value;
                        owner.ModelSetEntity(entity);
                    }
                }
                doc.ApplyParameterBindings();
            });
            return doc;
        }

        private static string Get(this Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) ? v : "";

        private static Dictionary<string, string> Fields(string[] record, int from)
        {
            var fields = new Dictionary<string, string>();
            foreach (var field in record.Skip(from))
            {
                int eq = field.IndexOf('=');
                if (eq > 0) fields[Unesc(field.Substring(0, eq))] = Unesc(field.Substring(eq + 1));
            }
            return fields;
        }

        private static object Decode(string v, Func<string, ElementId> map)
        {
            if (v.Length < 2 || v[1] != ':') return v;
            string t = v.Substring(2);
            double[] Nums() => t.Split(',').Select(x => double.Parse(x, Inv)).ToArray();
            switch (v[0])
            {
                case 's': return t;
                case 'i': return int.Parse(t, Inv);
                case 'd': return double.Parse(t, Inv);
                case 'b': return t == "1";
                case 'e': return map(t);
                case 'g': return new Guid(t);
                case 'f': return float.Parse(t, Inv);
                case 'h': return short.Parse(t, Inv);
                case 'x': var n = Nums(); return new XYZ(n[0], n[1], n[2]);
                case 'm': return t;
                default: return null;
            }
        }

        /// <summary>Makes the element with its class's constructor (the document first; a name, its family and type as asked), else a base class's.</summary>
        private static Element Make(Document doc, string className, Dictionary<string, string> f, Dictionary<int, ElementId> map)
        {
            string name = f.Get("name");
            Element Ref(string key) => f.TryGetValue(key, out var id) && map.TryGetValue(int.Parse(id, Inv), out var n) ? doc.GetElement(n) : null;
            var spec = new ForgeTypeId(f.Get("spec"));
            if (className == typeof(SharedParameterElement).FullName) return new SharedParameterElement(doc, name, spec, new Guid(f.Get("guid")));
            if (className == typeof(ParameterElement).FullName) return new ParameterElement(doc, name, spec);
            var family = Ref("fam") as Family;
            var type = Ref("type");
            for (var t = typeof(Element).Assembly.GetType(className) ?? typeof(Element); t != null && typeof(Element).IsAssignableFrom(t); t = t.BaseType)
            {
                if (t.IsAbstract) continue;
                foreach (var ctor in t.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).OrderBy(c => c.GetParameters().Length))
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length == 0 || ps[0].ParameterType != typeof(Document)) continue;
                    var args = ps.Select((p, i) => i == 0 ? doc
                        : p.ParameterType == typeof(string) ? name
                        : family != null && p.ParameterType.IsInstanceOfType(family) ? family
                        : type != null && p.ParameterType.IsInstanceOfType(type) ? type
                        : p.HasDefaultValue ? p.DefaultValue
                        : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : (object)null).ToArray();
                    int count = doc.Elements.Count;
                    try { return (Element)ctor.Invoke(args); }
                    catch (Exception) { doc.ModelTrimTo(count); }
                }
            }
            return new Element(doc);
        }

        private static void Fill(Document doc, Element e, Dictionary<string, string> f, Dictionary<int, ElementId> map, Func<string, ElementId> Map)
        {
            void Try(Action a) { try { a(); } catch (Exception) { } }
            if (f.TryGetValue("cat", out var cat)) e.Category = doc.ModelCategory(int.Parse(cat, Inv));
            Try(() => e.Name = f.Get("name"));
            if (f.TryGetValue("type", out var type)) e.TypeId = Map(type);
            if (f.TryGetValue("lvl", out var lvl)) e.LevelId = Map(lvl);
            if (f.TryGetValue("phase", out var phase)) e.CreatedPhaseId = Map(phase);
            if (e is Family family)
            {
                if (f.TryGetValue("fcat", out var fcat)) family.FamilyCategory = doc.ModelCategory(int.Parse(fcat, Inv));
                if (f.TryGetValue("src", out var src)) family.ModelSource = src;
                if (f.Get("owner") == "1") doc.ModelMakeOwnerFamily(family);
            }
            if (f.TryGetValue("loc", out var loc) && loc.Length > 2)
            {
                var n = loc.Substring(2).Split(',').Select(x => double.Parse(x, Inv)).ToArray();
                Try(() => e.Location = loc[0] == 'p' ? new LocationPoint(new XYZ(n[0], n[1], n[2]), n.Length > 3 ? n[3] : 0)
                    : (Location)new LocationCurve(Line.CreateBound(new XYZ(n[0], n[1], n[2]), new XYZ(n[3], n[4], n[5]))));
            }
            foreach (var kv in f)
            {
                string key = kv.Key;
                bool readOnly = key.StartsWith("!");
                if (readOnly) key = key.Substring(1);
                if (key.Length < 2) continue;
                if (key[0] == '.')
                {
                    var prop = e.GetType().GetProperty(key.Substring(1));
                    var value = Decode(kv.Value, Map);
                    if (prop != null && value != null)
                        Try(() => prop.SetValue(e, prop.PropertyType.IsEnum ? Enum.Parse(prop.PropertyType, (string)value) : Convert.ChangeType(value, prop.PropertyType, Inv)));
                    continue;
                }
                Definition definition;
                string rest = key.Substring(1);
                switch (key[0])
                {
                    case '@': definition = Enum.TryParse(rest, out BuiltInParameter b) ? new InternalDefinition(b) : new InternalDefinition(rest); break;
                    case '%': definition = (doc.GetElement(Map(rest)) as ParameterElement)?.GetDefinition(); break;
                    case '$': int bar = rest.IndexOf('|'); definition = new ExternalDefinition(rest.Substring(bar + 1), new Guid(rest.Substring(0, bar)), new ForgeTypeId("")); break;
                    case '#': definition = new InternalDefinition(rest); break;
                    default: continue;
                }
                if (definition == null) continue;
                string k = ModelFamilies.KeyOf(definition);
                e.parameterList.RemoveAll(p => ModelFamilies.KeyOf(p.Definition) == k);
                e.parameterList.Add(kv.Value.StartsWith("n:")
                    ? Parameter.ModelEmpty(e, definition, Enum.TryParse(kv.Value.Substring(2), out StorageType st) ? st : StorageType.String)
                    : new Parameter(e, definition, Decode(kv.Value, Map), readOnly));
            }
        }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class CopyPasteOptions
    {
        public CopyPasteOptions() { }
    }

    public static partial class ElementTransformUtils
    {
        /// <summary>Copies elements of one document into another (inside a transaction there); the transform is not applied.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument,
            Transform transform, CopyPasteOptions options)
        {
            if (sourceDocument == null || destinationDocument == null || elementsToCopy == null) throw new ArgumentNullException();
            destinationDocument.CheckModifiable();
            // The options argument is never read in this stub, while in Revit it can carry a
            // handler for type names that already exist in the destination.
            return ModelDocumentFile.Copy(sourceDocument, elementsToCopy, destinationDocument);
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>Opens a document saved in the stand-in's format; it joins the session (raising DocumentOpened) without becoming the active one.</summary>
        public Autodesk.Revit.DB.Document OpenDocumentFile(string modelPathName)
        {
            if (string.IsNullOrEmpty(modelPathName)) throw new ArgumentNullException(nameof(modelPathName));
            if (!File.Exists(modelPathName)) throw new FileNotFoundException("The file does not exist.", modelPathName);
            var document = Autodesk.Revit.DB.ModelDocumentFile.Read(modelPathName, this);
            var active = ActiveDocument;
            RaiseDocumentOpened(document);
            if (active != null) ActiveDocument = active;
            return document;
        }
    }
}
