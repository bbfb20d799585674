// Stand-in for Revit's API (Category, CategorySet): one Category object per built-in category and
// document, whose id is the BuiltInCategory value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Category
    {
        internal Category(BuiltInCategory builtInCategory, string name)
        {
            BuiltInCategory = builtInCategory;
            Id = new ElementId((int)builtInCategory);
            Name = name;
        }

        public ElementId Id { get; }
        public string Name { get; set; }
        public BuiltInCategory BuiltInCategory { get; }
        /// <summary>
        /// This is always true in this stub, whereas Revit reports false for categories that cannot
        /// take bound parameters.
        /// </summary>
        public bool AllowsBoundParameters => true;

        public static Category GetCategory(Document document, BuiltInCategory categoryId) =>
            document.GetCategory(categoryId);

        public static Category GetCategory(Document document, ElementId categoryId) =>
            Enum.IsDefined(typeof(BuiltInCategory), categoryId.IntegerValue)
                ? document.GetCategory((BuiltInCategory)categoryId.IntegerValue) : null;

        public override string ToString() => Name;
    }

    public partial class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> items = new List<Category>();
        public CategorySet() { }
        public bool Insert(Category category)
        {
            if (category == null || Contains(category)) return false;
            items.Add(category);
            return true;
        }
        public bool Contains(Category category) => items.Any(c => c.Id == category?.Id);
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<Category> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
