using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace elletor.core
{
    /// <summary>
    /// The data of the "Importar famílias" pane, made once and shared by every FamilyPage: the
    /// families, the groups, the family tags and the manufacturers the filters offer.
    /// </summary>
    public class FamilyPageDataContext
    {
        private static FamilyPageDataContext instance;

        public static FamilyPageDataContext GetInstance()
        {
            return instance ??= new FamilyPageDataContext();
        }

        private FamilyPageDataContext()
        {
            familyList = new FamilyItemList(Api.HasInternetConnection);
            groupList = new GroupItemList(Api.HasInternetConnection);
            familyTagList = new FamilyTagList(Api.HasInternetConnection);
            if (Api.HasInternetConnection) LoadManufacturers();
        }

        public FamilyItemList familyList { get; }

        public GroupItemList groupList { get; }

        public FamilyTagList familyTagList { get; }

        public ObservableCollection<ManufacturerItem> manufacturerList { get; } = new ObservableCollection<ManufacturerItem>();

        private async Task LoadManufacturers()
        {
            foreach (var manufacturer in await Api.Fetch<List<ManufacturerItem>>("manufacturers"))
                manufacturerList.Add(manufacturer);
        }
    }

    /// <summary>
    /// The family tags the pane's tag filter offers (GET "tags").
    /// </summary>
    public class FamilyTagList
    {
        public ObservableCollection<FamilyTag> TagList { get; } = new ObservableCollection<FamilyTag>();

        public FamilyTagList(bool hasInternetConnection)
        {
            if (hasInternetConnection) LoadTags();
        }

        private async Task LoadTags()
        {
            foreach (var tag in await Api.Fetch<List<FamilyTag>>("tags"))
                TagList.Add(tag);
        }
    }
}
