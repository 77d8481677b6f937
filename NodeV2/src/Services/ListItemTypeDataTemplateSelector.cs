/*
 * Chooses a list cell template from each bound item's runtime type. It uses a fixed table of item
 * types to cell types, built once for each selector instance.
 */
using System;
using System.Collections.Generic;
using NodeV2.ViewModels;
using NodeV2.Views.Settings;
using Xamarin.Forms;

namespace NodeV2.Services
{
    public class ListItemTypeDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Keys are exact runtime types, so a subclass of a registered item type has no entry.
        /// </summary>
        Dictionary<Type, DataTemplate> templates = new Dictionary<Type, DataTemplate>();

        public ListItemTypeDataTemplateSelector()
        {
            templates[typeof(TextListItem)] = new DataTemplate(typeof(TextListItemCell));
            templates[typeof(ButtonListItem)] = new DataTemplate(typeof(ButtonListItemCell));
            templates[typeof(NavListItem)] = new DataTemplate(typeof(NavListItemCell));
            templates[typeof(SubtitledNavListItem)] = new DataTemplate(typeof(SubtitledNavListItemCell));
            templates[typeof(ToggleListItem)] = new DataTemplate(typeof(ToggleListItemCell));
            templates[typeof(StateNavListItem)] = new DataTemplate(typeof(StateNavListItemCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var listItem = item as ListItem;

            // Items that are not a ListItem get no template.
            if (listItem == null)
                return null;

            var type = item.GetType();

            // A ListItem type that is not in the table throws KeyNotFoundException.
            return templates[type];
        }
    }
}
