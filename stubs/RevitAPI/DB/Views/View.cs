// Stand-in for Revit's API (View and ViewCropRegionShapeManager): a view's settings, the elements it
// hides and its per-element graphic overrides. Scale, template, visual style and annotation crop are
// kept as the view's built-in parameters (VIEW_SCALE, VIEW_TEMPLATE, MODEL_GRAPHICS_STYLE,
// VIEWER_ANNOTATION_CROP_ACTIVE), so the properties and the parameters always agree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class View
    {
        private readonly HashSet<int> hiddenIds = new HashSet<int>();
        private readonly Dictionary<int, OverrideGraphicSettings> overrides = new Dictionary<int, OverrideGraphicSettings>();
        private ViewDetailLevel detailLevel = ViewDetailLevel.Medium;
        private static readonly char[] forbiddenNameChars = "\\{}[]|;<>?`~".ToCharArray();

        /// <summary>Revit refuses empty names, names with \ { } [ ] | ; &lt; &gt; ? ` ~, and a name another view of the same type has.</summary>
        public override string Name
        {
            get => base.Name;
            set
            {
                CheckName(value);
                base.Name = value;
            }
        }

        /// <summary>Settable in the stand-in, so that tests can build templates.</summary>
        public bool IsTemplate { get; set; }
        /// <summary>Set by the view's class (View3D, ViewPlan, ViewSection, ViewSchedule, ViewSheet); settable for tests.</summary>
        public ViewType ViewType { get; set; } = ViewType.Undefined;

        public int Scale
        {
            get => IsGraphical ? Stored(BuiltInParameter.VIEW_SCALE).AsInteger() : 1;
            set
            {
                if (!IsGraphical) throw new InvalidOperationException("This view has no scale.");
                if (value < 1 || value > 24000) throw new ArgumentOutOfRangeException(nameof(value), "The scale must be between 1 and 24000.");
                Stored(BuiltInParameter.VIEW_SCALE).AssignFromViews(value);
            }
        }

        public ElementId ViewTemplateId
        {
            get => Stored(BuiltInParameter.VIEW_TEMPLATE).AsElementId();
            set
            {
                value ??= ElementId.InvalidElementId;
                if (value != ElementId.InvalidElementId)
                {
                    if (!(Document.GetElement(value) is View template) || !template.IsTemplate)
                        throw new ArgumentException("The id is not a valid view template for this view.", nameof(value));
                    CopyTemplateSettings(template);
                }
                Stored(BuiltInParameter.VIEW_TEMPLATE).AssignFromViews(value);
            }
        }

        public DisplayStyle DisplayStyle
        {
            get => IsGraphical ? (DisplayStyle)Stored(BuiltInParameter.MODEL_GRAPHICS_STYLE).AsInteger() : DisplayStyle.Undefined;
            set
            {
                if (!CanModifyDisplayStyle()) throw new InvalidOperationException("The display style of this view cannot be modified.");
                Stored(BuiltInParameter.MODEL_GRAPHICS_STYLE).AssignFromViews((int)value);
            }
        }

        public ViewDetailLevel DetailLevel
        {
            get => IsGraphical ? detailLevel : ViewDetailLevel.Undefined;
            set
            {
                if (!CanModifyDetailLevel()) throw new InvalidOperationException("The detail level of this view cannot be modified.");
                detailLevel = value;
            }
        }

        public ViewDiscipline Discipline { get; set; } = ViewDiscipline.Coordination;

        public XYZ RightDirection { get; internal set; } = XYZ.BasisX;
        public XYZ UpDirection { get; internal set; } = XYZ.BasisY;
        /// <summary>Towards the viewer (BasisZ for a plan).</summary>
        public XYZ ViewDirection { get; internal set; } = XYZ.BasisZ;
        public XYZ Origin { get; internal set; } = XYZ.Zero;

        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ { Min = new XYZ(-50, -50, -50), Max = new XYZ(50, 50, 50) };
        public bool CropBoxActive { get; set; }
        public bool CropBoxVisible { get; set; } = true;

        internal ElementId GenLevelId { get; set; } = ElementId.InvalidElementId;
        /// <summary>The level of a plan view, null for other views.</summary>
        public Level GenLevel => Document?.GetElement(GenLevelId) as Level;

        /// <summary>The crop region's non-rectangular shape, empty when none is set.</summary>
        internal List<CurveLoop> CropShape { get; } = new List<CurveLoop>();
        internal virtual bool CanHaveCropShape => false;

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);

        /// <summary>Schedules and sheets have no model graphics (no scale, detail level or visual style).</summary>
        internal virtual bool IsGraphical => true;

        public bool CanModifyDetailLevel() => IsGraphical;
        public bool CanModifyDisplayStyle() => IsGraphical;
        public bool CanModifyViewDiscipline() => IsGraphical;

        /// <summary>Copies the template's scale, detail level, visual style and discipline onto this view once.</summary>
        public void ApplyViewTemplateParameters(View template)
        {
            if (template == null) throw new ArgumentNullException(nameof(template));
            Document.CheckModifiable();
            CopyTemplateSettings(template);
        }

        private void CopyTemplateSettings(View template)
        {
            if (IsGraphical && template.IsGraphical)
            {
                Stored(BuiltInParameter.VIEW_SCALE).AssignFromViews(template.Scale);
                detailLevel = template.detailLevel;
                Stored(BuiltInParameter.MODEL_GRAPHICS_STYLE).AssignFromViews((int)template.DisplayStyle);
            }
            Discipline = template.Discipline;
        }

        // ---- hiding and overrides (kept per view) ----

        public void HideElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0) throw new ArgumentException("The collection of element ids is empty.", nameof(elementIds));
            Document.CheckModifiable();
            foreach (var id in elementIds)
            {
                var element = Document.GetElement(id);
                if (element == null || !element.CanBeHidden(this))
                    throw new ArgumentException("One or more of the elements cannot be hidden in the view.", nameof(elementIds));
            }
            foreach (var id in elementIds) hiddenIds.Add(id.IntegerValue);
        }

        public void UnhideElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0) throw new ArgumentException("The collection of element ids is empty.", nameof(elementIds));
            Document.CheckModifiable();
            foreach (var id in elementIds) hiddenIds.Remove(id.IntegerValue);
        }

        /// <summary>Whether HideElements hid the element in this view (a stand-in member; Revit has Element.IsHidden(View)).</summary>
        public bool IsElementHidden(ElementId elementId) => elementId != null && hiddenIds.Contains(elementId.IntegerValue);

        /// <summary>The ids hidden in this view (a stand-in member).</summary>
        public ICollection<ElementId> GetHiddenElementIds() => hiddenIds.Select(i => new ElementId(i)).ToList();

        /// <summary>Stores a copy, as Revit does: changing the settings object afterwards does not change the view.</summary>
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            if (elementId == null || Document.GetElement(elementId) == null) throw new ArgumentException("The element does not exist in the document.", nameof(elementId));
            if (overrideGraphicSettings == null) throw new ArgumentNullException(nameof(overrideGraphicSettings));
            Document.CheckModifiable();
            overrides[elementId.IntegerValue] = new OverrideGraphicSettings(overrideGraphicSettings);
        }

        /// <summary>A copy of the element's overrides in this view (empty settings when none).</summary>
        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) =>
            elementId != null && overrides.TryGetValue(elementId.IntegerValue, out var o) ? new OverrideGraphicSettings(o) : new OverrideGraphicSettings();

        /// <summary>The ids of the elements with overrides in this view (a stand-in member).</summary>
        public ICollection<ElementId> GetOverriddenElementIds() => overrides.Keys.Select(i => new ElementId(i)).ToList();

        // ---- names and stored parameters ----

        /// <summary>Whether two views of this kind may share a name (sheets may).</summary>
        internal virtual bool NameMustBeUnique => true;

        private void CheckName(string value)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("The name cannot be empty.", nameof(value));
            if (value.IndexOfAny(forbiddenNameChars) >= 0)
                throw new ArgumentException("The name cannot contain any of the characters \\ { } [ ] | ; < > ? ` ~.", nameof(value));
            if (NameMustBeUnique && Document != null &&
                Document.Elements.OfType<View>().Any(v => !ReferenceEquals(v, this) && v.ViewType == ViewType && v.Name == value))
                throw new ArgumentException($"Name must be unique: another view is already named \"{value}\".", nameof(value));
        }

        /// <summary>The first of "name", "name 1", "name 2"… that no view of the same type has.</summary>
        internal static string UniqueName(Document document, ViewType viewType, string name, bool spaceBeforeNumber = true)
        {
            var taken = new HashSet<string>(document.Elements.OfType<View>().Where(v => v.ViewType == viewType).Select(v => v.Name));
            if (!taken.Contains(name)) return name;
            for (int i = 1; ; i++)
            {
                string candidate = spaceBeforeNumber ? $"{name} {i}" : $"{name}({i})";
                if (!taken.Contains(candidate)) return candidate;
            }
        }

        /// <summary>Gives a view made by a Create method its type, default template and category.</summary>
        internal void InitFromType(ViewFamilyType type)
        {
            TypeId = type?.Id ?? ElementId.InvalidElementId;
            if (type != null && type.DefaultTemplateId != ElementId.InvalidElementId && Document.GetElement(type.DefaultTemplateId) is View t && t.IsTemplate)
                ViewTemplateId = type.DefaultTemplateId;
        }

        /// <summary>The built-in parameters this view keeps as its own.</summary>
        internal virtual bool StoresParameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.VIEW_TEMPLATE ||
            IsGraphical && (parameterId == BuiltInParameter.VIEW_SCALE || parameterId == BuiltInParameter.MODEL_GRAPHICS_STYLE ||
                            parameterId == BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);

        internal virtual object StoredDefault(BuiltInParameter parameterId) => parameterId switch
        {
            BuiltInParameter.VIEW_SCALE => 100,
            BuiltInParameter.VIEW_TEMPLATE => ElementId.InvalidElementId,
            BuiltInParameter.MODEL_GRAPHICS_STYLE => (int)DisplayStyle.HLR,
            BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE => 0,
            _ => "",
        };

        /// <summary>The view's own built-in parameter, made with its default value the first time it is asked for.</summary>
        internal Parameter Stored(BuiltInParameter parameterId)
        {
            var p = parameterList.FirstOrDefault(x => x.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);
            if (p == null)
            {
                p = new Parameter(this, new InternalDefinition(parameterId), StoredDefault(parameterId));
                parameterList.Add(p);
            }
            return p;
        }

        protected override Parameter DerivedParameter(BuiltInParameter parameterId) =>
            StoresParameter(parameterId) ? Stored(parameterId) : base.DerivedParameter(parameterId);
    }

    public partial class Element
    {
        /// <summary>Whether the element is hidden in the view (by View.HideElements).</summary>
        public bool IsHidden(View view) => view != null && view.IsElementHidden(Id);
    }

    public partial class Parameter
    {
        /// <summary>Sets the value as a view property does: no transaction or read-only check.</summary>
        internal void AssignFromViews(object v)
        {
            value = v;
            StorageType = v switch { double => StorageType.Double, int => StorageType.Integer, ElementId => StorageType.ElementId, _ => StorageType.String };
        }
    }

    /// <summary>A view's crop region: a rectangle, or a shape set from curve loops.</summary>
    public partial class ViewCropRegionShapeManager
    {
        private readonly View view;
        internal ViewCropRegionShapeManager(View view) { this.view = view; }

        /// <summary>Plans, sections and elevations can take a non-rectangular crop.</summary>
        public bool CanHaveShape => view.CanHaveCropShape;
        public bool ShapeSet => view.CropShape.Count > 0;

        public void SetCropShape(CurveLoop boundary)
        {
            if (boundary == null) throw new ArgumentNullException(nameof(boundary));
            if (!CanHaveShape) throw new InvalidOperationException("The view's crop region cannot have a shape.");
            if (boundary.NumberOfCurves() < 3) throw new ArgumentException("The boundary must be a closed loop of at least three curves.", nameof(boundary));
            view.Document.CheckModifiable();
            view.CropShape.Clear();
            view.CropShape.Add(boundary);
        }

        public IList<CurveLoop> GetCropShape() => view.CropShape.ToList();

        public void RemoveCropRegionShape()
        {
            view.Document.CheckModifiable();
            view.CropShape.Clear();
        }
    }
}
