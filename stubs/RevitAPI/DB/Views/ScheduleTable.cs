// Stand-in for Revit's API (TableData, TableSectionData, TableCellStyle, TableCellStyleOverrideOptions):
// a schedule's table, computed live from the model each time it is read. The header section holds the
// schedule's name; the body holds the column headings (first row), then the rows: the scheduled
// elements that pass every filter, sorted by the sort fields, one row per element when itemized and one
// per group of equal sort values otherwise, with group headers, footers, blank lines and a grand total
// when the sort fields and the definition ask for them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class TableData
    {
        private readonly ViewSchedule schedule;
        internal TableData(ViewSchedule schedule) { this.schedule = schedule; }

        public int NumberOfSections => 2;
        public TableSectionData GetSectionData(SectionType sectionType) => new TableSectionData(schedule, sectionType);
        public TableSectionData GetSectionData(int section) => GetSectionData((SectionType)section);
        public bool IsValidSectionType(SectionType sectionType) => sectionType == SectionType.Header || sectionType == SectionType.Body;
    }

    public partial class TableSectionData
    {
        private readonly ViewSchedule schedule;
        private readonly SectionType section;

        internal TableSectionData(ViewSchedule schedule, SectionType section) { this.schedule = schedule; this.section = section; }

        public int NumberOfRows => ScheduleTable.Rows(schedule, section).Count;
        public int NumberOfColumns => ScheduleTable.ColumnCount(schedule, section);
        public int FirstRowNumber => 0;
        public int LastRowNumber => NumberOfRows - 1;
        public int FirstColumnNumber => 0;
        public int LastColumnNumber => NumberOfColumns - 1;

        public string GetCellText(int row, int column)
        {
            var rows = ScheduleTable.Rows(schedule, section);
            Check(row, column, rows.Count);
            return rows[row].Cells[column];
        }

        /// <summary>Header cells only (the body comes from the model).</summary>
        public void SetCellText(int row, int column, string text)
        {
            if (section != SectionType.Header) throw new InvalidOperationException("Only the header section's cells can be edited.");
            Check(row, column, NumberOfRows);
            schedule.Document.CheckModifiable();
            schedule.HeaderTexts[(row, column)] = text ?? "";
        }

        public TableCellStyle GetTableCellStyle(int row, int column)
        {
            Check(row, column, NumberOfRows);
            return schedule.CellStyles.TryGetValue((section, row, column), out var s) ? new TableCellStyle(s) : new TableCellStyle();
        }

        public void SetCellStyle(int row, int column, TableCellStyle style)
        {
            if (style == null) throw new ArgumentNullException(nameof(style));
            Check(row, column, NumberOfRows);
            schedule.Document.CheckModifiable();
            schedule.CellStyles[(section, row, column)] = new TableCellStyle(style);
        }

        /// <summary>The column's width in feet (its field's sheet column width).</summary>
        public double GetColumnWidth(int column)
        {
            var fields = ScheduleTable.VisibleFields(schedule);
            if (column < 0 || column >= NumberOfColumns) throw new ArgumentOutOfRangeException(nameof(column));
            return column < fields.Count ? fields[column].SheetColumnWidth : 1.0 / 12;
        }

        private void Check(int row, int column, int rows)
        {
            if (row < 0 || row >= rows) throw new ArgumentOutOfRangeException(nameof(row), $"Row {row} is outside the section ({rows} rows).");
            int columns = NumberOfColumns;
            if (column < 0 || column >= columns) throw new ArgumentOutOfRangeException(nameof(column), $"Column {column} is outside the section ({columns} columns).");
        }
    }

    public partial class TableCellStyle
    {
        private TableCellStyleOverrideOptions options = new TableCellStyleOverrideOptions();

        public TableCellStyle() { }
        internal TableCellStyle(TableCellStyle o)
        {
            BackgroundColor = o.BackgroundColor; TextColor = o.TextColor; FontName = o.FontName; TextSize = o.TextSize;
            IsFontBold = o.IsFontBold; IsFontItalic = o.IsFontItalic; IsFontUnderline = o.IsFontUnderline;
            FontHorizontalAlignment = o.FontHorizontalAlignment; FontVerticalAlignment = o.FontVerticalAlignment;
            options = new TableCellStyleOverrideOptions(o.options);
        }

        public Color BackgroundColor { get; set; } = new Color(255, 255, 255);
        public Color TextColor { get; set; } = new Color(0, 0, 0);
        public string FontName { get; set; } = "Arial";
        public double TextSize { get; set; } = 9;
        public bool IsFontBold { get; set; }
        public bool IsFontItalic { get; set; }
        public bool IsFontUnderline { get; set; }
        public HorizontalAlignmentStyle FontHorizontalAlignment { get; set; } = HorizontalAlignmentStyle.Left;
        public VerticalAlignmentStyle FontVerticalAlignment { get; set; } = VerticalAlignmentStyle.Middle;

        public TableCellStyleOverrideOptions GetCellStyleOverrideOptions() => new TableCellStyleOverrideOptions(options);
        public void SetCellStyleOverrideOptions(TableCellStyleOverrideOptions overrideOptions) =>
            options = new TableCellStyleOverrideOptions(overrideOptions ?? throw new ArgumentNullException(nameof(overrideOptions)));
        public void ResetOverride() { options = new TableCellStyleOverrideOptions(); }
    }

    /// <summary>Which of a cell style's settings override the schedule's appearance.</summary>
    public partial class TableCellStyleOverrideOptions
    {
        public TableCellStyleOverrideOptions() { }
        internal TableCellStyleOverrideOptions(TableCellStyleOverrideOptions o)
        {
            BackgroundColor = o.BackgroundColor; FontColor = o.FontColor; Font = o.Font; FontSize = o.FontSize; Bold = o.Bold;
            Italics = o.Italics; Underline = o.Underline; HorizontalAlignment = o.HorizontalAlignment; VerticalAlignment = o.VerticalAlignment;
        }

        public bool BackgroundColor { get; set; }
        public bool FontColor { get; set; }
        public bool Font { get; set; }
        public bool FontSize { get; set; }
        public bool Bold { get; set; }
        public bool Italics { get; set; }
        public bool Underline { get; set; }
        public bool HorizontalAlignment { get; set; }
        public bool VerticalAlignment { get; set; }

        public void SetAllOverrides(bool setting)
        {
            BackgroundColor = FontColor = Font = FontSize = Bold = Italics = Underline = HorizontalAlignment = VerticalAlignment = setting;
        }
    }

    public partial class ViewSchedule
    {
        internal Dictionary<(SectionType, int, int), TableCellStyle> CellStyles { get; } = new Dictionary<(SectionType, int, int), TableCellStyle>();
        internal Dictionary<(int, int), string> HeaderTexts { get; } = new Dictionary<(int, int), string>();
    }

    /// <summary>Computes a schedule's rows from the model.</summary>
    internal static class ScheduleTable
    {
        internal enum RowKind { Title, Headings, GroupHeader, Data, Footer, Blank, GrandTotal }

        internal sealed class Row
        {
            public RowKind Kind;
            public string[] Cells;
        }

        internal static List<ScheduleField> VisibleFields(ViewSchedule schedule) =>
            schedule.Definition.Fields.Where(f => !f.IsHidden).ToList();

        internal static int ColumnCount(ViewSchedule schedule, SectionType section)
        {
            int n = VisibleFields(schedule).Count;
            return section == SectionType.Header ? Math.Max(1, n) : section == SectionType.Body ? n : 0;
        }

        internal static List<Row> Rows(ViewSchedule schedule, SectionType section)
        {
            var definition = schedule.Definition;
            var fields = VisibleFields(schedule);
            var rows = new List<Row>();
            if (section == SectionType.Header)
            {
                if (!definition.ShowTitle) return rows;
                var cells = Blank(Math.Max(1, fields.Count));
                cells[0] = schedule.Name;
                foreach (var kv in schedule.HeaderTexts)
                    if (kv.Key.Item1 == 0 && kv.Key.Item2 < cells.Length) cells[kv.Key.Item2] = kv.Value;
                rows.Add(new Row { Kind = RowKind.Title, Cells = cells });
                return rows;
            }
            if (section != SectionType.Body) return rows;

            if (definition.ShowHeaders) rows.Add(new Row { Kind = RowKind.Headings, Cells = fields.Select(f => f.ColumnHeading ?? "").ToArray() });

            var doc = schedule.Document;
            var sorts = definition.SortGroupFields.Select(s => (sort: s, field: definition.GetField(s.FieldId))).Where(s => s.field != null).ToList();
            var elements = definition.ScheduledElements().Where(e => definition.Filters.All(f => Passes(definition, e, f))).ToList();

            // Sort: by each sort field in turn, then by id (Revit's order for equal values).
            int Compare(Element a, Element b)
            {
                foreach (var (sort, field) in sorts)
                {
                    int c = CompareValues(definition, field, a, b);
                    if (c != 0) return sort.SortOrder == ScheduleSortOrder.Descending ? -c : c;
                }
                return 0;
            }
            var sorted = elements.OrderBy(e => e, Comparer<Element>.Create(Compare)).ThenBy(e => e.Id.IntegerValue).ToList();

            // Units: one per element, or (not itemized) one per run of equal sort values.
            var units = new List<List<Element>>();
            foreach (var e in sorted)
            {
                if (!definition.IsItemized && units.Count > 0 && Compare(units[units.Count - 1][0], e) == 0) units[units.Count - 1].Add(e);
                else units.Add(new List<Element> { e });
            }

            int levels = sorts.Count;
            var groupElements = Enumerable.Range(0, levels).Select(_ => new List<Element>()).ToList();
            void Close(int level)
            {
                var (sort, field) = sorts[level];
                var members = groupElements[level];
                if (sort.ShowFooter && members.Count > 0)
                {
                    string title = (sort.ShowFooterTitle ? ValueText(definition, field, members[0]) : "") +
                                   (sort.ShowFooterCount ? (sort.ShowFooterTitle ? ": " : "") + members.Count.ToString(CultureInfo.InvariantCulture) : "");
                    rows.Add(new Row { Kind = RowKind.Footer, Cells = TotalsCells(definition, fields, members, title) });
                }
                if (sort.ShowBlankLine) rows.Add(new Row { Kind = RowKind.Blank, Cells = Blank(fields.Count) });
                members.Clear();
            }

            for (int k = 0; k < units.Count; k++)
            {
                var unit = units[k];
                int change = 0;
                if (k > 0)
                {
                    var previous = units[k - 1][0];
                    change = levels;
                    for (int i = 0; i < levels; i++)
                        if (CompareValues(definition, sorts[i].field, previous, unit[0]) != 0) { change = i; break; }
                    for (int i = levels - 1; i >= change; i--) Close(i);
                }
                for (int i = change; i < levels; i++)
                    if (sorts[i].sort.ShowHeader && fields.Count > 0)
                    {
                        var cells = Blank(fields.Count);
                        cells[0] = ValueText(definition, sorts[i].field, unit[0]);
                        rows.Add(new Row { Kind = RowKind.GroupHeader, Cells = cells });
                    }
                rows.Add(new Row { Kind = RowKind.Data, Cells = fields.Select(f => CellText(definition, f, unit)).ToArray() });
                foreach (var g in groupElements) g.AddRange(unit);
            }
            if (units.Count > 0) for (int i = levels - 1; i >= 0; i--) Close(i);

            if (definition.ShowGrandTotal)
            {
                string title = (definition.ShowGrandTotalTitle ? definition.GrandTotalTitle ?? "" : "") +
                               (definition.ShowGrandTotalCount ? (definition.ShowGrandTotalTitle ? ": " : "") + sorted.Count.ToString(CultureInfo.InvariantCulture) : "");
                rows.Add(new Row { Kind = RowKind.GrandTotal, Cells = TotalsCells(definition, fields, sorted, title) });
            }
            return rows;
        }

        private static string[] Blank(int n) => Enumerable.Repeat("", n).ToArray();

        /// <summary>A footer/total row: the title in the first column, totals in the totalled and count columns.</summary>
        private static string[] TotalsCells(ScheduleDefinition definition, List<ScheduleField> fields, List<Element> members, string title)
        {
            var cells = fields.Select(f => f.FieldType == ScheduleFieldType.Count || f.DisplayType != ScheduleFieldDisplayType.Standard
                ? Aggregate(definition, f, members) ?? "" : "").ToArray();
            if (cells.Length > 0 && title.Length > 0) cells[0] = title;
            return cells;
        }

        /// <summary>A data cell: the count, a total (Totals/Min/Max fields of rows that merge elements) or the shared value ("" when they differ).</summary>
        private static string CellText(ScheduleDefinition definition, ScheduleField field, List<Element> elements)
        {
            if (field.FieldType == ScheduleFieldType.Count) return elements.Count.ToString(CultureInfo.InvariantCulture);
            if (elements.Count > 1 && field.DisplayType != ScheduleFieldDisplayType.Standard && Aggregate(definition, field, elements) is string total)
                return total;
            var texts = elements.Select(e => ValueText(definition, field, e)).Distinct().ToList();
            return texts.Count == 1 ? texts[0] : "";
        }

        private static string Aggregate(ScheduleDefinition definition, ScheduleField field, List<Element> elements)
        {
            if (field.FieldType == ScheduleFieldType.Count) return elements.Count.ToString(CultureInfo.InvariantCulture);
            var parameters = elements.Select(e => definition.FindParameter(e, field)).Where(p => p != null).ToList();
            var numbers = parameters.Where(p => p.StorageType == StorageType.Double || p.StorageType == StorageType.Integer).ToList();
            if (numbers.Count == 0) return null;
            bool isDouble = numbers.Any(p => p.StorageType == StorageType.Double);
            var values = numbers.Select(p => p.StorageType == StorageType.Double ? p.AsDouble() : p.AsInteger()).ToList();
            string Show(double v) => isDouble ? NumberText(field, v) : ((long)v).ToString(CultureInfo.InvariantCulture);
            return field.DisplayType switch
            {
                ScheduleFieldDisplayType.Min => Show(values.Min()),
                ScheduleFieldDisplayType.Max => Show(values.Max()),
                ScheduleFieldDisplayType.MinMax => Show(values.Min()) + " - " + Show(values.Max()),
                _ => Show(values.Sum()),
            };
        }

        private static string NumberText(ScheduleField field, double value) =>
            field.Format != null && !field.Format.UseDefault ? field.Format.Format(value) : value.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>The element's value for the field as the schedule shows it.</summary>
        internal static string ValueText(ScheduleDefinition definition, ScheduleField field, Element element)
        {
            if (field.FieldType == ScheduleFieldType.Count) return "1";
            var p = definition.FindParameter(element, field);
            if (p == null) return "";
            switch (p.StorageType)
            {
                case StorageType.Double:
                    return field.Format != null && !field.Format.UseDefault ? field.Format.Format(p.AsDouble()) : p.AsValueString() ?? "";
                case StorageType.String:
                    return p.AsString() ?? "";
                case StorageType.ElementId:
                    return p.AsValueString() ?? IdText(element.Document, p.AsElementId());
                default:
                    return p.AsValueString() ?? "";
            }
        }

        /// <summary>How an id shows: its element's name, or its category's name.</summary>
        private static string IdText(Document document, ElementId id)
        {
            if (id == null || id == ElementId.InvalidElementId) return "";
            return document?.GetElement(id)?.Name ?? (id.IntegerValue < -1 ? Category.GetCategory(document, (BuiltInCategory)id.IntegerValue)?.Name : null) ?? "";
        }

        private static int CompareValues(ScheduleDefinition definition, ScheduleField field, Element a, Element b)
        {
            if (field.FieldType == ScheduleFieldType.Count) return 0;
            var pa = definition.FindParameter(a, field);
            var pb = definition.FindParameter(b, field);
            bool na = pa != null && (pa.StorageType == StorageType.Double || pa.StorageType == StorageType.Integer);
            bool nb = pb != null && (pb.StorageType == StorageType.Double || pb.StorageType == StorageType.Integer);
            if (na && nb) return pa.AsDouble().CompareTo(pb.AsDouble());
            return NaturalCompare(ValueText(definition, field, a), ValueText(definition, field, b));
        }

        /// <summary>Text order with digit runs compared as numbers ("Pipe 2" before "Pipe 10"), ignoring case.</summary>
        internal static int NaturalCompare(string x, string y)
        {
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    string dx = x.Substring(si, i - si).TrimStart('0'), dy = y.Substring(sj, j - sj).TrimStart('0');
                    int c = dx.Length != dy.Length ? dx.Length.CompareTo(dy.Length) : string.CompareOrdinal(dx, dy);
                    if (c != 0) return c;
                }
                else
                {
                    int c = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.OrdinalIgnoreCase);
                    if (c != 0) return c;
                    i++; j++;
                }
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }

        /// <summary>Whether the element passes the filter: text values compare with the field's shown text (ignoring case), numbers and ids by value.</summary>
        private static bool Passes(ScheduleDefinition definition, Element element, ScheduleFilter filter)
        {
            var field = definition.GetField(filter.FieldId);
            if (field == null) return true;
            var p = definition.FindParameter(element, field);
            switch (filter.FilterType)
            {
                case ScheduleFilterType.HasParameter: return p != null || field.FieldType == ScheduleFieldType.Count;
                case ScheduleFilterType.HasValue: return p != null && p.HasValue;
                case ScheduleFilterType.HasNoValue: return p == null || !p.HasValue;
            }
            int? comparison;
            string text = ValueText(definition, field, element);
            switch (filter.Value)
            {
                case ElementId id:
                    comparison = p != null && p.StorageType == StorageType.ElementId
                        ? p.AsElementId().IntegerValue.CompareTo(id.IntegerValue)
                        : string.Compare(text, IdText(element.Document, id), StringComparison.OrdinalIgnoreCase);
                    break;
                case double d:
                    comparison = p != null && (p.StorageType == StorageType.Double || p.StorageType == StorageType.Integer)
                        ? (Math.Abs(p.AsDouble() - d) <= 1e-9 * Math.Max(1, Math.Abs(d)) ? 0 : p.AsDouble().CompareTo(d)) : (int?)null;
                    break;
                case int n:
                    comparison = p != null && (p.StorageType == StorageType.Integer || p.StorageType == StorageType.Double)
                        ? p.AsInteger().CompareTo(n) : p != null && p.StorageType == StorageType.ElementId ? p.AsElementId().IntegerValue.CompareTo(n) : (int?)null;
                    break;
                case string s:
                    return TextPasses(filter.FilterType, text, s);
                default:
                    comparison = null;
                    break;
            }
            switch (filter.FilterType)
            {
                case ScheduleFilterType.Equal: return comparison == 0;
                case ScheduleFilterType.NotEqual: return comparison != 0;
                case ScheduleFilterType.GreaterThan: return comparison > 0;
                case ScheduleFilterType.GreaterThanOrEqual: return comparison >= 0;
                case ScheduleFilterType.LessThan: return comparison < 0;
                case ScheduleFilterType.LessThanOrEqual: return comparison <= 0;
                default: return TextPasses(filter.FilterType, text, filter.Value is ElementId i ? IdText(element.Document, i) : Convert.ToString(filter.Value, CultureInfo.InvariantCulture) ?? "");
            }
        }

        private static bool TextPasses(ScheduleFilterType type, string text, string value)
        {
            const StringComparison ic = StringComparison.OrdinalIgnoreCase;
            switch (type)
            {
                case ScheduleFilterType.Equal: return string.Equals(text, value, ic);
                case ScheduleFilterType.NotEqual: return !string.Equals(text, value, ic);
                case ScheduleFilterType.GreaterThan: return NaturalCompare(text, value) > 0;
                case ScheduleFilterType.GreaterThanOrEqual: return NaturalCompare(text, value) >= 0;
                case ScheduleFilterType.LessThan: return NaturalCompare(text, value) < 0;
                case ScheduleFilterType.LessThanOrEqual: return NaturalCompare(text, value) <= 0;
                case ScheduleFilterType.Contains: return text.IndexOf(value, ic) >= 0;
                case ScheduleFilterType.NotContains: return text.IndexOf(value, ic) < 0;
                case ScheduleFilterType.BeginsWith: return text.StartsWith(value, ic);
                case ScheduleFilterType.NotBeginsWith: return !text.StartsWith(value, ic);
                case ScheduleFilterType.EndsWith: return text.EndsWith(value, ic);
                case ScheduleFilterType.NotEndsWith: return !text.EndsWith(value, ic);
                default: return true;
            }
        }
    }
}
