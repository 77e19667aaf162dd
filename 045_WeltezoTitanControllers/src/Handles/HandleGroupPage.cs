using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Represents a single page of handles;
    /// A handle page is a way of organizing handles within a group
    /// These pages don't do anything special, its mainly used to indicate to the group 
    /// which handles belong together
    /// </summary>
    public class HandleGroupPage
    {
        private int index;
        /// <summary>
        /// Maps every footprint index to the handle on it, so a handle with several footprint
        /// indices appears once per index.
        /// </summary>
        protected Dictionary<int,Handle> handleIndexToInstance = new Dictionary<int,Handle>();
        /// <summary>
        /// Holds each handle once, however many indices it occupies; HandleCount and Handles read
        /// from this set.
        /// </summary>
        protected HashSet<Handle> pageHandles=new HashSet<Handle>();
        private string name = String.Empty;

        public HandleGroupPage(int index)
        {
            this.Index=index;
        }

        /// <summary>
        /// Gets or sets the page index.
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public event EventHandler NameChanged;
        public String Name
        {
            get { return this.name; }
            set
            {
                if(this.name != value)
                {
                    this.name = value;
                    // Raised only when the name actually changes.
                    NameChanged.FastInvoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Provides a string that represents the object.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the object.
        /// </returns>
        public override string ToString()
        {
            // Falls back to the page index when the name is null or empty.
            if(String.IsNullOrEmpty(Name))
            {
                return this.Index.ToString();
            }
            else
            {
                return this.Name;
            }
        }


        /// <summary>
        /// All-or-nothing: Dictionary.Add throws ArgumentException when an index is already taken;
        /// the indices added before the failure are removed again, so the page is left as it was
        /// and the exception reaches the caller.
        /// </summary>
        public void AssignHandle(Handle handle)
        {
            List<int> usedIndices = new List<int>();
            try
            {
                //first check if the indices for all handle footprint inices are available:
                foreach(int handleIndex in handle.HandleFootprintIndices)
                {
                    this.handleIndexToInstance.Add(handleIndex,handle);
                    usedIndices.Add(handleIndex);
                }
            }
            catch(ArgumentException ex)
            {
                //exception means the handle can't be assigned to this page
                //remove all previously used indices:
                foreach(int usedIndex in usedIndices)
                {
                    this.handleIndexToInstance.Remove(usedIndex);
                }
                //and rethrow the exception
                throw ex;
            }
            //add footprints:
            this.pageHandles.Add(handle);
        }


        /// <summary>
        /// Will replace handle on it's current page/index location; 
        /// It will remove the handle from the grid and assign it again.
        /// </summary>
        /// <param name="handle"></param>
        public void ReplaceHandle(Handle handle)
        {
            // The removal comes first so the handle's own current indices don't collide with it
            // during the new assignment.
            this.RemoveHandle(handle);
            this.AssignHandle(handle);
        }


        public void RemoveHandle(Handle h)
        {
            // Besides the given handle, any other handle found at one of its footprint indices is
            // also dropped from Handles.
            List<Handle> removedHandles=new List<Handle>(){h};
            //remove all handle indices
            foreach(int handleIndex in h.HandleFootprintIndices)
            {
                Handle removedHandle;
                if(this.handleIndexToInstance.TryGetValue(handleIndex,out removedHandle))
                {
                    removedHandles.Add(removedHandle);
                    this.handleIndexToInstance.Remove(handleIndex);
                }
            }
            List<int> staleIndices=new List<int>();
            foreach(KeyValuePair<int,Handle> entry in this.handleIndexToInstance)
            {
                if(removedHandles.Contains(entry.Value))
                {
                    staleIndices.Add(entry.Key);
                }
            }
            foreach(int staleIndex in staleIndices)
            {
                this.handleIndexToInstance.Remove(staleIndex);
            }
            this.pageHandles.ExceptWith(removedHandles);
        }

        public bool HandleAssignedAt(int index)
        {

            return this.handleIndexToInstance.ContainsKey(index);
        }


        public Handle GetHandle(int index)
        {
            // Returns null when no handle occupies the index.
            return this.handleIndexToInstance.GetValueOrDefault(index, null);
        }


        /// <summary>
        /// Gets all handle references of the handles that occupy available locations on this page.
        /// </summary>
        public IEnumerable<Handle> Handles
        {
            get { return this.pageHandles; }
        }

        public bool TryGetHandle(int index,out Handle handle)
        {
            return this.handleIndexToInstance.TryGetValue(index,out handle);
        }

        /// <summary>
        /// Gets the number of handles that occupy availabel locations on this page.
        /// </summary>
        public int HandleCount
        {
            get { 
                return this.pageHandles.Count;
            }
        }


        /// <summary>
        /// A live view of the dictionary keys; assigning or removing handles while enumerating it
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerable<int> OccupiedIndices { get { return this.handleIndexToInstance.Keys; } }


        public string XmlNodeName
        {
            get { return "handleGroupPage"; }
        }

        public void Load(System.Xml.XmlNode node)
        {
            // Without a name attribute the current name is kept and NameChanged is not raised.
            XmlNode nameAttribute = node.SelectSingleNode("@name");
            if(nameAttribute!=null)
            {
                this.Name=nameAttribute.Value;
            }
        }
    }
}
