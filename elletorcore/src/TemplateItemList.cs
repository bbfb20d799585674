using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;

namespace elletor.core;

/// <summary>
/// Represents a list of template items loaded from an external  source.
/// </summary>
/// <remarks>The <see cref="TemplateItemList"/> class initializes and manages a collection of template items. 
/// Templates are loaded asynchronously using the <see cref="LoadTemplates"/> method, which populates  the <see
/// cref="Source"/> property. The <see cref="TemplateTagNames"/> property provides a list of unique  tag names derived
/// from the loaded templates. The class also registers to listen for changes  in the logged-in user via a messaging
/// system.</remarks>
public class TemplateItemList
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TemplateItemList"/> class.
    /// </summary>
    /// <remarks>This constructor sets up the initial state of the template item list by loading templates
    /// and  registering for messages that indicate changes in the logged-in user. When the user changes,  the template
    /// list is updated to reflect the new user's context.</remarks>
    public TemplateItemList()
    {
        // LoadTemplates is not awaited, so the constructor returns before Source and
        // TemplateTagNames are set; until the fetch completes, Source is null and a user-changed
        // message that arrives is left to the fetch, which applies the user logged in then.
        LoadTemplates();
        // The handler applies the new user's permissions to every template and then rebuilds
        // FilteredTemplates, so the grouped view always reflects the latest user once Source is
        // loaded.
        Messenger.Default.Register<LoggedInUserChangedMessage>(this,
            (action) => UpdateAllTemplatesUserChanged(action.user), false);
    }


    public ObservableCollection<TemplateItemListFiltered> FilteredTemplates { get; set; } =
        [];

    /// <summary>
    /// Gets or sets the collection of template items available in the source.
    /// </summary>
    public List<TemplateItem> Source { get; set; }

    /// <summary>
    /// Gets or sets the list of unique template tag names.
    /// </summary>
    public List<TemplateTag> TemplateTagNames { get; set; }

    /// <summary>
    /// Loads template data asynchronously and updates the template item source.
    /// </summary>
    /// <remarks>This method populates the <see cref="Source"/>  property with template items retrieved
    /// through the <see cref="Populate"/> method.  It also retrieves unique tag names using <see
    /// cref="GetTagsNames"/>.</remarks>
    private async Task LoadTemplates()
    {
        Source = await Populate();
        TemplateTagNames = GetTagsNames();
        // Permissions must be applied only after Source and TemplateTagNames exist, because
        // UpdateAllTemplatesUserChanged walks Source and then calls FilterTemplates, which walks
        // TemplateTagNames.
        UpdateAllTemplatesUserChanged(LoginResponse.User);
    }


    /// <summary>
    /// Populates a list of template items with their associated premium status.
    /// </summary>
    /// <remarks>Each template's premium status is determined by its <c>Premium</c> property. If a template
    /// is marked as premium,  its <c>isPremium</c> property is set to <c>Visibility.Visible</c>;  otherwise, it is set
    /// to <c>Visibility.Collapsed</c>.</remarks>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of  <see
    /// cref="TemplateItem"/> objects with their visibility status set based on their premium status.</returns>
    private static async Task<List<TemplateItem>> Populate()
    {
        var items = new List<TemplateItem>();
        // Whatever the service returns is iterated directly, so a null result would throw in the
        // loop below.
        var templates = await Api.Fetch<List<TemplateItem>>("templates");
        foreach (var template in templates)
        {
            // The premium flag is converted once into a Visibility so the view can bind a premium
            // badge directly; a template with Premium false gets Collapsed.
            if (template.Premium) template.isPremium = System.Windows.Visibility.Visible;
            else template.isPremium = System.Windows.Visibility.Collapsed;
            items.Add(template);
        }

        return items;
    }

    /// <summary>
    /// Retrieves a list of predefined template tags.
    /// </summary>
    /// <remarks>Each tag in the returned list has a unique name and an associated color. The tags are
    /// based on  predefined template names in the source list. If a template name does not match any known
    /// predefined  names, a generic tag with the color <see cref="TemplateTagColors.blue"/> is created.</remarks>
    /// <returns>A list of <see cref="TemplateTag"/> objects, where each tag represents a predefined  template name with
    /// its associated color. The list will include at least one tag for each  unique template name in the source, with
    /// colors assigned as follows: <list type="bullet">
    /// <item><description><see cref="TemplateTagColors.gray"/> for "Configurações"</description></item>
    /// <item><description><see cref="TemplateTagColors.red"/> for "Água Quente"</description></item>
    /// <item><description><see cref="TemplateTagColors.green"/> for "Esgoto"</description></item>
    /// <item><description><see cref="TemplateTagColors.darkBlue"/> for "Pluvial"</description></item>
    /// <item><description><see cref="TemplateTagColors.lightGray"/> for "Aço"</description></item>
    /// <item><description><see cref="TemplateTagColors.blue"/> for any other name</description></item>
    /// </list></returns>
    public List<TemplateTag> GetTagsNames()
    {
        var tagNames = new List<TemplateTag>();
        var tags = new List<string>();
        // Every template contributes its TAG, duplicates included; Distinct below reduces them so
        // each category yields exactly one tag.
        foreach (var template in Source) tags.Add(template.TAG);
        tags = tags.Distinct().ToList();
        // Matching uses the original casing and accents, so "esgoto" falls to the default blue tag
        // while "Esgoto" gets green.
        foreach (var tagName in tags)
            switch (tagName)
            {
                case "Configurações":
                    // Names are stored upper-cased, and FilterTemplates relies on this by
                    // upper-casing each template's TAG before comparing, so "Água Quente" groups
                    // under "ÁGUA QUENTE".
                    tagNames.Add(new TemplateTag { TagName = tagName.ToUpper(), TagColor = TemplateTagColors.gray });
                    break;
                case "Água Quente":
                    tagNames.Add(new TemplateTag { TagName = tagName.ToUpper(), TagColor = TemplateTagColors.red });
                    break;
                case "Esgoto":
                    tagNames.Add(new TemplateTag { TagName = tagName.ToUpper(), TagColor = TemplateTagColors.green });
                    break;
                case "Pluvial":
                    tagNames.Add(new TemplateTag { TagName = tagName.ToUpper(), TagColor = TemplateTagColors.darkBlue });
                    break;
                case "Aço":
                    tagNames.Add(new TemplateTag { TagName = tagName.ToUpper(), TagColor = TemplateTagColors.lightGray });
                    break;
                default:
                    tagNames.Add(new TemplateTag { TagName = tagName.ToUpper(), TagColor = TemplateTagColors.blue });
                    break;
            }

        return tagNames;
    }

    /// <summary>
    /// Filters the available templates based on their associated tags.
    /// </summary>
    /// <remarks>This method groups the templates by their tags, ensuring that each tag is represented by
    /// a separate  collection of templates. The original collection of filtered templates is cleared before the new 
    /// grouping is applied.</remarks>
    public void FilterTemplates()
    {
        // Clearing first prevents duplicate groups when this runs again after each user change.
        FilteredTemplates.Clear();

        // One group is produced per tag in TemplateTagNames, in first-seen order, and every
        // template lands in exactly one group because tags came from the same Source.
        foreach (var tagName in TemplateTagNames)
            FilteredTemplates.Add(new TemplateItemListFiltered
            {
                Key = tagName,
                SubList = new ObservableCollection<TemplateItem>(Source.Where(x => x.TAG.ToUpper() == tagName.TagName))
            });
    }

    /// <summary>
    /// Updates the download permissions for templates based on the specified user.
    /// </summary>
    /// <remarks>This method iterates through all templates in the collection and sets  their <c>CanUserDownload</c>
    /// property based on the user's login status and premium  membership.</remarks>
    /// <param name="user">The user whose permissions determine download access.  If <paramref name="user"/> is <see
    /// langword="null"/>, all templates will  be marked as non-downloadable.</param>
    public void UpdateAllTemplatesUserChanged(User user)
    {
        if (Source == null) return;
        // A null user means signed out, so every template becomes non-downloadable, free ones
        // included.
        foreach (var template in Source)
            if (user != null)
            {
                // Free templates are downloadable by any signed-in user; premium ones only when
                // the user is premium.
                if (template.Premium)
                    template.CanUserDownload = user.IsPremium;
                else
                    template.CanUserDownload = true;
            }
            else
            {
                template.CanUserDownload = false;
            }

        // Groups are rebuilt so each SubList is a fresh collection holding the templates with
        // updated permissions.
        FilterTemplates();
    }
}

/// <summary>
/// Represents a filtered subset of template items grouped by a specific key.
/// </summary>
/// <remarks>The <see cref="TemplateItemListFiltered"/> class is designed to encapsulate a filtered collection
/// of template items, where each collection is associated with a unique key. This is useful for scenarios  where
/// templates need to be categorized or grouped for further processing or display.</remarks>
public class TemplateItemListFiltered
{
    /// <summary>
    /// Gets or sets the key associated with the current tag.
    /// </summary>
    public TemplateTag Key { get; set; }

    /// <summary>
    /// Gets or sets the sub-list of template items.
    /// </summary>
    public ObservableCollection<TemplateItem> SubList { get; set; } =
        [];
}
