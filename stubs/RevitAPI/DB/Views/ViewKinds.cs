// Stand-in for Revit's API (ViewFamilyType, View3D, ViewOrientation3D, ViewPlan, ViewSection, ViewSheet,
// Phase): the kinds of views and their Create methods. A created view is an element of category
// OST_Views (a sheet: OST_Sheets) whose type is the ViewFamilyType it was made from.
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ViewFamilyType : ElementType
    {
        /// <summary>A view type of the family; named after the family unless a name is given.</summary>
        public ViewFamilyType(Document document, ViewFamily viewFamily, string name = null) : base(document)
        {
            // Revit gives ViewFamilyType no public constructor, and new types there come only from
            // Duplicate; this stub builds one directly, naming it after its family unless a name
            // is passed.
            ViewFamily = viewFamily;
            FamilyName = viewFamily switch
            {
                ViewFamily.ThreeDimensional => "3D View",
                ViewFamily.FloorPlan => "Floor Plan",
                ViewFamily.CeilingPlan => "Ceiling Plan",
                ViewFamily.StructuralPlan => "Structural Plan",
                ViewFamily.AreaPlan => "Area Plan",
                ViewFamily.Section => "Section",
                ViewFamily.Elevation => "Elevation",
                ViewFamily.Detail => "Detail View",
                ViewFamily.Drafting => "Drafting View",
                ViewFamily.Schedule => "Schedule",
                ViewFamily.Sheet => "Sheet",
                ViewFamily.Legend => "Legend",
                _ => viewFamily.ToString(),
            };
            Name = name ?? FamilyName;
        }

        public ViewFamily ViewFamily { get; }
        /// <summary>The template a new view of this type gets (InvalidElementId for none).</summary>
        public ElementId DefaultTemplateId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The ViewFamilyType with that id, checked to be of one of the families.</summary>
        internal static ViewFamilyType Get(Document document, ElementId id, params ViewFamily[] families)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (!(document.GetElement(id) is ViewFamilyType type) || !families.Contains(type.ViewFamily))
                throw new ArgumentException($"The id is not a view family type of family {string.Join(" or ", families)}.", "viewFamilyTypeId");
            return type;
        }
    }

    /// <summary>The eye position and directions of a 3D view.</summary>
    public partial class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition;
            UpDirection = upDirection;
            ForwardDirection = forwardDirection;
        }
        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public partial class View3D : View
    {
        private BoundingBoxXYZ sectionBox;

        /// <summary>An isometric 3D view seen from the south-east, above (as Revit's default 3D view).</summary>
        public View3D(Document document) : base(document)
        {
            if (document != null) Category = Category.GetCategory(document, BuiltInCategory.OST_Views);
            ViewType = ViewType.ThreeD;
            SetDirections(new XYZ(-1, 1, -1).Normalize(), new XYZ(-1, 1, 2).Normalize());
        }

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            var type = ViewFamilyType.Get(document, viewFamilyTypeId, ViewFamily.ThreeDimensional);
            document.CheckModifiable();
            var view = new View3D(document);
            view.Name = NumberedName(document, ViewType.ThreeD, "3D View");
            view.InitFromType(type);
            return view;
        }

        /// <summary>
        /// This is always false here, since this stub only makes isometric views; in Revit it is
        /// true for a perspective 3D view, such as one made by View3D.CreatePerspective.
        /// </summary>
        public bool IsPerspective => false;
        public bool IsLocked { get; private set; }
        public bool IsSectionBoxActive
        {
            get => sectionBox != null && sectionBox.Enabled;
            set
            {
                // Turning the box on with none set gives a fixed cube from -50 to 50 on each axis
                // in this stub, whereas Revit fits the new section box to the model's extents.
                if (value && sectionBox == null) sectionBox = new BoundingBoxXYZ { Min = new XYZ(-50, -50, -50), Max = new XYZ(50, 50, 50) };
                if (sectionBox != null) sectionBox.Enabled = value;
            }
        }

        public void SetSectionBox(BoundingBoxXYZ boundingBoxXYZ)
        {
            if (boundingBoxXYZ == null) throw new ArgumentNullException(nameof(boundingBoxXYZ));
            var min = boundingBoxXYZ.Min; var max = boundingBoxXYZ.Max;
            if (!(max.X > min.X && max.Y > min.Y && max.Z > min.Z)) throw new ArgumentException("The section box is empty or too small.", nameof(boundingBoxXYZ));
            Document.CheckModifiable();
            sectionBox = Copy(boundingBoxXYZ);
            sectionBox.Enabled = true;
        }

        /// <summary>A copy of the section box (a default box when none was set).</summary>
        public BoundingBoxXYZ GetSectionBox() => sectionBox != null ? Copy(sectionBox) : new BoundingBoxXYZ { Min = new XYZ(-50, -50, -50), Max = new XYZ(50, 50, 50), Enabled = false };

        public ViewOrientation3D GetOrientation() => new ViewOrientation3D(Origin + ViewDirection * 100, UpDirection, -ViewDirection);

        public void SetOrientation(ViewOrientation3D newViewOrientation3D)
        {
            if (newViewOrientation3D == null) throw new ArgumentNullException(nameof(newViewOrientation3D));
            if (IsLocked) throw new InvalidOperationException("The view is locked.");
            SetDirections(newViewOrientation3D.ForwardDirection.Normalize(), newViewOrientation3D.UpDirection.Normalize());
        }

        public void SaveOrientationAndLock() { IsLocked = true; }
        public void Unlock() { IsLocked = false; }

        private void SetDirections(XYZ forward, XYZ up)
        {
            ViewDirection = -forward;
            UpDirection = up;
            RightDirection = forward.CrossProduct(up).Normalize();
        }

        internal static BoundingBoxXYZ Copy(BoundingBoxXYZ box) =>
            new BoundingBoxXYZ { Min = box.Min, Max = box.Max, Transform = new Transform(box.Transform), Enabled = box.Enabled };
    }

    public partial class ViewPlan : View
    {
        /// <summary>A plan of the level (FloorPlan unless another plan type is given).</summary>
        public ViewPlan(Document document, ElementId levelId = null, ViewType viewType = ViewType.FloorPlan) : base(document)
        {
            if (document != null) Category = Category.GetCategory(document, BuiltInCategory.OST_Views);
            ViewType = viewType;
            GenLevelId = levelId ?? ElementId.InvalidElementId;
            if (GenLevel != null) Origin = new XYZ(0, 0, GenLevel.Elevation);
        }

        internal override bool CanHaveCropShape => true;

        /// <summary>A plan of the level, named after it ("Level 1", then "Level 1(1)"…).</summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var type = ViewFamilyType.Get(document, viewFamilyTypeId, ViewFamily.FloorPlan, ViewFamily.CeilingPlan, ViewFamily.StructuralPlan, ViewFamily.AreaPlan);
            if (!(document.GetElement(levelId) is Level level)) throw new ArgumentException("The id is not a level.", nameof(levelId));
            document.CheckModifiable();
            var viewType = type.ViewFamily switch
            {
                ViewFamily.CeilingPlan => ViewType.CeilingPlan,
                ViewFamily.StructuralPlan => ViewType.EngineeringPlan,
                ViewFamily.AreaPlan => ViewType.AreaPlan,
                _ => ViewType.FloorPlan,
            };
            var view = new ViewPlan(document, levelId, viewType);
            view.Name = UniqueName(document, viewType, string.IsNullOrEmpty(level.Name) ? "Level" : level.Name, false);
            view.InitFromType(type);
            return view;
        }
    }

    public partial class ViewSection : View
    {
        /// <summary>A section (or elevation / detail, by the view type) looking along -Y.</summary>
        public ViewSection(Document document, ViewType viewType = ViewType.Section) : base(document)
        {
            if (document != null) Category = Category.GetCategory(document, BuiltInCategory.OST_Views);
            ViewType = viewType;
            RightDirection = XYZ.BasisX;
            UpDirection = XYZ.BasisZ;
            ViewDirection = -XYZ.BasisY;
        }

        internal override bool CanHaveCropShape => true;

        /// <summary>A section whose crop box is the box: right, up and towards-the-viewer are the box transform's X, Y and Z.</summary>
        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox) =>
            Create(document, ViewFamilyType.Get(document, viewFamilyTypeId, ViewFamily.Section), sectionBox, ViewType.Section, "Section");

        public static ViewSection CreateDetail(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox) =>
            Create(document, ViewFamilyType.Get(document, viewFamilyTypeId, ViewFamily.Detail), sectionBox, ViewType.Detail, "Detail");

        private static ViewSection Create(Document document, ViewFamilyType type, BoundingBoxXYZ box, ViewType viewType, string name)
        {
            if (box == null) throw new ArgumentNullException("sectionBox");
            if (!(box.Max.X > box.Min.X && box.Max.Y > box.Min.Y && box.Max.Z > box.Min.Z)) throw new ArgumentException("The section box is empty or too small.", "sectionBox");
            var t = box.Transform ?? Transform.Identity;
            if (Math.Abs(t.BasisX.DotProduct(t.BasisY)) > 1e-6 || Math.Abs(t.BasisX.GetLength() - 1) > 1e-6 || Math.Abs(t.BasisY.GetLength() - 1) > 1e-6)
                throw new ArgumentException("The section box's transform is not orthonormal.", "sectionBox");
            document.CheckModifiable();
            var view = new ViewSection(document, viewType)
            {
                RightDirection = t.BasisX,
                UpDirection = t.BasisY,
                ViewDirection = t.BasisZ,
                Origin = t.Origin,
                CropBox = View3D.Copy(box),
                CropBoxActive = true,
            };
            view.Name = NumberedName(document, viewType, name);
            view.InitFromType(type);
            return view;
        }
    }

    /// <summary>A sheet: an element of category OST_Sheets with its number and name (SHEET_NUMBER, SHEET_NAME).</summary>
    public partial class ViewSheet : View
    {
        /// <summary>A sheet; without a number it gets the next free one (A101, A102…), without a name "Unnamed".</summary>
        public ViewSheet(Document document, string sheetNumber = null, string sheetName = null) : base(document)
        {
            if (document != null) Category = Category.GetCategory(document, BuiltInCategory.OST_Sheets);
            ViewType = ViewType.DrawingSheet;
            SheetNumber = sheetNumber ?? NextSheetNumber(document);
            Name = string.IsNullOrEmpty(sheetName) ? "Unnamed" : sheetName;
        }

        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            // Any FamilySymbol passes this check, while Revit's ViewSheet.Create rejects a family
            // type that is not a title block.
            if (titleBlockTypeId != null && titleBlockTypeId != ElementId.InvalidElementId && !(document.GetElement(titleBlockTypeId) is FamilySymbol))
                throw new ArgumentException("The id is not a title block type.", nameof(titleBlockTypeId));
            document.CheckModifiable();
            // Only the title block type id is recorded; Revit's ViewSheet.Create also places an
            // instance of that title block on the new sheet.
            var sheet = new ViewSheet(document) { TitleBlockTypeId = titleBlockTypeId ?? ElementId.InvalidElementId };
            return sheet;
        }

        /// <summary>The title block type the sheet was created with (a stand-in member).</summary>
        public ElementId TitleBlockTypeId { get; private set; } = ElementId.InvalidElementId;

        internal override bool IsGraphical => false;
        internal override bool NameMustBeUnique => false;

        /// <summary>Unique among the document's sheets.</summary>
        public string SheetNumber
        {
            get => Stored(BuiltInParameter.SHEET_NUMBER).AsString() ?? "";
            set
            {
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("The sheet number cannot be empty.", nameof(value));
                if (Document != null && Document.Elements.OfType<ViewSheet>().Any(s => !ReferenceEquals(s, this) && s.SheetNumber == value))
                    throw new ArgumentException($"Sheet number \"{value}\" is already in use.", nameof(value));
                Stored(BuiltInParameter.SHEET_NUMBER).AssignFromViews(value);
            }
        }

        /// <summary>The sheet name (SHEET_NAME).</summary>
        public override string Name
        {
            get => Stored(BuiltInParameter.SHEET_NAME).AsString() ?? "";
            set
            {
                base.Name = value;
                Stored(BuiltInParameter.SHEET_NAME).AssignFromViews(value);
            }
        }

        internal override bool StoresParameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.SHEET_NUMBER || parameterId == BuiltInParameter.SHEET_NAME || base.StoresParameter(parameterId);

        private static string NextSheetNumber(Document document)
        {
            var taken = document == null ? new string[0] : document.Elements.OfType<ViewSheet>().Select(s => s.SheetNumber).ToArray();
            for (int i = 101; ; i++)
                if (!taken.Contains("A" + i)) return "A" + i;
        }
    }

    /// <summary>A phase of the project (elements point at theirs through CreatedPhaseId).</summary>
    public partial class Phase : Element
    {
        public Phase(Document document, string name) : base(document) { Name = name; }
    }

    public partial class View
    {
        /// <summary>The first of "name 1", "name 2"… that no view of the type has.</summary>
        internal static string NumberedName(Document document, ViewType viewType, string name)
        {
            var taken = new System.Collections.Generic.HashSet<string>(document.Elements.OfType<View>().Where(v => v.ViewType == viewType).Select(v => v.Name));
            for (int i = 1; ; i++)
                if (!taken.Contains($"{name} {i}")) return $"{name} {i}";
        }
    }
}
