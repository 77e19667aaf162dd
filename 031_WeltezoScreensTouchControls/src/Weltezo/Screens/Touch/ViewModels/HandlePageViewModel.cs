using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using System;
using System.Linq;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// Description info for a single page of handles. At the moment this is directly 
    /// based on the <see cref="HandleGroupPageInfo"/> that's owned by the <see cref="HandleGroup"/>.
    /// </summary>
    public class HandlePageViewModel : ViewModelBase
    {
        private string name;
        private bool selected;
        private int index;

        /// <summary>
        /// Gets or sets the name (description or legend) for this page.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current selected state for this page.
        /// </summary>
        public bool Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                if (this.selected != value)
                {
                    this.selected = value;
                    this.OnPropertyChanged("Selected");
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of this page within the parent <see cref="HandleGroup"/>.
        /// </summary>
        public int Index
        {
            get
            {
                return this.index;
            }
            set
            {
                if (this.index != value)
                {
                    this.index = value;
                    this.OnPropertyChanged("Index");
                }
            }
        }

        /// <summary>
        /// Performs any shutting down.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// SEts the values for this <see cref="HandlePageViewModel"/> for the given <see cref="HandleGroup"/>.
        /// </summary>
        /// <param name="handleGroup">The <see cref="HandleGroup"/> to extract information from.</param>
        /// <param name="pageIndex">The page index within the <see cref="HandleGroup"/> that this class represents.</param>
        internal void SetValues(HandleGroup handleGroup, int pageIndex)
        {
            // The index is set first and whatever the group, so it is correct even when no group
            // is given.
            this.Index = pageIndex;
            HandleGroupPageInfo info = null;

            if (handleGroup != null)
            {
                // PageInfo is dereferenced without a null check whenever a group is given. A
                // missing page key leaves info null.
                handleGroup.PageInfo.TryGetValue(pageIndex, out info);

                // With a null group, Selected keeps its previous value.
                this.Selected = handleGroup.Page == pageIndex;
            }

            // An empty legend is treated the same as a missing one.
            if (info != null && !string.IsNullOrEmpty(info.PageLegend))
            {
                this.Name = info.PageLegend;
            }
            else
            {
                // The fallback name is one-based: page index 0 shows "Page 1".
                this.Name = $"Page {pageIndex + 1}";
            }
        }
    }
}
