// Stand-in for Revit's API (TextNoteType, TextNote, IndependentTag, ImageType, ImageTypeOptions):
// annotations that belong to one view (OwnerViewId) and imported images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Categories the stand-in's enum does not name, with Revit's ids and names.</summary>
    internal static class ViewsCategories
    {
        internal const int TextNotes = -2000300;
        internal const int RasterImages = -2000560;

        internal static Category Get(Document document, int id, string name)
        {
            var category = Category.GetCategory(document, (BuiltInCategory)id);
            if (category != null && category.Name == ((BuiltInCategory)id).ToString()) category.Name = name;
            return category;
        }

        /// <summary>The tag category of a tagged element's category (OST_PipeTags for pipes).</summary>
        internal static Category TagCategoryOf(Document document, Category tagged)
        {
            // Only the five piping categories named here get their own tag category. Any other
            // category gets the generic model tag category, whereas Revit uses each category's own
            // tag category.
            var id = tagged?.Id.IntegerValue ?? 0;
            return id == (int)BuiltInCategory.OST_PipeCurves ? Category.GetCategory(document, BuiltInCategory.OST_PipeTags)
                : id == (int)BuiltInCategory.OST_FlexPipeCurves ? Get(document, -2008048, "Flex Pipe Tags")
                : id == (int)BuiltInCategory.OST_PipeFitting ? Get(document, -2008057, "Pipe Fitting Tags")
                : id == (int)BuiltInCategory.OST_PipeAccessory ? Get(document, -2008056, "Pipe Accessory Tags")
                : id == (int)BuiltInCategory.OST_PlumbingFixtures ? Get(document, -2005040, "Plumbing Fixture Tags")
                : Get(document, -2005019, "Generic Model Tags");
        }

        /// <summary>The view with that id, checked to be one annotations can be placed in.</summary>
        internal static View AnnotationView(Document document, ElementId viewId, string parameterName)
        {
            if (!(document.GetElement(viewId) is View view) || view.IsTemplate || view is ViewSchedule)
                throw new ArgumentException("The view does not exist, is a template or cannot hold annotations.", parameterName);
            return view;
        }
    }

    public partial class TextNoteType : ElementType
    {
        /// <summary>
        /// Revit offers no public constructor for this type; new text note types there come from
        /// duplicating an existing one.
        /// </summary>
        public TextNoteType(Document document, string name) : base(document)
        {
            Name = name;
            FamilyName = "Text";
            ElementTypeGroup = ElementTypeGroup.TextNoteType;
        }
    }

    public partial class TextNote : Element
    {
        private TextNote(Document document) : base(document) { }

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            var view = ViewsCategories.AnnotationView(document, viewId, nameof(viewId));
            if (position == null) throw new ArgumentNullException(nameof(position));
            if (string.IsNullOrEmpty(text)) throw new ArgumentException("The text cannot be empty.", nameof(text));
            if (!(document.GetElement(typeId) is TextNoteType)) throw new ArgumentException("The id is not a text note type.", nameof(typeId));
            document.CheckModifiable();
            var note = new TextNote(document)
            {
                Category = ViewsCategories.Get(document, ViewsCategories.TextNotes, "Text Notes"),
                OwnerViewId = view.Id,
                TypeId = typeId,
                Coord = position,
                Text = text,
            };
            return note;
        }

        public string Text { get; set; }
        public XYZ Coord { get; set; }
        public ElementId OwnerViewId { get; private set; } = ElementId.InvalidElementId;
        public TextNoteType TextNoteType => Document.GetElement(TypeId) as TextNoteType;
    }

    public partial class IndependentTag : Element
    {
        private IndependentTag(Document document) : base(document) { }

        /// <summary>
        /// A tag of the referenced element in the view, of its category's tag category (OST_PipeTags
        /// for pipes), of the first loaded tag type of that category. A 3D view must be locked.
        /// </summary>
        public static IndependentTag Create(Document document, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader,
            TagMode tagMode, TagOrientation tagOrientation, XYZ pnt)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            var view = ViewsCategories.AnnotationView(document, ownerDBViewId, nameof(ownerDBViewId));
            if (view is ViewSheet) throw new ArgumentException("Tags cannot be placed on a sheet.", nameof(ownerDBViewId));
            if (view is View3D view3D && !view3D.IsLocked)
                throw new ArgumentException("The 3D view is not locked: tags can only be placed in locked 3D views.", nameof(ownerDBViewId));
            var tagged = referenceToTag == null ? null : document.GetElement(referenceToTag);
            if (tagged == null) throw new ArgumentException("The reference does not refer to an element of the document.", nameof(referenceToTag));
            if (pnt == null) throw new ArgumentNullException(nameof(pnt));
            document.CheckModifiable();
            // The tagMode argument is ignored, so every tag is a category tag. Revit also makes
            // multi-category and material tags by that mode.
            var category = ViewsCategories.TagCategoryOf(document, tagged.Category);
            var type = document.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Category?.Id == category.Id);
            var tag = new IndependentTag(document)
            {
                Category = category,
                OwnerViewId = view.Id,
                TypeId = type?.Id ?? ElementId.InvalidElementId,
                TaggedLocalElementId = tagged.Id,
                TagHeadPosition = pnt,
                HasLeader = addLeader,
                TagOrientation = tagOrientation,
            };
            return tag;
        }

        public ElementId OwnerViewId { get; private set; } = ElementId.InvalidElementId;
        public ElementId TaggedLocalElementId { get; private set; } = ElementId.InvalidElementId;
        public XYZ TagHeadPosition { get; set; }
        public bool HasLeader { get; set; }
        public TagOrientation TagOrientation { get; set; }
        public bool IsOrphaned => Document.GetElement(TaggedLocalElementId) == null;

        public Element GetTaggedLocalElement() => Document.GetElement(TaggedLocalElementId);
        public ICollection<ElementId> GetTaggedLocalElementIds() => new List<ElementId> { TaggedLocalElementId };
        public ICollection<Element> GetTaggedLocalElements() => GetTaggedLocalElement() is Element e ? new List<Element> { e } : new List<Element>();
        public Reference GetTaggedReference() => GetTaggedLocalElement() is Element e ? new Reference(e) : null;

        /// <summary>The tag's type name.</summary>
        public override string Name { get => Document.GetElement(TypeId)?.Name ?? base.Name; set => base.Name = value; }
    }

    public partial class ImageTypeOptions
    {
        public ImageTypeOptions(string path, bool useRelativePath, ImageTypeSource sourceType)
        {
            Path = path;
            UseRelativePath = useRelativePath;
            SourceType = sourceType;
        }

        public string Path { get; set; }
        public bool UseRelativePath { get; set; }
        public ImageTypeSource SourceType { get; set; }
        public int PageNumber { get; set; } = 1;
        public double Resolution { get; set; } = 72;
        public bool IsValid() => !string.IsNullOrEmpty(Path) && File.Exists(Path);
    }

    /// <summary>An imported image; the element is named after the image file ("joelho 90°.png").</summary>
    public partial class ImageType : ElementType
    {
        /// <summary>An image type of the file (a stand-in constructor: the file need not exist).</summary>
        public ImageType(Document document, string path, ImageTypeSource source = ImageTypeSource.Import) : base(document)
        {
            Path = path ?? "";
            Source = source;
            Category = document == null ? null : ViewsCategories.Get(document, ViewsCategories.RasterImages, "Raster Images");
            FamilyName = "Raster Image";
            int cut = Path.LastIndexOfAny(new[] { '/', '\\' });
            Name = cut >= 0 ? Path.Substring(cut + 1) : Path;
        }

        /// <summary>Imports the file (it must exist).</summary>
        public static ImageType Create(Document document, ImageTypeOptions options)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (!options.IsValid()) throw new ArgumentException($"The image file \"{options.Path}\" cannot be found.", nameof(options));
            document.CheckModifiable();
            // Only the path and source reach the image type. The options' PageNumber, Resolution
            // and UseRelativePath, which Revit uses on import, are dropped.
            var image = new ImageType(document, options.Path, options.SourceType);
            return image;
        }

        public string Path { get; }
        public ImageTypeSource Source { get; }
    }
}
