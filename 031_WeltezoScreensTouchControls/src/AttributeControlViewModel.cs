/*
 * Base view model for one attribute editor control. After Attach binds it to an editor option,
 * subclasses read and write named module properties through ControlSetter, keyed by the option's
 * ModuleId. GetTemplate builds a WPF DataTemplate that hosts the subclass's user control and binds
 * it to the templated data item. Attach must run before the module property helpers, which throw
 * otherwise.
 */
using System.Collections.Generic;
using Weltezo.Screens.Touch.Controls.AttributeEditor;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using System.Windows;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public abstract class AttributeControlViewModel : Weltezo.General.WpfControlLibrary.ViewModelBase
    {
        private string name;
        public ContextExecutor ContextExecutor { get; set; }

		/// <summary>
		/// Assigning a provider disposes the current one first, so once assigned, a provider is
		/// owned and disposed by this view model.
		/// </summary>
		private ActionProvider actionProvider = new ActionProvider();
		public Weltezo.Menus.Providers.ActionProvider Provider {
			get { return actionProvider; }
			set {
				if (actionProvider != null) {
					actionProvider.Dispose();
				}
				actionProvider = value;
			}
		}

        public virtual IControlManipulation ControlSetter { get; set; }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Stores the option and then calls the OnPropertiesChanged hook, which does nothing here,
        /// so subclasses can pull their initial values.
        /// </summary>
        public virtual void Attach(IAttributeEditorOption option) {
            Option = option;
            OnPropertiesChanged();
        }
        
        private IAttributeEditorOption option;
        public IAttributeEditorOption Option
        {
			get { return option; }
			set {
                if (option != value) {
					option = value;
					OnPropertyChanged("Option");
				}
			}
		}

        protected abstract System.Type UserControlType { get; }

        protected abstract DependencyProperty UserControlBindingProperty { get; }

        protected abstract DataTemplate Template { get; set; }

        /// <summary>
        /// Builds the template once and caches it in Template. Later calls return that same
        /// instance, so UserControlType and SetBindings are read only on the first call.
        /// </summary>
        public virtual DataTemplate GetTemplate() {
            if (Template == null) {
                Template = new DataTemplate();
                FrameworkElementFactory controlFactory = new FrameworkElementFactory(UserControlType);

                SetBindings(controlFactory);
                
                Template.VisualTree = controlFactory;
            }

            return Template;
        }

        public virtual void OnPropertiesChanged()
        { }

		/// <summary>
		/// Copies the module property into field only when it differs and returns true in that
		/// case, so the caller knows to raise a change notification. The value is cast straight to
		/// T, so a mismatched type throws InvalidCastException, and a missing property throws
		/// InvalidOperationException.
		/// </summary>
		protected bool UpdateFieldFromModuleProperty<T>(string modulePropertyName, ref T field) {
			if (Option == null) { throw new System.InvalidOperationException("Cannot use module properties before Attach()"); }
			ActionParameter moduleMenuProperty;
			if (!ControlSetter.TryGetModuleProperty(Option.ModuleId, modulePropertyName, out moduleMenuProperty)) { throw new System.InvalidOperationException("Requested module property not found"); }

			T data = (T)moduleMenuProperty.Value;

			if (!EqualityComparer<T>.Default.Equals(data, field)) {
				field = data;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Writes val into the named module property. Like the reader, it needs Attach first and
		/// throws when the property is not found.
		/// </summary>
		protected void UpdateModuleProperty<T>(string modulePropertyName, T val) {
			if (Option == null) { throw new System.InvalidOperationException("Cannot use module properties before Attach()"); }
			ActionParameter moduleMenuProperty;
			if (ControlSetter.TryGetModuleProperty(Option.ModuleId, modulePropertyName, out moduleMenuProperty)) {
				moduleMenuProperty.Value = val;
			} else { throw new System.InvalidOperationException("Requested module property not found"); }
		}

        protected virtual void SetBindings(FrameworkElementFactory controlFactory) {
            // A Binding with no path binds to the source object itself, so the control's property
            // receives the whole templated data item.
            Binding viewModelBinding = new Binding();

            controlFactory.SetBinding(UserControlBindingProperty, viewModelBinding);
        }

        private bool userDrag = false;
        public bool UserDrag
        {
            get { return userDrag; }
            set
            {
                if (userDrag != value)
                {
                    userDrag = value;
                    OnPropertyChanged("UserDrag");
                }
            }
        }
    }
}
