// Stand-in for Revit's API (Autodesk.Revit.DB.ExtensibleStorage: Schema, SchemaBuilder, Field,
// Entity, DataStorage; Element.GetEntity/SetEntity) and Document.ProjectInformation: schemas are
// session-wide, entities are kept on elements and saved with the document.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1, Vendor = 2, Application = 3 }

    public partial class Schema
    {
        private static readonly Dictionary<Guid, Schema> schemas = new Dictionary<Guid, Schema>();
        internal readonly List<Field> FieldList = new List<Field>();

        internal Schema(Guid guid) { GUID = guid; }

        public Guid GUID { get; }
        public string SchemaName { get; internal set; } = "";
        public string VendorId { get; internal set; } = "";
        public Guid ApplicationGUID { get; internal set; }
        public string Documentation { get; internal set; } = "";
        public AccessLevel ReadAccessLevel { get; internal set; } = AccessLevel.Public;
        public AccessLevel WriteAccessLevel { get; internal set; } = AccessLevel.Public;
        public bool IsValidObject => true;

        public static Schema Lookup(Guid guid) { lock (schemas) return schemas.TryGetValue(guid, out var s) ? s : null; }
        public static IList<Schema> ListSchemas() { lock (schemas) return schemas.Values.ToList(); }
        internal static void Register(Schema schema) { lock (schemas) schemas.Add(schema.GUID, schema); }

        public Field GetField(string fieldName) => FieldList.FirstOrDefault(f => f.FieldName == fieldName);
        public IList<Field> ListFields() => FieldList.ToList();
        /// <summary>
        /// Always true here, whereas Revit checks the schema's read and write access levels against
        /// the calling add-in's vendor id and application GUID.
        /// </summary>
        public bool ReadAccessGranted() => true;
        public bool WriteAccessGranted() => true;
    }

    public partial class Field
    {
        internal Field(Schema schema, string name, Type valueType) { Schema = schema; FieldName = name; ValueType = valueType; }
        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
        public string Documentation { get; internal set; } = "";
        public ForgeTypeId GetSpecTypeId() => Spec ?? new ForgeTypeId("");
        internal ForgeTypeId Spec { get; set; }
        public bool IsValidObject => true;
    }

    public partial class FieldBuilder
    {
        internal FieldBuilder(string name, Type valueType) { Name = name; ValueType = valueType; }
        internal string Name { get; }
        internal Type ValueType { get; }
        internal string Documentation = "";
        internal ForgeTypeId Spec;
        public FieldBuilder SetDocumentation(string documentation) { Documentation = documentation ?? ""; return this; }
        public FieldBuilder SetSpec(ForgeTypeId specTypeId) { Spec = specTypeId; return this; }
        public bool NeedsUnits() => ValueType == typeof(double) || ValueType == typeof(float) || ValueType == typeof(XYZ);
    }

    public partial class SchemaBuilder
    {
        /// <summary>
        /// Revit also accepts UV and Entity fields, but this list leaves them out, so
        /// AddSimpleField throws for those types here.
        /// </summary>
        private static readonly Type[] simpleTypes = { typeof(bool), typeof(short), typeof(int), typeof(float), typeof(double), typeof(string), typeof(Guid), typeof(ElementId), typeof(XYZ) };
        private readonly Guid guid;
        private readonly List<FieldBuilder> fields = new List<FieldBuilder>();
        private string name = "", vendorId = "", documentation = "";
        private Guid applicationGuid;
        private AccessLevel read = AccessLevel.Public, write = AccessLevel.Public;
        private bool finished;

        public SchemaBuilder(Guid guid)
        {
            if (guid == Guid.Empty) throw new ArgumentException("The schema GUID is empty.", nameof(guid));
            this.guid = guid;
        }

        public bool Ready() => !finished && name.Length > 0;
        public SchemaBuilder SetSchemaName(string schemaName)
        {
            if (!IsIdentifier(schemaName)) throw new ArgumentException("The schema name must start with a letter and contain only letters, digits and underscores.", nameof(schemaName));
            name = schemaName; return this;
        }
        public SchemaBuilder SetVendorId(string vendorId) { this.vendorId = vendorId ?? ""; return this; }
        public SchemaBuilder SetApplicationGUID(Guid applicationGUID) { applicationGuid = applicationGUID; return this; }
        public SchemaBuilder SetDocumentation(string documentation) { this.documentation = documentation ?? ""; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel accessLevel) { read = accessLevel; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel accessLevel) { write = accessLevel; return this; }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            if (!IsIdentifier(fieldName)) throw new ArgumentException("The field name must start with a letter and contain only letters, digits and underscores.", nameof(fieldName));
            if (!simpleTypes.Contains(fieldType)) throw new ArgumentException("The field type is not supported by extensible storage.", nameof(fieldType));
            if (fields.Any(f => f.Name == fieldName)) throw new ArgumentException("A field with this name already exists.", nameof(fieldName));
            var field = new FieldBuilder(fieldName, fieldType);
            fields.Add(field);
            return field;
        }

        public Schema Finish()
        {
            if (finished) throw new InvalidOperationException("The schema has already been built.");
            if (name.Length == 0) throw new InvalidOperationException("The schema has no name.");
            if ((read == AccessLevel.Vendor || write == AccessLevel.Vendor) && vendorId.Length == 0)
                throw new InvalidOperationException("A schema with Vendor access needs a vendor id.");
            if (Schema.Lookup(guid) != null) throw new InvalidOperationException("A schema with this GUID already exists.");
            var schema = new Schema(guid)
            {
                SchemaName = name, VendorId = vendorId, ApplicationGUID = applicationGuid, Documentation = documentation,
                ReadAccessLevel = read, WriteAccessLevel = write,
            };
            foreach (var f in fields) schema.FieldList.Add(new Field(schema, f.Name, f.ValueType) { Documentation = f.Documentation, Spec = f.Spec });
            Schema.Register(schema);
            finished = true;
            return schema;
        }

        private static bool IsIdentifier(string s) =>
            !string.IsNullOrEmpty(s) && char.IsLetter(s[0]) && s.All(c => char.IsLetterOrDigit(c) || c == '_');
    }

    /// <summary>Values of a schema's fields; an Entity made with no schema is not valid.</summary>
    public partial class Entity
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException(nameof(schema)); }
        public Entity(Guid schemaGuid) : this(Schema.Lookup(schemaGuid) ?? throw new ArgumentException("No schema with this GUID.", nameof(schemaGuid))) { }
        internal Entity Copy() { var e = new Entity(Schema); foreach (var v in Values) e.Values[v.Key] = v.Value; return e; }

        public Schema Schema { get; }
        public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
        public bool IsValid() => Schema != null;
        public bool IsValidObject => true;
        /// <summary>
        /// As with Schema, access is always granted here, unlike Revit, which checks the schema's
        /// access levels for the calling add-in.
        /// </summary>
        public bool ReadAccessGranted() => true;
        public bool WriteAccessGranted() => true;

        private Field FieldFor(string fieldName, Type type)
        {
            if (!IsValid()) throw new InvalidOperationException("The entity is not valid (it has no schema).");
            var field = Schema.GetField(fieldName) ?? throw new ArgumentException($"The schema has no field '{fieldName}'.", nameof(fieldName));
            if (field.ValueType != type) throw new ArgumentException($"The field '{fieldName}' holds {field.ValueType.Name}, not {type.Name}.");
            return field;
        }

        public void Set<FieldType>(string fieldName, FieldType value) => Values[FieldFor(fieldName, typeof(FieldType)).FieldName] = value;
        public void Set<FieldType>(Field field, FieldType value) => Set(field?.FieldName, value);
        /// <summary>
        /// The unit argument is ignored, so the value is stored exactly as given, whereas Revit
        /// converts it from the given unit to internal units before storing it.
        /// </summary>
        public void Set<FieldType>(string fieldName, FieldType value, ForgeTypeId unitTypeId) => Set(fieldName, value);
        public void Set<FieldType>(Field field, FieldType value, ForgeTypeId unitTypeId) => Set(field?.FieldName, value);

        /// <summary>The value, or for a field not set the type's empty value ("" for strings).</summary>
        public FieldType Get<FieldType>(string fieldName)
        {
            var field = FieldFor(fieldName, typeof(FieldType));
            if (Values.TryGetValue(field.FieldName, out var v)) return (FieldType)v;
            if (typeof(FieldType) == typeof(string)) return (FieldType)(object)"";
            if (typeof(FieldType) == typeof(ElementId)) return (FieldType)(object)ElementId.InvalidElementId;
            if (typeof(FieldType) == typeof(XYZ)) return (FieldType)(object)XYZ.Zero;
            return default;
        }
        public FieldType Get<FieldType>(Field field) => Get<FieldType>(field?.FieldName);
        /// <summary>
        /// The unit is ignored here too, so the stored value comes back unchanged, whereas Revit
        /// converts it from internal units to the requested unit.
        /// </summary>
        public FieldType Get<FieldType>(string fieldName, ForgeTypeId unitTypeId) => Get<FieldType>(fieldName);
        public FieldType Get<FieldType>(Field field, ForgeTypeId unitTypeId) => Get<FieldType>(field?.FieldName);

        public void Clear<FieldType>(string fieldName) => Values.Remove(FieldFor(fieldName, typeof(FieldType)).FieldName);
    }

    /// <summary>An element with no graphics that only carries entities.</summary>
    public partial class DataStorage : Element
    {
        internal DataStorage(Document document) : base(document) { }

        public static DataStorage Create(Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            document.CheckModifiable();
            return new DataStorage(document);
        }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private Dictionary<Guid, Entity> modelEntities;
        internal IEnumerable<Entity> ModelEntities => modelEntities?.Values ?? Enumerable.Empty<Entity>();

        /// <summary>A copy of the element's entity of the schema; an invalid Entity when it has none.</summary>
        public Entity GetEntity(Schema schema)
        {
            if (schema == null) throw new ArgumentNullException(nameof(schema));
            return modelEntities != null && modelEntities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (!entity.IsValid()) throw new ArgumentException("The entity is not valid.", nameof(entity));
            Document?.CheckModifiable();
            ModelSetEntity(entity.Copy());
        }

        internal void ModelSetEntity(Entity entity) => (modelEntities ??= new Dictionary<Guid, Entity>())[entity.Schema.GUID] = entity;

        public bool DeleteEntity(Schema schema)
        {
            if (schema == null) throw new ArgumentNullException(nameof(schema));
            Document?.CheckModifiable();
            return modelEntities != null && modelEntities.Remove(schema.GUID);
        }

        public IList<Guid> GetEntitySchemaGuids() => modelEntities?.Keys.ToList() ?? new List<Guid>();
    }

    /// <summary>
    /// The project information element (Revit's ProjectInfo). Named otherwise in the stand-in: the
    /// add-in has a class elletor.core.ProjectInfo that Revit's name would make ambiguous.
    /// </summary>
    public partial class ProjectInformation : Element
    {
        internal ProjectInformation(Document document) : base(document)
        {
            var category = Category.GetCategory(document, (BuiltInCategory)(-2003101));
            category.Name = "Project Information";
            Category = category;
            Name = "Project Information";
        }
    }

    public partial class Document
    {
        /// <summary>The document's project information element, made when first asked for.</summary>
        public ProjectInformation ProjectInformation =>
            elements.OfType<ProjectInformation>().FirstOrDefault() ?? new ProjectInformation(this);
    }
}
