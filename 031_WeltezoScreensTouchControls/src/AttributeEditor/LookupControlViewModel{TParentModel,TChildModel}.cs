/*
 * A concrete lookup view model that keeps two observable lists of function models, one per
 * attribute, with the model types chosen by the type arguments. RefreshDisplayProperties copies
 * the attribute names, then RefreshModels syncs each list from that attribute's legend lookup
 * functions. The selected function is marked as current and flagged when its level is in any
 * programmer. If either attribute is missing, both lists are disposed and cleared.
 */
using System.Collections.ObjectModel;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Touch.Controls.AttributeEditor.LookupControl;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    public class LookupControlViewModel<TParentModel, TChildModel> : LookupControlViewModel
        where TParentModel : LookupControlFunctionViewModel, new()
        where TChildModel : LookupControlFunctionViewModel, new()
    {
        private ObservableCollection<TParentModel> parentFunctions = new ObservableCollection<TParentModel>();
        public ObservableCollection<TParentModel> ParentFunctions
        {
            get
            {
                return this.parentFunctions;
            }
            set
            {
                if (this.parentFunctions != value)
                {
                    this.parentFunctions = value;
                    this.OnPropertyChanged("ParentFunctions");
                }
            }
        }

        private ObservableCollection<TChildModel> childFunctions = new ObservableCollection<TChildModel>();
        public ObservableCollection<TChildModel> ChildFunctions
        {
            get
            {
                return this.childFunctions;
            }
            set
            {
                if (this.childFunctions != value)
                {
                    this.childFunctions = value;
                    this.OnPropertyChanged("ChildFunctions");
                }
            }
        }

        private bool showChildLegends = true;
        public override bool ShowChildLegends
        {
            get
            {
                return this.showChildLegends;
            }
            set
            {
                if (this.showChildLegends != value)
                {
                    this.showChildLegends = value;
                    // Pushes the new setting to the child models that already exist. Models synced
                    // later get it from RefreshModels.
                    foreach (TChildModel childFunction in this.ChildFunctions)
                    {
                        childFunction.ShowLegend = value;
                    }
                    this.OnPropertyChanged("ShowChildLegends");
                }
            }
        }

        public override void RefreshDisplayProperties()
        {
            // Both attributes are needed. If either is null, both are cleared, which also
            // unsubscribes the other's events, and RefreshModels then empties the lists.
            if (this.ParentAttribute != null && this.ChildAttribute != null)
            {
                this.ParentControlName = this.ParentAttribute.Name;
                this.ChildControlName = this.ChildAttribute.Name;
            }
            else
            {
                this.ParentControlName = string.Empty;
                this.ChildControlName = string.Empty;
                this.ParentAttribute = null;
                this.ChildAttribute = null;
            }
            this.RefreshModels();
        }

        protected override void RefreshModels()
        {
            if (this.ParentAttribute != null && this.ChildAttribute != null)
            {
                // Holds the lock on the attribute's Functions collection for the whole sync, so
                // other code that locks the same object waits.
                lock (this.ParentAttribute.Functions)
                {
                    this.ParentFunctions.SyncModels(this.ParentAttribute.GetLegendLookupFunctions(), (info, model) =>
                    {
                        model.Fill(info);
                        // A model is current only when its function id matches the selected
                        // function's id; with no selection, no model is current. InProgrammer is
                        // true only for the current model, and only when the attribute's level is
                        // in some programmer.
                        model.IsCurrent = this.ParentAttribute.SelectedFunction != null && info.Id == this.ParentAttribute.SelectedFunction.Id;
                        model.InProgrammer = model.IsCurrent && this.ParentAttribute.LevelInAnyProgrammer;
                        // Parent legends are always shown. Child legends follow ShowChildLegends.
                        model.ShowLegend = true;
                    });
                }

                lock (this.ChildAttribute.Functions)
                {
                    this.ChildFunctions.SyncModels(this.ChildAttribute.GetLegendLookupFunctions(), (info, model) =>
                    {
                        model.Fill(info);
                        model.IsCurrent = this.ChildAttribute.SelectedFunction != null && info.Id == this.ChildAttribute.SelectedFunction.Id;
                        model.InProgrammer = model.IsCurrent && this.ChildAttribute.LevelInAnyProgrammer;
                        model.ShowLegend = this.ShowChildLegends;
                    });
                }
            }
            else
            {
                this.ParentFunctions.DisposeAndClear();
                this.ChildFunctions.DisposeAndClear();
            }
        }

        protected override void OnDispose()
        {
            // The models are disposed before base disposal clears the attributes and their
            // subscriptions.
            this.ParentFunctions.DisposeAndClear();
            this.ChildFunctions.DisposeAndClear();
            base.OnDispose();
        }
    }
}
