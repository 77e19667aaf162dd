/*
 * Mirrors a tree of ScreenLayoutInfoNode objects as a tree of bindable view models for the layout
 * debugger. Setting SourceNode copies the node's section type name, id, defining menu id, area
 * page and representative control into properties that raise PropertyChanged. It then reconciles
 * Children against the node's children. Reconciliation reuses an existing child view model whose
 * SourceNode matches, so bound tree items stay in place, and creates new ones whose constructors
 * fill in their whole subtree recursively. SyncWithInfoNode repeats this copy and reconciliation
 * from a given node without replacing SourceNode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Layout.Debugger
{
    public class ScreenLayoutInfoNodeViewModel : INotifyPropertyChanged
    {
        #region Fields

        private ScreenLayoutInfoNode sourceNode;
        private string typeName;
        private string id;
        private object control;
        private string menuId;
        private string page;
        /// <summary>
        /// Created with the instance, before the constructor body runs, so the constructor's first
        /// sync can add child view models straight away.
        /// </summary>
        private ObservableCollection<ScreenLayoutInfoNodeViewModel> children = new ObservableCollection<ScreenLayoutInfoNodeViewModel>();

        #endregion

        #region Constructor

        /// <summary>
        /// Assigning through the SourceNode property rather than the field is what triggers the
        /// first copy of values and the recursive build of the child subtree. With a null node the
        /// property is already null, so nothing is copied.
        /// </summary>
        public ScreenLayoutInfoNodeViewModel(ScreenLayoutInfoNode sourceNode)
        {
            SourceNode = sourceNode;
        }

        #endregion

        #region Synchronisation with info tree node
        /// <summary>
        /// Refreshes this view model and its subtree from node while SourceNode keeps its old
        /// value. A null node clears every value and all children.
        /// </summary>
        public void SyncWithInfoNode(ScreenLayoutInfoNode node)
        {
            SetPropertiesFromInfoNode(node);
        }
        private void SetPropertiesFromInfoNode(ScreenLayoutInfoNode sourceNode)
        {
            if (sourceNode != null)
            {
                //populate own values from sourceNode
                if (sourceNode.SourceSection != null)
                {
                    TypeName = sourceNode.SourceSection.GetType().Name;
                    Id = sourceNode.SourceSection.Id;
                    MenuId = sourceNode.SourceSection.DefiningMenuId;
                    //cast to area and get the page out, if possible
                    if (sourceNode.SourceSection is ScreenLayoutArea)
                    {
                        Page = (sourceNode.SourceSection as ScreenLayoutArea).PageCollection.Page;
                    }
                    else Page = null;
                }
                Control = sourceNode.RepresentativeControl;

                //now do children
                SyncNodeTrees(sourceNode);
            }
            else
            {
                //naive node, reset and end
                Children.Clear();
                TypeName = null;
                Id = null;
                MenuId = null;
                Page = null;
                Control = null;
            }
        }
        /// <summary>
        /// Updates matched view models in place, appends new ones for unmatched children at the end
        /// of Children, then removes leftovers. Example: with view models for A and B and node
        /// children B and C, B is resynced, C is appended after B, and A is removed because
        /// node.Children does not hold A.
        /// </summary>
        private void SyncNodeTrees(ScreenLayoutInfoNode node)
        {
            //copy my child's collection into the list
            List<ScreenLayoutInfoNodeViewModel> childrendToMaybeKill = new List<ScreenLayoutInfoNodeViewModel>(Children);
            
            foreach (var child in node.GetChildren())
            {
                //look for existing node
                //find the node, if it exists
                ScreenLayoutInfoNodeViewModel foundNode = Algorithms.FindFirstWhere(Children, newMember => newMember.SourceNode == child);
                if (foundNode == null)
                {
                    //if not there yet, create the child in full
                    Children.Add(new ScreenLayoutInfoNodeViewModel(child));
                }
                else
                {
                    //if is there, tell it to update itself from the source node
                    foundNode.SyncWithInfoNode(child);
                    childrendToMaybeKill.Remove(foundNode);
                }
            }

            //Remove any that are no longer needed
            foreach (var child in childrendToMaybeKill)
            {
                //check if the node was killed or just moved to another data subobject
                if (!node.Children.Contains(child.sourceNode))
                {
                    Children.Remove(child);
                }
            }
        }
        #endregion

        #region Properties
        public ScreenLayoutInfoNode SourceNode
        {
            get
            {
                return sourceNode;
            }
            set
            {
                // Assigning the same node again does no resync; SyncWithInfoNode is the way to
                // refresh from an unchanged node.
                if (sourceNode != value)
                {
                    sourceNode = value;
                    // Raised before the values are copied, so a SourceNode listener still sees the
                    // old TypeName, Id and other values.
                    OnPropertyChanged("SourceNode");
                    SetPropertiesFromInfoNode(sourceNode);
                }
            }
        }
        public string TypeName
        {
            get { return typeName; }
            set
            {
                if (typeName != value)
                {
                    typeName = value;
                    OnPropertyChanged("TypeName");
                }
            }
        }
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged("Id");
                }
            }
        }
        public object Control
        {
            get
            {
                return control;
            }
            set
            {
                // object != compares references, so a different control instance always raises a
                // change.
                if (control != value)
                {
                    control = value;
                    OnPropertyChanged("Control");
                }
            }
        }
        public string MenuId
        {
            get
            {
                return menuId;
            }
            set
            {
                if (menuId != value)
                {
                    menuId = value;
                    OnPropertyChanged("MenuId");
                }
            }
        }
        public string Page
        {
            get
            {
                return page;
            }
            set
            {
                if (page != value)
                {
                    page = value;
                    OnPropertyChanged("Page");
                }
            }
        }
        public ObservableCollection<ScreenLayoutInfoNodeViewModel> Children
        {
            get
            {
                return children;
            }
            set
            {
                if (children != value)
                {
                    children = value;
                    OnPropertyChanged("Children");
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
