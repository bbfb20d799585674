using System.Collections.Generic;

namespace elletor.core
{
    /// <summary>
    /// Family ids marked and unmarked as favourite since the last post (FamilyCard fills both).
    /// </summary>
    public class FamilyFavorites
    {
        public static List<int> AddedItems { get; set; } = new List<int>();
        public static List<int> RemovedItems { get; set; } = new List<int>();

        /// <summary>
        /// Sends both lists and takes the account's favourites from the reply. As with UseInfo,
        /// failures are swallowed and the lists are emptied only after a successful post.
        /// </summary>
        public async void PostUserFavoritesUpdate()
        {
            try
            {
                if (AddedItems.Count > 0 || RemovedItems.Count > 0)
                {
                    var favorites = await Api.PostNoWarning<List<UserFavorite>>("users/favorites", new { added = AddedItems, removed = RemovedItems });
                    AddedItems = new List<int>();
                    RemovedItems = new List<int>();
                    if (LoginResponse.User != null) LoginResponse.User.Favorites = favorites;
                }
            }
            catch
            {
                //pass
            }
        }
    }
}
