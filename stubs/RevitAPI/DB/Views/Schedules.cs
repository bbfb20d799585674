// Stand-in for Revit's API (ViewSchedule, ScheduleDefinition, SchedulableField, ScheduleField,
// ScheduleFieldId, ScheduleFilter, ScheduleSortGroupField, FormatOptions): schedules whose fields come
// from the parameters found on the scheduled category's elements. The table itself is computed live
// from the model (see ScheduleTable.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ViewSchedule : View
    {
        /// <summary>A schedule of the category's elements (InvalidElementId: a multi-category schedule).</summary>
        public ViewSchedule(Document document, ElementId categoryId = null) : base(document)
        {
            if (document != null) Category = Category.GetCategory(document, BuiltInCategory.OST_Schedules);
            ViewType = ViewType.Schedule;
            Definition = new ScheduleDefinition(this, categoryId ?? ElementId.InvalidElementId);
        }

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) =>
            CreateSchedule(document, categoryId, ElementId.InvalidElementId);

        /// <summary>Named "&lt;category&gt; Schedule" ("Multi-Category Schedule"), numbered when taken.</summary>
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId, ElementId areaSchemeId)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (categoryId == null) throw new ArgumentNullException(nameof(categoryId));
            string categoryName = null;
            if (categoryId != ElementId.InvalidElementId)
            {
                if (categoryId.IntegerValue >= -1) throw new ArgumentException("The id is not a category that can be scheduled.", nameof(categoryId));
                categoryName = Category.GetCategory(document, (BuiltInCategory)categoryId.IntegerValue)?.Name;
            }
            document.CheckModifiable();
            var schedule = new ViewSchedule(document, categoryId) { AreaSchemeId = areaSchemeId ?? ElementId.InvalidElementId };
            schedule.Name = UniqueName(document, ViewType.Schedule, categoryName == null ? "Multi-Category Schedule" : categoryName + " Schedule");
            return schedule;
        }

        public ScheduleDefinition Definition { get; }
        internal ElementId AreaSchemeId { get; private set; } = ElementId.InvalidElementId;
        internal override bool IsGraphical => false;

        public TableData GetTableData() => new TableData(this);

        public string GetCellText(SectionType sectionType, int row, int column) =>
            GetTableData().GetSectionData(sectionType).GetCellText(row, column);

        /// <summary>Writes the header and body as delimited text to folder/name, as Revit's schedule export does.</summary>
        public bool Export(string folder, string name, ViewScheduleExportOptions options)
        {
            if (string.IsNullOrEmpty(folder) || !System.IO.Directory.Exists(folder)) throw new ArgumentException("The folder does not exist.", nameof(folder));
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The file name is empty.", nameof(name));
            options ??= new ViewScheduleExportOptions();
            string q = options.TextQualifier == ExportTextQualifier.DoubleQuote ? "\"" : options.TextQualifier == ExportTextQualifier.Quote ? "'" : "";
            var lines = new List<string>();
            var rows = (options.Title ? ScheduleTable.Rows(this, SectionType.Header) : new List<ScheduleTable.Row>())
                .Concat(ScheduleTable.Rows(this, SectionType.Body)
                    .Where(r => r.Kind != ScheduleTable.RowKind.Headings || options.ColumnHeaders != ExportColumnHeaders.None)
                    .Where(r => options.HeadersFootersBlanks || r.Kind == ScheduleTable.RowKind.Data || r.Kind == ScheduleTable.RowKind.Headings));
            foreach (var row in rows) lines.Add(string.Join(options.FieldDelimiter, row.Cells.Select(c => q + c + q)));
            System.IO.File.WriteAllLines(System.IO.Path.Combine(folder, name), lines);
            return true;
        }
    }

    public partial class ViewScheduleExportOptions
    {
        public ViewScheduleExportOptions() { }
        public string FieldDelimiter { get; set; } = "\t";
        public ExportTextQualifier TextQualifier { get; set; } = ExportTextQualifier.DoubleQuote;
        public ExportColumnHeaders ColumnHeaders { get; set; } = ExportColumnHeaders.OneRow;
        public bool HeadersFootersBlanks { get; set; } = true;
        public bool Title { get; set; } = true;
    }

    public partial class ScheduleFieldId : IEquatable<ScheduleFieldId>
    {
        public ScheduleFieldId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static ScheduleFieldId InvalidScheduleFieldId => new ScheduleFieldId(-1);
        public bool Equals(ScheduleFieldId other) => other is not null && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ScheduleFieldId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ScheduleFieldId a, ScheduleFieldId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ScheduleFieldId a, ScheduleFieldId b) => !(a == b);
    }

    /// <summary>A field a schedule can show: a parameter (by its id) or the element count.</summary>
    public partial class SchedulableField : IEquatable<SchedulableField>
    {
        /// <summary>The parameter id of the Count field (Revit's id, which the add-in matches).</summary>
        internal const int CountParameterId = -1152353;
        internal string KnownName;

        public SchedulableField() : this(ScheduleFieldType.Instance, ElementId.InvalidElementId) { }
        public SchedulableField(ScheduleFieldType fieldType) : this(fieldType, ElementId.InvalidElementId) { }
        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            FieldType = fieldType;
            ParameterId = fieldType == ScheduleFieldType.Count ? new ElementId(CountParameterId) : parameterId ?? ElementId.InvalidElementId;
        }

        public ScheduleFieldType FieldType { get; set; }
        public ElementId ParameterId { get; set; }

        /// <summary>The parameter's name: its definition's name, a readable name for built-ins, "Count" for the count.</summary>
        public string GetName(Document document) => KnownName ?? ScheduleNames.Of(document, FieldType, ParameterId);

        public bool Equals(SchedulableField other) => other is not null && other.FieldType == FieldType && other.ParameterId == ParameterId;
        public override bool Equals(object obj) => Equals(obj as SchedulableField);
        public override int GetHashCode() => ((int)FieldType * 397) ^ ParameterId.IntegerValue;
        public override string ToString() => KnownName ?? $"{FieldType} {ParameterId}";
    }

    /// <summary>A field (column) of a schedule.</summary>
    public partial class ScheduleField
    {
        private readonly string name;
        private FormatOptions formatOptions;
        private double sheetColumnWidth = 1.0 / 12;

        internal ScheduleField(ScheduleFieldId fieldId, SchedulableField source, string name)
        {
            FieldId = fieldId;
            FieldType = source.FieldType;
            ParameterId = source.ParameterId;
            this.name = name ?? "";
            ColumnHeading = this.name;
        }

        public ScheduleFieldId FieldId { get; }
        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
        public string GetName() => name;
        public SchedulableField GetSchedulableField() => new SchedulableField(FieldType, ParameterId) { KnownName = name };

        public string ColumnHeading { get; set; }
        public ScheduleHeadingOrientation HeadingOrientation { get; set; } = ScheduleHeadingOrientation.Horizontal;
        public ScheduleHorizontalAlignment HorizontalAlignment { get; set; } = ScheduleHorizontalAlignment.Left;
        public bool IsHidden { get; set; }
        public ScheduleFieldDisplayType DisplayType { get; set; } = ScheduleFieldDisplayType.Standard;
        /// <summary>
        /// Always false in this stub, unlike Revit, where a calculated field (a formula or
        /// percentage column) reports true.
        /// </summary>
        public bool IsCalculatedField => false;
        public bool IsCount => FieldType == ScheduleFieldType.Count;

        /// <summary>The column's width on sheets, in feet.</summary>
        public double SheetColumnWidth
        {
            get => sheetColumnWidth;
            set
            {
                if (!(value > 0)) throw new ArgumentOutOfRangeException(nameof(value), "The width must be positive.");
                sheetColumnWidth = value;
            }
        }
        public double GridColumnWidth { get; set; } = 1.0 / 12;

        /// <summary>A copy of the field's format options (UseDefault when none were set).</summary>
        public FormatOptions GetFormatOptions() => formatOptions == null ? new FormatOptions() : new FormatOptions(formatOptions);
        public void SetFormatOptions(FormatOptions formatOptions) =>
            this.formatOptions = new FormatOptions(formatOptions ?? throw new ArgumentNullException(nameof(formatOptions)));

        internal FormatOptions Format => formatOptions;
    }

    /// <summary>How a number is shown: converted to a unit, rounded to an accuracy, with a symbol.</summary>
    public partial class FormatOptions
    {
        private double accuracy = 0.01;
        private ForgeTypeId unitTypeId, symbolTypeId;

        public FormatOptions() { UseDefault = true; }
        public FormatOptions(ForgeTypeId unitTypeId) { SetUnitTypeId(unitTypeId); }
        public FormatOptions(ForgeTypeId unitTypeId, ForgeTypeId symbolTypeId) : this(unitTypeId) { SetSymbolTypeId(symbolTypeId); }
        public FormatOptions(FormatOptions other)
        {
            UseDefault = other.UseDefault; accuracy = other.accuracy; unitTypeId = other.unitTypeId; symbolTypeId = other.symbolTypeId;
            SuppressTrailingZeros = other.SuppressTrailingZeros;
        }

        public bool UseDefault { get; set; }
        public bool SuppressTrailingZeros { get; set; }

        public double Accuracy
        {
            get => accuracy;
            set
            {
                if (!(value > 0)) throw new ArgumentOutOfRangeException(nameof(value), "The accuracy must be positive.");
                accuracy = value;
            }
        }

        public ForgeTypeId GetUnitTypeId() => unitTypeId ?? new ForgeTypeId("");
        public void SetUnitTypeId(ForgeTypeId unitTypeId) { this.unitTypeId = unitTypeId; UseDefault = false; }
        public ForgeTypeId GetSymbolTypeId() => symbolTypeId ?? new ForgeTypeId("");
        public void SetSymbolTypeId(ForgeTypeId symbolTypeId) { this.symbolTypeId = symbolTypeId; }

        /// <summary>An internal (feet) value as these options show it, e.g. 12.3456 m with accuracy 0.01 → "12.35 m".</summary>
        internal string Format(double internalValue)
        {
            double v = unitTypeId == null || unitTypeId.Empty() ? internalValue : UnitUtils.ConvertFromInternalUnits(internalValue, unitTypeId);
            int decimals = 0;
            for (double a = accuracy; a < 1 - 1e-9 && decimals < 12; a *= 10) decimals++;
            v = Math.Round(v / accuracy, MidpointRounding.AwayFromZero) * accuracy;
            string text = v.ToString((SuppressTrailingZeros ? "0." + new string('#', decimals) : "F" + decimals), CultureInfo.InvariantCulture);
            string symbol = SymbolText(symbolTypeId);
            return symbol.Length == 0 ? text : text + " " + symbol;
        }

        private static string SymbolText(ForgeTypeId symbol)
        {
            if (symbol == null || symbol.Empty()) return "";
            string id = symbol.TypeId;
            int colon = id.IndexOf(':'), dash = id.LastIndexOf('-');
            string key = colon >= 0 ? id.Substring(colon + 1, (dash > colon ? dash : id.Length) - colon - 1) : id;
            return key switch
            {
                "meter" => "m", "mm" => "mm", "millimeter" => "mm", "cm" => "cm", "centimeter" => "cm", "m" => "m",
                "footSingleQuote" => "'", "ft" => "ft", "inchDoubleQuote" => "\"", "in" => "in",
                "meterSup2" => "m²", "meterSup3" => "m³", _ => key,
            };
        }
    }

    public partial class ScheduleFilter
    {
        private object value;

        public ScheduleFilter() { FieldId = ScheduleFieldId.InvalidScheduleFieldId; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType) { FieldId = fieldId; FilterType = filterType; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, ElementId value) : this(fieldId, filterType) { this.value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType) { this.value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, double value) : this(fieldId, filterType) { this.value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, int value) : this(fieldId, filterType) { this.value = value; }
        internal ScheduleFilter(ScheduleFilter other) : this(other.FieldId, other.FilterType) { value = other.value; }

        public ScheduleFieldId FieldId { get; set; }
        public ScheduleFilterType FilterType { get; set; }
        internal object Value => value;

        public bool IsNullValue => value == null;
        public bool IsStringValue => value is string;
        public bool IsDoubleValue => value is double;
        public bool IsIntegerValue => value is int;
        public bool IsElementIdValue => value is ElementId;
        public string GetStringValue() => value as string ?? throw new InvalidOperationException("The filter value is not a string.");
        public double GetDoubleValue() => value is double d ? d : throw new InvalidOperationException("The filter value is not a double.");
        public int GetIntegerValue() => value is int i ? i : throw new InvalidOperationException("The filter value is not an integer.");
        public ElementId GetElementIdValue() => value as ElementId ?? throw new InvalidOperationException("The filter value is not an ElementId.");
        public void SetValue(string v) { value = v; }
        public void SetValue(double v) { value = v; }
        public void SetValue(int v) { value = v; }
        public void SetValue(ElementId v) { value = v; }
        public void SetNullValue() { value = null; }
    }

    public partial class ScheduleSortGroupField
    {
        public ScheduleSortGroupField() : this(ScheduleFieldId.InvalidScheduleFieldId) { }
        public ScheduleSortGroupField(ScheduleFieldId fieldId) : this(fieldId, ScheduleSortOrder.Ascending) { }
        public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder sortOrder) { FieldId = fieldId; SortOrder = sortOrder; }
        internal ScheduleSortGroupField(ScheduleSortGroupField o) : this(o.FieldId, o.SortOrder)
        {
            ShowHeader = o.ShowHeader; ShowFooter = o.ShowFooter; ShowFooterTitle = o.ShowFooterTitle;
            ShowFooterCount = o.ShowFooterCount; ShowBlankLine = o.ShowBlankLine;
        }

        public ScheduleFieldId FieldId { get; set; }
        public ScheduleSortOrder SortOrder { get; set; }
        /// <summary>A header row with the group's value before each group.</summary>
        public bool ShowHeader { get; set; }
        /// <summary>A footer row after each group: its value (ShowFooterTitle), count (ShowFooterCount) and totals.</summary>
        public bool ShowFooter { get; set; }
        public bool ShowFooterTitle { get; set; } = true;
        public bool ShowFooterCount { get; set; } = true;
        /// <summary>A blank row after each group.</summary>
        public bool ShowBlankLine { get; set; }
    }

    /// <summary>What a schedule shows: its fields, filters and sorting/grouping.</summary>
    public partial class ScheduleDefinition
    {
        private readonly ViewSchedule schedule;
        private readonly List<ScheduleField> fields = new List<ScheduleField>();
        private readonly List<ScheduleFilter> filters = new List<ScheduleFilter>();
        private readonly List<ScheduleSortGroupField> sortGroupFields = new List<ScheduleSortGroupField>();
        private int nextFieldId;

        internal ScheduleDefinition(ViewSchedule schedule, ElementId categoryId)
        {
            this.schedule = schedule;
            CategoryId = categoryId;
        }

        private Document Document => schedule.Document;

        public ElementId CategoryId { get; }
        public bool IsItemized { get; set; } = true;
        /// <summary>Whether the body's first row holds the column headings.</summary>
        public bool ShowHeaders { get; set; } = true;
        /// <summary>Whether the header section holds the schedule's name.</summary>
        public bool ShowTitle { get; set; } = true;
        public bool ShowGrandTotal { get; set; }
        public bool ShowGrandTotalTitle { get; set; } = true;
        public bool ShowGrandTotalCount { get; set; }
        public string GrandTotalTitle { get; set; } = "Grand total";
        /// <summary>
        /// This stub only stores the flag: ScheduledElements reads only this document's elements,
        /// so linked models' elements are never listed, unlike Revit, which includes them when this
        /// is set.
        /// </summary>
        public bool IncludeLinkedFiles { get; set; }

        // ---- fields ----

        /// <summary>
        /// The Count field, then every built-in and named parameter found on the scheduled elements and
        /// their types (a type's parameter as an ElementType field). Project and shared parameters have
        /// their ParameterElement's (SharedParameterElement's) definition id.
        /// </summary>
        public IList<SchedulableField> GetSchedulableFields()
        {
            // This stub finds fields only on elements present in the model, so a category with no
            // elements offers just Count, unlike Revit, which lists a category's fields whether or
            // not it has any elements.
            var result = new List<SchedulableField> { new SchedulableField(ScheduleFieldType.Count) { KnownName = "Count" } };
            var seenIds = new HashSet<int> { SchedulableField.CountParameterId };
            var seenNames = new HashSet<string>();
            var builtIns = Enum.GetValues(typeof(BuiltInParameter)).Cast<BuiltInParameter>().Where(b => b != BuiltInParameter.INVALID).Distinct().ToList();

            void Add(Parameter p, Element type)
            {
                var fieldType = p.Element != null && ReferenceEquals(p.Element, type) ? ScheduleFieldType.ElementType : ScheduleFieldType.Instance;
                if (ScheduleNames.BuiltInOf(p) is BuiltInParameter bip)
                {
                    if (seenIds.Add((int)bip)) result.Add(new SchedulableField(fieldType, new ElementId((int)bip)) { KnownName = ScheduleNames.Of(bip, p) });
                }
                else if (seenNames.Add(p.Definition.Name))
                    result.Add(new SchedulableField(fieldType, ScheduleNames.IdOf(Document, p)) { KnownName = p.Definition.Name });
            }

            foreach (var element in ScheduledElements())
            {
                var type = Document.GetElement(element.GetTypeId());
                foreach (var bip in builtIns)
                    if (!seenIds.Contains((int)bip) && element.get_Parameter(bip) is Parameter p) Add(p, type);
                foreach (var p in element.parameterList.ToList()) Add(p, type);
                if (type != null) foreach (var p in type.parameterList.ToList()) Add(p, type);
            }
            return result;
        }

        public ScheduleField AddField(SchedulableField schedulableField) => InsertField(schedulableField, fields.Count);

        public ScheduleField AddField(ScheduleFieldType fieldType) => AddField(new SchedulableField(fieldType));

        public ScheduleField AddField(ScheduleFieldType fieldType, ElementId parameterId) => AddField(new SchedulableField(fieldType, parameterId));

        /// <summary>Adds the field at the index; it must be one of GetSchedulableFields().</summary>
        public ScheduleField InsertField(SchedulableField schedulableField, int index)
        {
            if (schedulableField == null) throw new ArgumentNullException(nameof(schedulableField));
            if (index < 0 || index > fields.Count) throw new ArgumentOutOfRangeException(nameof(index));
            var known = GetSchedulableFields().FirstOrDefault(f => f.Equals(schedulableField))
                ?? throw new ArgumentException("The field is not a schedulable field of this schedule.", nameof(schedulableField));
            Document.CheckModifiable();
            var field = new ScheduleField(new ScheduleFieldId(nextFieldId++), known, known.GetName(Document));
            fields.Insert(index, field);
            return field;
        }

        public void RemoveField(ScheduleFieldId fieldId)
        {
            var field = GetField(fieldId) ?? throw new ArgumentException("The field is not in the schedule.", nameof(fieldId));
            Document.CheckModifiable();
            fields.Remove(field);
            filters.RemoveAll(f => f.FieldId == fieldId);
            sortGroupFields.RemoveAll(f => f.FieldId == fieldId);
        }

        public void RemoveField(int index) => RemoveField(GetFieldId(index));

        public int GetFieldCount() => fields.Count;
        public ScheduleField GetField(int index) =>
            index >= 0 && index < fields.Count ? fields[index] : throw new ArgumentOutOfRangeException(nameof(index));
        public ScheduleField GetField(ScheduleFieldId fieldId) => fields.FirstOrDefault(f => f.FieldId == fieldId);
        public ScheduleFieldId GetFieldId(int index) => GetField(index).FieldId;
        public int GetFieldIndex(ScheduleFieldId fieldId) => fields.FindIndex(f => f.FieldId == fieldId);
        public bool IsValidFieldId(ScheduleFieldId fieldId) => GetField(fieldId) != null;
        public IList<ScheduleFieldId> GetFieldOrder() => fields.Select(f => f.FieldId).ToList();

        /// <summary>Reorders the fields; the ids must be all the schedule's fields, each once.</summary>
        public void SetFieldOrder(IList<ScheduleFieldId> fieldIds)
        {
            if (fieldIds == null) throw new ArgumentNullException(nameof(fieldIds));
            if (fieldIds.Count != fields.Count || fieldIds.Distinct().Count() != fields.Count || fieldIds.Any(id => GetField(id) == null))
                throw new ArgumentException("The ids must be the schedule's fields, each exactly once.", nameof(fieldIds));
            Document.CheckModifiable();
            var reordered = fieldIds.Select(GetField).ToList();
            fields.Clear();
            fields.AddRange(reordered);
        }

        // ---- filters ----

        /// <summary>Adds a filter on one of the schedule's fields (at most 8 filters).</summary>
        public void AddFilter(ScheduleFilter filter) => InsertFilter(filter, filters.Count);

        public void InsertFilter(ScheduleFilter filter, int index)
        {
            if (filter == null) throw new ArgumentNullException(nameof(filter));
            if (GetField(filter.FieldId) == null) throw new ArgumentException("The filter's field is not in the schedule.", nameof(filter));
            if (filters.Count >= 8) throw new InvalidOperationException("A schedule can have at most 8 filters.");
            if (index < 0 || index > filters.Count) throw new ArgumentOutOfRangeException(nameof(index));
            Document.CheckModifiable();
            filters.Insert(index, new ScheduleFilter(filter));
        }

        public int GetFilterCount() => filters.Count;
        public ScheduleFilter GetFilter(int index) => new ScheduleFilter(filters[index]);
        public IList<ScheduleFilter> GetFilters() => filters.Select(f => new ScheduleFilter(f)).ToList();
        public void SetFilter(int index, ScheduleFilter filter) { Document.CheckModifiable(); filters[index] = new ScheduleFilter(filter); }
        public void RemoveFilter(int index) { Document.CheckModifiable(); filters.RemoveAt(index); }
        public void ClearFilters() { Document.CheckModifiable(); filters.Clear(); }

        // ---- sorting and grouping ----

        public void AddSortGroupField(ScheduleSortGroupField sortGroupField) => InsertSortGroupField(sortGroupField, sortGroupFields.Count);

        public void InsertSortGroupField(ScheduleSortGroupField sortGroupField, int index)
        {
            if (sortGroupField == null) throw new ArgumentNullException(nameof(sortGroupField));
            if (GetField(sortGroupField.FieldId) == null) throw new ArgumentException("The sort field is not in the schedule.", nameof(sortGroupField));
            if (index < 0 || index > sortGroupFields.Count) throw new ArgumentOutOfRangeException(nameof(index));
            Document.CheckModifiable();
            sortGroupFields.Insert(index, new ScheduleSortGroupField(sortGroupField));
        }

        public int GetSortGroupFieldCount() => sortGroupFields.Count;
        public ScheduleSortGroupField GetSortGroupField(int index) => new ScheduleSortGroupField(sortGroupFields[index]);
        public IList<ScheduleSortGroupField> GetSortGroupFields() => sortGroupFields.Select(f => new ScheduleSortGroupField(f)).ToList();
        public void SetSortGroupField(int index, ScheduleSortGroupField field) { Document.CheckModifiable(); sortGroupFields[index] = new ScheduleSortGroupField(field); }
        public void RemoveSortGroupField(int index) { Document.CheckModifiable(); sortGroupFields.RemoveAt(index); }
        public void ClearSortGroupFields() { Document.CheckModifiable(); sortGroupFields.Clear(); }

        // ---- for the table ----

        internal IReadOnlyList<ScheduleField> Fields => fields;
        internal IReadOnlyList<ScheduleFilter> Filters => filters;
        internal IReadOnlyList<ScheduleSortGroupField> SortGroupFields => sortGroupFields;

        private static readonly HashSet<int> notScheduled = new HashSet<int>
        {
            (int)BuiltInCategory.OST_Views, (int)BuiltInCategory.OST_Schedules, (int)BuiltInCategory.OST_Sheets,
            (int)BuiltInCategory.OST_Levels, (int)BuiltInCategory.OST_Rooms, (int)BuiltInCategory.OST_PipeTags,
            (int)BuiltInCategory.OST_GenericAnnotation, (int)BuiltInCategory.OST_Elev, (int)BuiltInCategory.OST_ImportObjectStyles,
            (int)BuiltInCategory.OST_PipingSystem, ViewsCategories.TextNotes, ViewsCategories.RasterImages,
        };

        /// <summary>
        /// The instances the schedule lists: those of its category, or for a multi-category schedule the
        /// model elements (no views, annotations, levels, rooms or systems).
        /// </summary>
        internal IEnumerable<Element> ScheduledElements() =>
            Document.Elements.Where(e => !(e is ElementType) && e.Category != null && (CategoryId != ElementId.InvalidElementId
                ? e.Category.Id == CategoryId
                : !(e is View) && !(e is TextNote) && !(e is IndependentTag) && !notScheduled.Contains(e.Category.Id.IntegerValue)));

        /// <summary>The parameter a field shows for the element (null when it has none, and for Count).</summary>
        internal Parameter FindParameter(Element element, ScheduleField field)
        {
            if (field.FieldType == ScheduleFieldType.Count) return null;
            int id = field.ParameterId.IntegerValue;
            var type = Document.GetElement(element.GetTypeId());
            if (id < -1)
            {
                var bip = (BuiltInParameter)id;
                return field.FieldType == ScheduleFieldType.ElementType
                    ? type?.get_Parameter(bip) ?? element.get_Parameter(bip)
                    : element.get_Parameter(bip);
            }
            Parameter Named(Element e) => e?.parameterList.FirstOrDefault(p => ScheduleNames.BuiltInOf(p) == null && p.Definition.Name == field.GetName());
            return field.FieldType == ScheduleFieldType.ElementType ? Named(type) ?? Named(element) : Named(element) ?? Named(type);
        }
    }

    /// <summary>Names and ids of schedule fields.</summary>
    internal static class ScheduleNames
    {
        private static readonly Dictionary<BuiltInParameter, string> readable = new Dictionary<BuiltInParameter, string>
        {
            [BuiltInParameter.ALL_MODEL_MARK] = "Mark", [BuiltInParameter.DOOR_NUMBER] = "Mark",
            [BuiltInParameter.FAMILY_LEVEL_PARAM] = "Level", [BuiltInParameter.WALL_ATTR_ROOM_BOUNDING] = "Room Bounding",
            [BuiltInParameter.SYMBOL_NAME_PARAM] = "Type Name", [BuiltInParameter.ALL_MODEL_TYPE_NAME] = "Type Name",
            [BuiltInParameter.ALL_MODEL_FAMILY_NAME] = "Family Name", [BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM] = "Family Name",
            [BuiltInParameter.ELEM_TYPE_PARAM] = "Type", [BuiltInParameter.ELEM_FAMILY_PARAM] = "Family",
            [BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM] = "Family and Type", [BuiltInParameter.SYMBOL_ID_PARAM] = "Type Id",
            [BuiltInParameter.ELEM_PARTITION_PARAM] = "Workset", [BuiltInParameter.OMNICLASS_CODE] = "OmniClass Number",
            [BuiltInParameter.CURVE_ELEM_LENGTH] = "Length", [BuiltInParameter.VIEW_SCALE] = "View Scale",
            [BuiltInParameter.MODEL_GRAPHICS_STYLE] = "Visual Style", [BuiltInParameter.ROOM_NAME] = "Name",
            [BuiltInParameter.ROOM_NUMBER] = "Number", [BuiltInParameter.ROOM_LEVEL_NAME] = "Level",
            [BuiltInParameter.SHEET_NAME] = "Sheet Name", [BuiltInParameter.SHEET_NUMBER] = "Sheet Number",
            [BuiltInParameter.ALL_MODEL_TYPE_COMMENTS] = "Type Comments", [BuiltInParameter.ALL_MODEL_TYPE_MARK] = "Type Mark",
            [BuiltInParameter.ALL_MODEL_DESCRIPTION] = "Description", [BuiltInParameter.ALL_MODEL_MANUFACTURER] = "Manufacturer",
            [BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS] = "Comments", [BuiltInParameter.RBS_PIPE_DIAMETER_PARAM] = "Diameter",
            [BuiltInParameter.RBS_PIPE_INNER_DIAM_PARAM] = "Inside Diameter", [BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM] = "Diameter(Trade Size)",
            [BuiltInParameter.RBS_PIPE_MATERIAL_PARAM] = "Material", [BuiltInParameter.RBS_PIPE_CALCULATED_SIZE] = "Size",
            [BuiltInParameter.RBS_UTILITY_PRESSURE_DROP_PARAM] = "Pressure Drop", [BuiltInParameter.RBS_CALCULATED_LOSS_COEFFICIENT] = "Loss Coefficient",
            [BuiltInParameter.IFAMILY_PART_TYPE_PARAM] = "Part Type", [BuiltInParameter.RBS_SYSTEM_NAME_PARAM] = "System Name",
            [BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM] = "System Type", [BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM] = "System Abbreviation",
            [BuiltInParameter.RBS_CALCULATED_SIZE] = "Size", [BuiltInParameter.ELEM_CATEGORY_PARAM] = "Category", [BuiltInParameter.RBS_START_LEVEL_PARAM] = "Reference Level",
            [BuiltInParameter.VIEW_TEMPLATE] = "View Template", [BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE] = "Annotation Crop",
        };

        /// <summary>The built-in parameter a parameter is, or null for project/shared/family parameters.</summary>
        internal static BuiltInParameter? BuiltInOf(Parameter p) =>
            p.Definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? d.BuiltInParameter : (BuiltInParameter?)null;

        /// <summary>A readable name: Revit's for the built-ins it knows, else "Type Comments"-style from the enum name, else the definition's name.</summary>
        internal static string Of(BuiltInParameter bip, Parameter p = null)
        {
            if (readable.TryGetValue(bip, out var name)) return name;
            if (Enum.IsDefined(typeof(BuiltInParameter), bip))
                return string.Join(" ", bip.ToString().Split('_').Where(w => w.Length > 0).Select(w => w.Substring(0, 1) + w.Substring(1).ToLowerInvariant()));
            string own = p?.Definition?.Name;
            return !string.IsNullOrEmpty(own) && own != ((int)bip).ToString() ? own : "Parameter " + (int)bip;
        }

        internal static string Of(Document document, ScheduleFieldType fieldType, ElementId parameterId)
        {
            if (fieldType == ScheduleFieldType.Count) return "Count";
            int id = parameterId?.IntegerValue ?? -1;
            if (id < -1) return Of((BuiltInParameter)id);
            var shared = document?.Elements.OfType<ParameterElement>().FirstOrDefault(s => s.GetDefinition()?.Id?.IntegerValue == id);
            if (shared != null) return shared.GetDefinition().Name;
            var own = document?.Elements.SelectMany(e => e.parameterList).FirstOrDefault(p => p.Definition is InternalDefinition d && d.Id?.IntegerValue == id);
            return own?.Definition.Name ?? "";
        }

        /// <summary>A project/shared parameter's id: its ParameterElement's definition id, else its own definition's.</summary>
        internal static ElementId IdOf(Document document, Parameter p)
        {
            var shared = document.Elements.OfType<ParameterElement>().FirstOrDefault(s => s.GetDefinition()?.Name == p.Definition.Name);
            return shared?.GetDefinition()?.Id ?? (p.Definition as InternalDefinition)?.Id ?? ElementId.InvalidElementId;
        }
    }
}
