using System.Drawing;
using System.Linq;
using Autodesk.Revit.DB;

namespace elletor.core
{
    /// <summary>
    /// Names, categories, types and images of elements; also called as extensions on Element.
    /// </summary>
    public static class ElementUtils
    {
        public static string GetFamilyName(this Element element)
        {
            // A Family has no type of its own, so its own name is used.
            if (element is Family family)
                return family.Name;
            // An ElementType is its own type. Without a type, the element's own name is used.
            ElementType type = element as ElementType ?? element.GetElementType(element.Document);
            return type?.FamilyName ?? element.Name;
        }

        /// <summary>
        /// "Family: Type", as Revit shows an element's family and type.
        /// </summary>
        public static string GetFamilyNameAndType(this Element element)
        {
            ElementType type = element as ElementType ?? element.GetElementType(element.Document);
            // Both parts fall back to element.Name, so an element without a type gives "Name:
            // Name".
            return GetFamilyName(element) + ": " + (type?.Name ?? element.Name);
        }

        public static bool IsOfCategory(this Element element, BuiltInCategory category)
        {
            // A null element or category compares null with an int, so the result is false.
            return element?.Category?.Id.IntegerValue == (int)category;
        }

        /// <summary>
        /// The preview of the element's type (of a family, its first type).
        /// </summary>
        public static Bitmap GetElementImage(this Element element)
        {
            // For a family, the first of its symbols that is an ElementType. A family with no
            // types gives null.
            ElementType type = element is Family family
                ? family.GetFamilySymbolIds().Select(x => family.Document.GetElement(x)).OfType<ElementType>().FirstOrDefault()
                : element as ElementType ?? element.GetElementType(element.Document);
            // An 80×80 preview; null when no type was found.
            return type?.GetPreviewImage(new Size(80, 80));
        }

        public static ElementId GetFamilyCategoryId(Family family)
        {
            // A family without a category gives InvalidElementId.
            return family.FamilyCategory?.Id ?? ElementId.InvalidElementId;
        }

        public static Parameter LookUpParameter(Element element, string name)
        {
            return element.LookupParameter(name);
        }

        public static Parameter LookUpTypeParameter(ElementType elementType, string name)
        {
            return elementType.LookupParameter(name);
        }

        public static ElementType GetElementType(this Element element, Document doc)
        {
            // Looks up the type in doc, not in element.Document. Returns null when the type id
            // matches nothing or the element found is not an ElementType.
            return doc.GetElement(element.GetTypeId()) as ElementType;
        }

        public static string GetElementRoomName(this Element element)
        {
            return RoomUtils.GetElementRoomName(element);
        }
    }
}
