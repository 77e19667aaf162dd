/*
 * Holds the program's menus keyed by menu Id, plus a separate dictionary of templates and an index
 * from menu type to menu Ids. Menus enter through Add(IMenu), which validates them and updates the
 * index; templates enter through AddTemplate. BuildMenuTemplates asks every stored menu to build
 * itself, and only afterwards drops the XML nodes held by the templates.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus.Language;
using Wintellect.PowerCollections;

namespace Weltezo.Menus
{
    public class MenuLibrary : Dictionary<string, IMenu>
    {
        private Dictionary<string, IMenu> templates = new Dictionary<string, IMenu>();

        /// <summary>
        /// Maps each menu type to the Ids of its menus; false disallows duplicate values, so an Id
        /// is listed once per type.
        /// </summary>
        protected MultiDictionary<string, string> TypeIndex { set; get; } = new MultiDictionary<string, string>(false);
        public IMenu Items(string id)
        {
            IMenu item = null;
            // Returns null instead of throwing when no menu has the given Id.
            TryGetValue(id, out item);
            return item;
        }
        public void Add(IMenu newItem)
        {
            if( newItem is TemplateMenu)
            {
                throw new ArgumentOutOfRangeException("You can not add a template to the library");
            }
            if (newItem.Id == "")
            {
                throw new ArgumentOutOfRangeException("Menu ID must not be empty");
            }
            if (ContainsKey(newItem.Id))
            {
                throw new ArgumentOutOfRangeException("A menu with this ID already exists in the library. You can not overwrite it!");
            }
            Add(newItem.Id, newItem);
            // Keeps TypeIndex in step with the dictionary, because GetMenusOfType reads only this
            // index.
            TypeIndex.Add(newItem.MenuType, newItem.Id);

        }

        public Boolean IsRoot(string menuId)
        {
           // The indexer throws KeyNotFoundException for an unknown Id.
           return this[menuId] is RootMenu;
        }

        public ICollection<string> GetMenusOfType(string typeId)
        {
            return TypeIndex[typeId];
        }

        /// <summary>
        /// All templates are stored here
        /// </summary>
        public Dictionary<string, IMenu> Templates
        {
            get { return templates; }
            set { templates = value; }
        }

        internal void AddTemplate(IMenu templateItem)
        {
            if (templates.ContainsKey(templateItem.Id))
            {
                throw new ObvolinMenuException($"The template {templateItem.Id} already exists");
            } else
            {
                templates.Add(templateItem.Id, templateItem);
            }
        }

        public void BuildMenuTemplates(LanguageLibrary languageLibrary)
        {
            // First go through all items in the library and build any menus
            foreach (IMenu currentMenu in Values)
            {
                currentMenu.BuildMenuTemplates(languageLibrary);
            }

            // This runs after every menu is built, because building may still read the template
            // nodes. Each template entry must be a TemplateMenu, or the cast throws.
            foreach (IMenu menu in templates.Values)
            {
                ((TemplateMenu)menu).TemplateNode = null; // We no longer have use for the nodes used to build the menus
            }
        }
    }
}
