// Stand-in for Revit's API (element filters and parameter filter rules): each filter decides on one
// element; the rules read the element's parameter by its id and compare its value as Revit does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ElementClassFilter : ElementFilter
    {
        public ElementClassFilter(Type type) : this(type, false) { }
        public ElementClassFilter(Type type, bool inverted)
        {
            ElementClass = type ?? throw new ArgumentNullException(nameof(type));
            if (!typeof(Element).IsAssignableFrom(type)) throw new ArgumentException("The type is not an Element class.", nameof(type));
            if (Array.IndexOf(ApiOnlyClasses, type.Name) >= 0)
                throw new ArgumentException($"Input type({type.FullName}) is of an element type that exists in the API, but not in Revit's native object model. " +
                    "Try using its native base class (SpatialElement, FamilyInstance, FamilySymbol) instead, and then postfilter the results.", nameof(type));
            Inverted = inverted;
        }

        /// <summary>Classes Revit cannot filter by (they exist only in its API).</summary>
        private static readonly string[] ApiOnlyClasses = { "Room", "Area", "Space", "AnnotationSymbol", "AnnotationSymbolType", "RoomTag", "AreaTag", "SpaceTag", "Mullion", "Panel" };
        public Type ElementClass { get; }
        public bool Inverted { get; }
        public override bool PassesFilter(Element element) => element != null && ElementClass.IsInstanceOfType(element) != Inverted;
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted) { }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted)
        {
            CategoryId = categoryId ?? throw new ArgumentNullException(nameof(categoryId));
            Inverted = inverted;
        }
        public ElementId CategoryId { get; }
        public bool Inverted { get; }
        public override bool PassesFilter(Element element) => element != null && (element.Category?.Id == CategoryId) != Inverted;
    }

    public partial class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<int> ids;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false) { }
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted)
            : this((categories ?? throw new ArgumentNullException(nameof(categories))).Select(c => new ElementId(c)).ToList(), inverted) { }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false) { }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted)
        {
            if (categoryIds == null) throw new ArgumentNullException(nameof(categoryIds));
            if (categoryIds.Count == 0) throw new ArgumentException("The collection of categories is empty.", nameof(categoryIds));
            ids = new HashSet<int>(categoryIds.Select(c => c.IntegerValue));
            Inverted = inverted;
        }
        public bool Inverted { get; }
        public ICollection<ElementId> GetCategoryIds() => ids.Select(i => new ElementId(i)).ToList();
        public override bool PassesFilter(Element element) =>
            element != null && (element.Category != null && ids.Contains(element.Category.Id.IntegerValue)) != Inverted;
    }

    public partial class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter() : this(false) { }
        public ElementIsElementTypeFilter(bool inverted) { Inverted = inverted; }
        public bool Inverted { get; }
        public override bool PassesFilter(Element element) => element != null && (element is ElementType) != Inverted;
    }

    /// <summary>Elements owned by the view (annotations); with the invalid id, the model elements.</summary>
    public partial class ElementOwnerViewFilter : ElementFilter
    {
        public ElementOwnerViewFilter(ElementId viewId) : this(viewId, false) { }
        public ElementOwnerViewFilter(ElementId viewId, bool inverted) { ViewId = viewId ?? ElementId.InvalidElementId; Inverted = inverted; }
        public ElementId ViewId { get; }
        public bool Inverted { get; }
        public override bool PassesFilter(Element element) => element != null && (ModelGraphics.OwnerViewId(element) == ViewId) != Inverted;
    }

    public partial class ExclusionFilter : ElementFilter
    {
        private readonly HashSet<ElementId> excluded;
        public ExclusionFilter(ICollection<ElementId> idsToExclude)
        {
            excluded = new HashSet<ElementId>(idsToExclude ?? throw new ArgumentNullException(nameof(idsToExclude)));
        }
        public ICollection<ElementId> GetIdsToExclude() => excluded.ToList();
        public override bool PassesFilter(Element element) => element != null && !excluded.Contains(element.Id);
    }

    internal class ElementIdSetFilter : ElementFilter
    {
        private readonly HashSet<ElementId> ids;
        internal ElementIdSetFilter(IEnumerable<ElementId> ids) { this.ids = new HashSet<ElementId>(ids); }
        public override bool PassesFilter(Element element) => element != null && ids.Contains(element.Id);
    }

    public abstract partial class ElementLogicalFilter : ElementFilter
    {
        protected readonly List<ElementFilter> filters;
        protected ElementLogicalFilter(IEnumerable<ElementFilter> filters)
        {
            this.filters = (filters ?? throw new ArgumentNullException(nameof(filters))).ToList();
            if (this.filters.Any(f => f == null)) throw new ArgumentNullException(nameof(filters));
        }
        public IList<ElementFilter> GetFilters() => filters.ToList();
        public void SetFilters(IList<ElementFilter> newFilters) { filters.Clear(); filters.AddRange(newFilters); }
        public void AddFilter(ElementFilter filter) => filters.Add(filter ?? throw new ArgumentNullException(nameof(filter)));
    }

    public partial class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : base(new[] { filter1, filter2 }) { }
        public LogicalOrFilter(IList<ElementFilter> filters) : base(filters) { }
        public override bool PassesFilter(Element element) => element != null && filters.Any(f => f.PassesFilter(element));
    }

    public partial class LogicalAndFilter : ElementLogicalFilter
    {
        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) : base(new[] { filter1, filter2 }) { }
        public LogicalAndFilter(IList<ElementFilter> filters) : base(filters) { }
        public override bool PassesFilter(Element element) => element != null && filters.All(f => f.PassesFilter(element));
    }

    public partial class ElementParameterFilter : ElementFilter
    {
        private readonly List<FilterRule> rules;
        public ElementParameterFilter(FilterRule rule) : this(new[] { rule }, false) { }
        public ElementParameterFilter(FilterRule rule, bool inverted) : this(new[] { rule }, inverted) { }
        public ElementParameterFilter(IList<FilterRule> rules) : this(rules, false) { }
        public ElementParameterFilter(IList<FilterRule> rules, bool inverted)
        {
            this.rules = (rules ?? throw new ArgumentNullException(nameof(rules))).ToList();
            if (this.rules.Count == 0 || this.rules.Any(r => r == null)) throw new ArgumentException("The rules are empty or contain null.", nameof(rules));
            Inverted = inverted;
        }
        public bool Inverted { get; }
        public IList<FilterRule> GetRules() => rules.ToList();
        public override bool PassesFilter(Element element) => element != null && rules.All(r => r.ElementPasses(element)) != Inverted;
    }

    // ---- rules ----

    public abstract partial class FilterRule
    {
        /// <summary>
        /// IsValidObject is fixed at true in this stub, whereas in Revit it turns false once the
        /// rule's underlying native object has been disposed or is no longer valid.
        /// </summary>
        public bool IsValidObject => true;
        /// <summary>Whether the element satisfies the rule.</summary>
        public abstract bool ElementPasses(Element element);

        /// <summary>The element's parameter with this id: a built-in one, else one whose definition has the id (the element's, then its type's).</summary>
        internal static Parameter FindParameter(Element element, ElementId parameterId)
        {
            if (element == null || parameterId == null) return null;
            if (parameterId.IntegerValue < 0) return element.get_Parameter((BuiltInParameter)parameterId.IntegerValue);
            bool Match(Parameter p) => p.Definition is InternalDefinition d && d.Id == parameterId;
            return element.Parameters.FirstOrDefault(Match)
                ?? element.Document?.GetElement(element.GetTypeId())?.Parameters.FirstOrDefault(Match);
        }
    }

    public partial class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter)); }
        public ElementId Parameter { get; set; }
        internal Parameter Find(Element element) => FilterRule.FindParameter(element, Parameter);
    }

    public abstract partial class FilterValueRule : FilterRule
    {
        protected FilterValueRule(ParameterValueProvider provider) { Provider = provider ?? throw new ArgumentNullException(nameof(provider)); }
        internal ParameterValueProvider Provider { get; }
        public ElementId GetRuleParameter() => Provider.Parameter;
        public override bool ElementPasses(Element element)
        {
            var p = Provider.Find(element);
            return p != null && Passes(p);
        }
        internal abstract bool Passes(Parameter parameter);
    }

    public abstract partial class FilterStringRuleEvaluator { internal abstract bool Evaluate(string value, string ruleValue, StringComparison comparison); }
    public partial class FilterStringBeginsWith : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r, StringComparison c) => v.StartsWith(r, c); }
    public partial class FilterStringEndsWith : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r, StringComparison c) => v.EndsWith(r, c); }
    public partial class FilterStringContains : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r, StringComparison c) => v.IndexOf(r, c) >= 0; }
    public partial class FilterStringEquals : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r, StringComparison c) => string.Equals(v, r, c); }
    public partial class FilterStringGreater : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r, StringComparison c) => string.Compare(v, r, c) > 0; }
    public partial class FilterStringGreaterOrEqual : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r, StringComparison c) => string.Compare(v, r, c) >= 0; }
    public partial class FilterStringLess : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r, StringComparison c) => string.Compare(v, r, c) < 0; }
    public partial class FilterStringLessOrEqual : FilterStringRuleEvaluator { internal override bool Evaluate(string v, string r, StringComparison c) => string.Compare(v, r, c) <= 0; }

    /// <summary>Compares the parameter's text: a text parameter's string, else its value as Revit shows it (an id as the element's name).</summary>
    public partial class FilterStringRule : FilterValueRule
    {
        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString)
            : this(valueProvider, evaluator, ruleString, false) { }
        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
            : base(valueProvider)
        {
            Evaluator = evaluator ?? throw new ArgumentNullException(nameof(evaluator));
            RuleString = ruleString ?? throw new ArgumentNullException(nameof(ruleString));
            CaseSensitive = caseSensitive;
        }
        public FilterStringRuleEvaluator GetEvaluator() => Evaluator;
        internal FilterStringRuleEvaluator Evaluator { get; }
        public string RuleString { get; }
        public bool CaseSensitive { get; }
        internal override bool Passes(Parameter p)
        {
            string value = (p.StorageType == StorageType.String ? p.AsString() : p.AsValueString()) ?? "";
            return Evaluator.Evaluate(value, RuleString, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
    }

    public abstract partial class FilterNumericRuleEvaluator { internal abstract bool Evaluate(int comparison); }
    public partial class FilterNumericEquals : FilterNumericRuleEvaluator { internal override bool Evaluate(int c) => c == 0; }
    public partial class FilterNumericGreater : FilterNumericRuleEvaluator { internal override bool Evaluate(int c) => c > 0; }
    public partial class FilterNumericGreaterOrEqual : FilterNumericRuleEvaluator { internal override bool Evaluate(int c) => c >= 0; }
    public partial class FilterNumericLess : FilterNumericRuleEvaluator { internal override bool Evaluate(int c) => c < 0; }
    public partial class FilterNumericLessOrEqual : FilterNumericRuleEvaluator { internal override bool Evaluate(int c) => c <= 0; }

    public abstract partial class FilterNumericValueRule : FilterValueRule
    {
        protected FilterNumericValueRule(ParameterValueProvider provider, FilterNumericRuleEvaluator evaluator) : base(provider)
        {
            Evaluator = evaluator ?? throw new ArgumentNullException(nameof(evaluator));
        }
        internal FilterNumericRuleEvaluator Evaluator { get; }
        public FilterNumericRuleEvaluator GetEvaluator() => Evaluator;
    }

    public partial class FilterIntegerRule : FilterNumericValueRule
    {
        public FilterIntegerRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, int ruleValue) : base(valueProvider, evaluator) { RuleValue = ruleValue; }
        public int RuleValue { get; }
        internal override bool Passes(Parameter p) =>
            (p.StorageType == StorageType.Integer || p.StorageType == StorageType.ElementId) &&
            Evaluator.Evaluate((p.StorageType == StorageType.ElementId ? p.AsElementId().IntegerValue : p.AsInteger()).CompareTo(RuleValue));
    }

    public partial class FilterDoubleRule : FilterNumericValueRule
    {
        public FilterDoubleRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, double ruleValue, double epsilon) : base(valueProvider, evaluator)
        {
            RuleValue = ruleValue; Epsilon = epsilon;
        }
        public double RuleValue { get; }
        public double Epsilon { get; }
        internal override bool Passes(Parameter p)
        {
            if (p.StorageType != StorageType.Double && p.StorageType != StorageType.Integer) return false;
            double v = p.AsDouble();
            return Evaluator.Evaluate(Math.Abs(v - RuleValue) <= Epsilon ? 0 : v.CompareTo(RuleValue));
        }
    }

    public partial class FilterElementIdRule : FilterNumericValueRule
    {
        public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue) : base(valueProvider, evaluator)
        {
            RuleValue = ruleValue ?? throw new ArgumentNullException(nameof(ruleValue));
        }
        public ElementId RuleValue { get; }
        internal override bool Passes(Parameter p)
        {
            int? v = p.StorageType == StorageType.ElementId ? p.AsElementId().IntegerValue : p.StorageType == StorageType.Integer ? p.AsInteger() : (int?)null;
            return v.HasValue && Evaluator.Evaluate(v.Value.CompareTo(RuleValue.IntegerValue));
        }
    }

    /// <summary>The opposite of the inner rule (an element without the parameter passes).</summary>
    public partial class FilterInverseRule : FilterRule
    {
        public FilterInverseRule(FilterRule innerRule) { InnerRule = innerRule ?? throw new ArgumentNullException(nameof(innerRule)); }
        public FilterRule InnerRule { get; }
        public FilterRule GetInnerRule() => InnerRule;
        public override bool ElementPasses(Element element) => !InnerRule.ElementPasses(element);
    }

    /// <summary>Passes elements that have a parameter of the name (the stand-in does not tell shared from project parameters here).</summary>
    public partial class SharedParameterApplicableRule : FilterRule
    {
        public SharedParameterApplicableRule(string parameterName) { ParameterName = parameterName ?? throw new ArgumentNullException(nameof(parameterName)); }
        public string ParameterName { get; set; }
        public override bool ElementPasses(Element element) => element != null && element.LookupParameter(ParameterName) != null;
    }

    internal partial class HasValueRule : FilterRule
    {
        private readonly ElementId parameterId;
        private readonly bool hasValue;
        internal HasValueRule(ElementId parameterId, bool hasValue) { this.parameterId = parameterId; this.hasValue = hasValue; }
        public override bool ElementPasses(Element element) => FindParameter(element, parameterId) is Parameter p && p.HasValue == hasValue;
    }

    /// <summary>
    /// The rules as Revit 2022 makes them. The string overloads without caseSensitive compare without
    /// regard to case; those with it honour it.
    /// </summary>
    public static partial class ParameterFilterRuleFactory
    {
        private static FilterRule Str(ElementId id, FilterStringRuleEvaluator e, string value, bool caseSensitive) =>
            new FilterStringRule(new ParameterValueProvider(id), e, value, caseSensitive);
        private static FilterRule Not(FilterRule rule) => new FilterInverseRule(rule);

        public static FilterRule CreateBeginsWithRule(ElementId parameter, string value) => CreateBeginsWithRule(parameter, value, false);
        public static FilterRule CreateBeginsWithRule(ElementId parameter, string value, bool caseSensitive) => Str(parameter, new FilterStringBeginsWith(), value, caseSensitive);
        public static FilterRule CreateNotBeginsWithRule(ElementId parameter, string value) => CreateNotBeginsWithRule(parameter, value, false);
        public static FilterRule CreateNotBeginsWithRule(ElementId parameter, string value, bool caseSensitive) => Not(CreateBeginsWithRule(parameter, value, caseSensitive));
        public static FilterRule CreateEndsWithRule(ElementId parameter, string value) => CreateEndsWithRule(parameter, value, false);
        public static FilterRule CreateEndsWithRule(ElementId parameter, string value, bool caseSensitive) => Str(parameter, new FilterStringEndsWith(), value, caseSensitive);
        public static FilterRule CreateNotEndsWithRule(ElementId parameter, string value) => CreateNotEndsWithRule(parameter, value, false);
        public static FilterRule CreateNotEndsWithRule(ElementId parameter, string value, bool caseSensitive) => Not(CreateEndsWithRule(parameter, value, caseSensitive));
        public static FilterRule CreateContainsRule(ElementId parameter, string value) => CreateContainsRule(parameter, value, false);
        public static FilterRule CreateContainsRule(ElementId parameter, string value, bool caseSensitive) => Str(parameter, new FilterStringContains(), value, caseSensitive);
        public static FilterRule CreateNotContainsRule(ElementId parameter, string value) => CreateNotContainsRule(parameter, value, false);
        public static FilterRule CreateNotContainsRule(ElementId parameter, string value, bool caseSensitive) => Not(CreateContainsRule(parameter, value, caseSensitive));

        public static FilterRule CreateEqualsRule(ElementId parameter, string value) => CreateEqualsRule(parameter, value, false);
        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive) => Str(parameter, new FilterStringEquals(), value, caseSensitive);
        public static FilterRule CreateEqualsRule(ElementId parameter, int value) => new FilterIntegerRule(new ParameterValueProvider(parameter), new FilterNumericEquals(), value);
        public static FilterRule CreateEqualsRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(new ParameterValueProvider(parameter), new FilterNumericEquals(), value, epsilon);
        public static FilterRule CreateEqualsRule(ElementId parameter, ElementId value) => new FilterElementIdRule(new ParameterValueProvider(parameter), new FilterNumericEquals(), value);

        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value) => Not(CreateEqualsRule(parameter, value));
        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value, bool caseSensitive) => Not(CreateEqualsRule(parameter, value, caseSensitive));
        public static FilterRule CreateNotEqualsRule(ElementId parameter, int value) => Not(CreateEqualsRule(parameter, value));
        public static FilterRule CreateNotEqualsRule(ElementId parameter, double value, double epsilon) => Not(CreateEqualsRule(parameter, value, epsilon));
        public static FilterRule CreateNotEqualsRule(ElementId parameter, ElementId value) => Not(CreateEqualsRule(parameter, value));

        public static FilterRule CreateGreaterRule(ElementId parameter, int value) => new FilterIntegerRule(new ParameterValueProvider(parameter), new FilterNumericGreater(), value);
        public static FilterRule CreateGreaterRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(new ParameterValueProvider(parameter), new FilterNumericGreater(), value, epsilon);
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, int value) => new FilterIntegerRule(new ParameterValueProvider(parameter), new FilterNumericGreaterOrEqual(), value);
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(new ParameterValueProvider(parameter), new FilterNumericGreaterOrEqual(), value, epsilon);
        public static FilterRule CreateLessRule(ElementId parameter, int value) => new FilterIntegerRule(new ParameterValueProvider(parameter), new FilterNumericLess(), value);
        public static FilterRule CreateLessRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(new ParameterValueProvider(parameter), new FilterNumericLess(), value, epsilon);
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, int value) => new FilterIntegerRule(new ParameterValueProvider(parameter), new FilterNumericLessOrEqual(), value);
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, double value, double epsilon) => new FilterDoubleRule(new ParameterValueProvider(parameter), new FilterNumericLessOrEqual(), value, epsilon);

        public static FilterRule CreateHasValueParameterRule(ElementId parameter) => new HasValueRule(parameter, true);
        public static FilterRule CreateHasNoValueParameterRule(ElementId parameter) => new HasValueRule(parameter, false);
        public static FilterRule CreateSharedParameterApplicableRule(string parameterName) => new SharedParameterApplicableRule(parameterName);
    }
}
