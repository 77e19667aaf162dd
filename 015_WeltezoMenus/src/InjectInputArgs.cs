/*
 * Packages one injected menu input as event data: its source, event type, id, group, one or more
 * indices and, for the longer overloads, a root key class and action parameters.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Menus
{
    public class InjectInputArgs : System.EventArgs
    {
        public InputSources source;
        public MenuEventTypes eventType;
        public string id;
        public string group;
        public List<int> indexList;
        public string rootKeyClass;
        public ActionParameter[] parameters;

        public InjectInputArgs(InputSources source, MenuEventTypes eventType, string id, string group, int index) 
        {
            this.source = source; 
            this.eventType = eventType;
            this.id = id;
            this.group = group;
            // The single-index form wraps the index in a new one-element list, so consumers read
            // indexList the same way whichever constructor was used.
            indexList = new List<int>();
            indexList.Add(index);
        }
        public InjectInputArgs(InputSources source, MenuEventTypes eventType, string id, string group, List<int> indexList)
        {
            this.source = source;
            this.eventType = eventType;
            this.id = id;
            this.group = group;
            // The caller's list is stored by reference, so later changes to it show through here,
            // and a null list is kept as null.
            this.indexList = indexList;
        }
        /// <summary>
        /// Chains to the basic constructor first; only the two extended overloads set rootKeyClass
        /// and parameters, and the basic ones leave them null.
        /// </summary>
        public InjectInputArgs(InputSources source, MenuEventTypes eventType, string id, string group, int index, string rootKeyClass, params ActionParameter[] parameters)
            : this( source,  eventType,  id,  group,  index )
        {
            this.rootKeyClass = rootKeyClass;
            this.parameters = parameters;
        }
        public InjectInputArgs(InputSources source, MenuEventTypes eventType, string id, string group, List<int> indexList, string rootKeyClass, params ActionParameter[] parameters)
            : this(source, eventType, id, group, indexList)
        {
            this.rootKeyClass = rootKeyClass;
            this.parameters = parameters;
        }
    }
}
