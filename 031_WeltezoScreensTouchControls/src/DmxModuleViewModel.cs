using System;
using System.Collections.ObjectModel;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.Controls.Dmx;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// Module row of the DMX view. It copies name, type and properties from its
	/// DmxModuleInformation.
	/// </summary>
	public class DmxModuleViewModel : ViewModelBase
	{
		public DmxModuleViewModel() : base()
		{
		}

		/// <summary>
		/// Copies from Info again without raising InfoChanged, for when the same Info object has
		/// changed inside.
		/// </summary>
		public void RefreshProperties()
		{
			this.OnInfoChanged();
		}

		/// <summary>
		/// Gets or sets the module information. 
		/// </summary>
		public DmxModuleInformation Info
		{
			get { return this.info; }
			internal set 
			{
				// Compares by reference. A new Info is copied and then InfoChanged is raised.
				// Assigning the same object does nothing, so use RefreshProperties for that.
				if( this.info != value )
				{
					this.info = value;
					this.OnInfoChanged();
					this.RaiseInfoChanged();
				}
			}
		}
		// Note this function is abusable, because we call it everytime the dmx manager is updated. 
		// If we want to use this as a model that is updated on its own,  we will need a similar event handler here to avoid 
		// a bunch of nonsense where we are refreshing the modules on an update that only changed acquire times, or anything else that might be volitile. 
		private void OnInfoChanged()
		{

			if( this.Info != null )
			{
				// Copy over the information to our internals so we can update the layout. 
				this.Name = this.Info.Name; 
				this.Type = this.Info.Type;
				// Sync our properties to the info.
				this.Properties.SyncModels( this.info.Properties, ( property, model ) => 
				{
					// A null property value is shown as an empty string.
					model.Label = property.Name;
					model.Value = property.Value != null ? property.Value.ToString() : string.Empty;
				}
				);
			}
			else 
			{
				this.Name = string.Empty; 
				// Type returns to the zero value of DmxNodeTypes.
				this.Type = 0;
				// Clear the proeprties. 
				this.Properties.Clear();
			}
		}

		public event EventHandler InfoChanged;
		private void RaiseInfoChanged()
		{
			// In this class it is raised only from the Info setter, after the fields have been
			// copied.
			if( this.InfoChanged != null )
			{
				this.InfoChanged( this, EventArgs.Empty );
			}
		}

		private Weltezo.Acw.Titan.DmxModuleInformation info;
		
		/// <summary>
		/// Gets the name of the module. 
		/// </summary>
		private string name = string.Empty; 
		public string Name
		{
			get { return this.name; }
			set
			{
				if( this.name != value )
				{
					this.name = value;
					this.OnPropertyChanged( "Name" );
				}
			}
		}

		/// <summary>
		/// Gets the type of the module. 
		/// </summary>
		private Weltezo.Acw.Titan.DmxNodeTypes type;
		public DmxNodeTypes Type
		{
			get { return this.type; }
			set 
			{
				if( this.type != value )
				{
					this.type = value;
					this.OnPropertyChanged( "Type" );
				}
			}
		}



		/// <summary>
		/// Gets the nodes that belong to this module. 
		/// </summary>
		private ObservableCollection<DmxNodeViewModel> nodes = new ObservableCollection<DmxNodeViewModel>();
		/// <summary>
		/// Not touched by OnInfoChanged, so an Info change leaves the nodes as they are.
		/// </summary>
		public ObservableCollection<DmxNodeViewModel> Nodes
		{
			get { return this.nodes; }
			set 
			{ 
				if( this.nodes != value )
				{
					this.nodes = value;
					this.OnPropertyChanged( "Nodes" );
				}
			}
		}

		/// <summary>
		/// Gets the module poeprties. 
		/// </summary>
		private ObservableCollection<DmxPropertyViewModel> properties = new ObservableCollection<DmxPropertyViewModel>();
		/// <summary>
		/// OnInfoChanged syncs or clears whichever instance is current, in place. Replacing it only
		/// raises the property change.
		/// </summary>
		public ObservableCollection<DmxPropertyViewModel> Properties
		{
			get { return this.properties; }
			set 
			{
				if( this.properties != value )
				{
					this.properties = value;
					this.OnPropertyChanged( "Properties" );
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this module is expanded. 
		/// </summary>
		private bool isExpanded = true;
		/// <summary>
		/// Modules start expanded.
		/// </summary>
		public bool IsExpanded
		{
			get { return this.isExpanded; }
			set 
			{
				if( this.isExpanded != value )
				{
					this.isExpanded = value;
					this.OnPropertyChanged( "IsExpanded" );
				}	
			}
		}

		private bool propertiesOnView; // Indicates whether we are creating the propert views. 
		/// <summary>
		/// Gets or sets a value indicating whether the module properties are on view, and we are creating the correct view properly. 
		/// </summary>
		public bool ModulePropertiesOnView
		{
			get { return this.propertiesOnView; }
			set 
			{ 
				if( this.propertiesOnView != value )
				{
					this.propertiesOnView = value;
					this.OnPropertyChanged( "ModulePropertiesOnView" );
				}
			}
		}

		private ActionMode assignMode; 
		/// <summary>
		/// Gets or Sets the allocation mode. 
		/// </summary>
		public ActionMode AssignMode
		{
			get { return this.assignMode; }
			set 
			{
				if( this.assignMode != value )
				{
					this.assignMode = value;
					this.OnPropertyChanged( "AssignMode" );
				}
			}
		}


	}
}
