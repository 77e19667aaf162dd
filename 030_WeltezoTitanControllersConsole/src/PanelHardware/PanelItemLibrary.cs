/*
 * Indexes panel items in several ways as they are added. Add first wraps watchPanel, brightness
 * and contrast items in their watcher types. It then records the possibly wrapped item by global
 * id, in a class → group → index tree, in a flat map keyed by the concatenated class, group and
 * index, in the list of panel ids in use, and in at most one per-type list. Lookups read these
 * structures by global id, by class and group (flattened across indexes), by class alone, or by
 * class, group and index through the flat map. The shown code never removes anything, so the
 * indexes stay in step as long as every item goes through Add.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
	public class PanelItemLibrary
	{
        /// <summary>
        /// Class name → group → index → items. Several items can share the same class, group and
        /// index, which is why the innermost level is a list.
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<int, List<PanelItem>>>> getToItemMap = new Dictionary<string, Dictionary<string, Dictionary<int, List<PanelItem>>>>();
        /// <summary>
        /// The same items keyed by the string className + group + index; for example, class
        /// "fader", group "main", index 3 gives "fadermain3". This lets the by-index lookups use a
        /// single dictionary probe.
        /// </summary>
        private Dictionary<string, List<PanelItem>> fastLookupMap = new Dictionary<string, List<PanelItem>>(1009);
        /// <summary>
        /// Global id → item. Dictionary.Add throws for a second item with the same GlobalId, and it
        /// does so before the tree and the other lists are updated.
        /// </summary>
        private Dictionary<int, PanelItem> itemLibrary = new Dictionary<int, PanelItem>();
		
        private List<int> panelsInUse = new List<int>();
        private List<PanelItem> levelLeds = new List<PanelItem>();
        private List<PanelItem> binaryLeds = new List<PanelItem>();
        private List<PanelItem> colourLeds = new List<PanelItem>();
        private List<PanelItem> screens = new List<PanelItem>();
        private List<PanelItem> wpfScreens = new List<PanelItem>();
        private List<PanelItem> watchPanels = new List<PanelItem>();
        private List<PanelItem> faders = new List<PanelItem>();

        /// <summary>
        /// Shared list returned when a class or group is unknown, so every caller receives the same
        /// instance.
        /// </summary>
        private List<PanelItem> empty = new List<PanelItem>();

        public void Add(PanelItem item)
        {
            // Wrapping happens before any indexing, so every map and list stores the watcher
            // object rather than the item that was passed in.
            if (item.IsType("watchPanel"))
            {
                // This item watches the whole panel for connection and refresh and should listen to certain smart events
                item = new PanelWatcher(item);
            }
             
            if(item.IsType("brightness"))
            {
                // This item watches the brightness level and calculates a target brightness for other screens to mirror.
                item = new BrightnessWatcher(item);
            }
                        
            if(item.IsType("contrast"))
            {
                // This item watches the contrast level and calculates a target contrast for other screens to mirror.
                item = new ContrastWatcher(item);
            }
                        
            // Add to the main map
            itemLibrary.Add(item.GlobalId, item);
            
            // Add to the item map
            if(!getToItemMap.ContainsKey(item.ClassName))
            {
                // Missing levels of the tree are created one at a time, so the final Add always
                // finds the class, group and index entries present.
                getToItemMap[item.ClassName] = new Dictionary<string, Dictionary<int, List<PanelItem>>>();
            }
            
            if(!getToItemMap[item.ClassName].ContainsKey(item.Group))
            {
                getToItemMap[item.ClassName][item.Group] = new Dictionary<int, List<PanelItem>>();
            }
            
            if (!getToItemMap[item.ClassName][item.Group].ContainsKey(item.Index))
            {
                getToItemMap[item.ClassName][item.Group][item.Index] = new List<PanelItem>();
            }
            
            getToItemMap[item.ClassName][item.Group][item.Index].Add(item);
            
            // Add to the fast lookup map
            string fastLookupIndex = item.ClassName + item.Group + item.Index.ToString();
            
            // Items with the same class, group and index share one list here in insertion order,
            // matching the innermost list of the tree.
            if(!fastLookupMap.ContainsKey(fastLookupIndex))
            {
                fastLookupMap[fastLookupIndex] = new List<PanelItem>();
            }
            
            fastLookupMap[fastLookupIndex].Add(item);
            
            // Keep track of what panels are in use
            if(!panelsInUse.Contains(item.PanelId))
            {
            	// Each panel id is recorded once, in the order first seen; Contains is a linear
            	// scan of the list.
            	panelsInUse.Add(item.PanelId);
            }
            
            // Add to other panel specific lists
            if(item.IsType("levelLed"))
            {
            	// The chain is else-if, so an item goes into at most one of these lists, tested in
            	// this order. Both "screen" and "usbScreen" land in screens.
            	levelLeds.Add(item);
            }
            else if(item.IsType("binaryLed"))
            {
            	binaryLeds.Add(item);
            }
            else if(item.IsType("colourLed"))
            {
            	colourLeds.Add(item);
            }
            else if(item.IsType("screen") || item.IsType("usbScreen"))
            {
            	screens.Add(item);
            }
            else if(item.IsType("wpfScreen"))
            {
            	wpfScreens.Add(item);
            }
            else if(item.IsType("fader"))
            {
            	faders.Add(item);
            }
            
            if(item is PanelWatcher)
            {
            	// Tested on the runtime type, so only items wrapped as PanelWatcher, or a type
            	// derived from it, are listed here, independently of the type lists above.
            	watchPanels.Add(item);
            }
        }
        
        public PanelItem LookupItem(int globalId)
        {
            PanelItem result = null;
            // An unknown global id yields null rather than an exception.
            itemLibrary.TryGetValue(globalId, out result);
            return result;
        }
        
        public PanelItem LookupItem(int panelId, int itemId, string itemTypeName)
        {
            // Builds the global id from panel id, item id and type name so that it can be looked
            // up in the same map.
            return LookupItem(PanelItem.GlobalItemIdentifier(panelId, itemId, itemTypeName));
        }
        
        public ICollection<PanelItem> GetItemsInClassAndNoGroup(string className)
        {
            // Passes PanelItem.NoGroupValue as the group, so it returns items whose Group equals
            // that value.
            return GetItemsInClassAndGroup(className, PanelItem.NoGroupValue);
        }
        
        public ICollection<PanelItem> GetItemsInClassAndGroup(string className, string groupName)
        {
            Dictionary<string, Dictionary<int, List<PanelItem>>> classGroups;
            Dictionary<int, List<PanelItem>> groupItemsByIndex;
            
            // Both the class and the group must exist. Each call builds a new list that flattens
            // the items of every index, in dictionary enumeration order.
            if(getToItemMap.TryGetValue(className, out classGroups) && classGroups.TryGetValue(groupName, out groupItemsByIndex))
            {
                List<PanelItem> items = new List<PanelItem>();
                
                foreach(List<PanelItem> element in groupItemsByIndex.Values)
                {
                    items.AddRange(element);
                }
                
                return items;
            }

            // An unknown class or group is logged as an error rather than thrown, and the caller
            // gets the shared empty list.
            ExceptionManager.LogException(new ObvolinExpertPanelException("Request for unkown item class or group in panel library.\nClass: " + className + "\nGroup: " + groupName), TraceEventType.Error);
            return empty;
        }
        
        public bool DoesClassExists(string className)
        {
        	return getToItemMap.ContainsKey(className);
        }
        
        public ICollection<PanelItem> GetAllItemsInClass(string className)
        {
        	// Unlike GetItemsInClassAndGroup, an unknown class here returns the empty list without
        	// logging.
        	if(!getToItemMap.ContainsKey(className))
        	{
        		return empty;
        	}
        	
        	List<PanelItem> result = new List<PanelItem>();
        	
            foreach(string group in getToItemMap[className].Keys)
            {
                foreach(List<PanelItem> element in getToItemMap[className][group].Values)
                {
                    result.AddRange(element);
                }
            }
            
            return result;
        }
        
        public List<PanelItem> LookupItems(string className, int index)
        {
            // The group defaults to NoGroupValue. The result is null, not an empty list, when
            // nothing matches.
            return LookupItems(className, PanelItem.NoGroupValue, index);
        }
        
        // New lookup functions used by the LED mapper to lookup elements without a panel id

        public PanelItem LookupItem(string className, string groupName, int index)
        {
            List<PanelItem> items = null;
            
            if(fastLookupMap.TryGetValue(className + groupName + index.ToString(), out items))
            {
                // When several items share the class, group and index, the first one added is
                // returned.
                return items[0];
            }

            return null;
        }        
        public List<PanelItem> LookupItems(string className, string groupName, int index)
        {
            List<PanelItem> items = null;
            
            // Returns the stored list itself, so any change the caller makes to it also changes
            // the library's map.
            if(fastLookupMap.TryGetValue(className + groupName + index.ToString(), out items))
            {
                return items;
            }

            return null;
        }        
        
        public ICollection<PanelItem> GetAllItems()
        {
            // Returns the dictionary's live Values view, which reflects items added later.
            return this.itemLibrary.Values;
        }
        
        /// <summary>
        /// This property and the type-list properties below expose the internal lists directly,
        /// without copying.
        /// </summary>
        public ICollection<int> PanelsInUse
        {
        	get
        	{
        		return panelsInUse;
        	}
        }
        
        public ICollection<PanelItem> LevelLeds
        {
        	get
        	{
        		return levelLeds;
        	}
        }
        
        public ICollection<PanelItem> BinaryLeds
        {
        	get
        	{
        		return binaryLeds;
        	}
        }
        
        public ICollection<PanelItem> ColourLeds
        {
        	get
        	{
        		return colourLeds;
        	}
        }
        
        public ICollection<PanelItem> Screens
        {
        	get
        	{
        		return screens;
        	}
        }
        
        public ICollection<PanelItem> WpfScreens
        {
        	get
        	{
        		return wpfScreens;
        	}
        }
        
        public ICollection<PanelItem> WatchPanels
        {
        	get
        	{
        		return watchPanels;
        	}
        }

        public ICollection<PanelItem> Faders
        {
        	get
        	{
        		return faders;
        	}
        }
	}
}
