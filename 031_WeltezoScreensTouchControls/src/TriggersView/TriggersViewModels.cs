/*
 * Wraps trigger mappings and triggers as dependency objects, with properties a view can bind to
 * and a Selected flag that the view owns. MappingViewModel listens for its mapping's
 * PropertyChanged and copies Name and Enabled on the dispatcher thread. TriggerViewModel copies
 * Type, Stimulus and Action once, when its trigger is assigned, and does not listen for later
 * changes. Disposing either model clears its source; for a mapping this also removes the event
 * handler.
 */
using System;
using System.Windows;
using Weltezo.Menus;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.Triggers;
using Trigger = Weltezo.Menus.Triggers.Trigger;

namespace Weltezo.Screens.Touch.Controls.TriggersView
{
	public class MappingViewModel : DependencyObject, IDisposable
	{
		/// <summary>
		/// Defaults until a mapping is assigned: empty name, enabled, not selected.
		/// </summary>
		public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(MappingViewModel), new UIPropertyMetadata(string.Empty));
		public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register("Enabled", typeof(bool), typeof(MappingViewModel), new UIPropertyMetadata(true));
		public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(MappingViewModel), new UIPropertyMetadata(false));

		private DistributedTriggerMapping source;

		public DistributedTriggerMapping Mapping
		{
			get
			{
				return this.source;
			}
			set
			{
				if(this.source != value)
				{
					// The handler is removed from the old mapping before it is added to the new
					// one, so events from a replaced mapping no longer update this model.
					if(this.source != null)
					{
						this.source.PropertyChanged -= this.source_PropertyChanged;
					}

					this.source = value;

					if(this.source != null)
					{
						this.source.PropertyChanged += this.source_PropertyChanged;
					}

					// Setting null keeps the last copied Name and Enabled, because
					// UpdatePropertyValues skips a null source.
					this.UpdatePropertyValues();
				}
			}
		}


		private void source_PropertyChanged(object sender, EventArgs e)
		{
			// Dependency properties must be set on the object's own thread, so events from other
			// threads are queued to it with BeginInvoke.
			if(this.Dispatcher.CheckAccess())
			{
				this.UpdatePropertyValues();
			}
			else
			{
				this.Dispatcher.BeginInvoke(new VoidHandler(this.UpdatePropertyValues));
			}
		}

		private void UpdatePropertyValues()
		{
			if(this.source != null)
			{
				this.Name = this.source.Name;
				this.Enabled = this.source.Enabled;
			}
		}

		public string Name
		{
			get { return (string)GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}

		public bool Enabled
		{
			get { return (bool)GetValue(EnabledProperty); }
			set { SetValue(EnabledProperty, value); }
		}

		public bool Selected
		{
			get { return (bool)GetValue(SelectedProperty); }
			set { SetValue(SelectedProperty, value); }
		}

		public void Dispose()
		{
			this.Mapping = null;
		}
	}

	public class TriggerViewModel : DependencyObject, IDisposable
	{
		/// <summary>
		/// Defaults are empty text and not selected until a trigger is assigned.
		/// </summary>
		public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(string), typeof(TriggerViewModel), new UIPropertyMetadata(string.Empty));
		public static readonly DependencyProperty StimulusProperty = DependencyProperty.Register("Stimulus", typeof(string), typeof(TriggerViewModel), new UIPropertyMetadata(string.Empty));
		public static readonly DependencyProperty ActionProperty = DependencyProperty.Register("Action", typeof(string), typeof(TriggerViewModel), new UIPropertyMetadata(string.Empty));
		public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(TriggerViewModel), new UIPropertyMetadata(false));
		private Trigger source;

		public Trigger SourceTrigger
		{
			get
			{
				return this.source;
			}
			set
			{
				if(this.source != value)
				{
					this.source = value;
					this.UpdateValues();
				}
			}
		}

		private void UpdateValues()
		{
			if(this.source != null)
			{
				// Maps the adaptor's TypeId to a short label; a null adaptor or an unlisted id
				// gives an empty Type.
				switch(this.source.Adaptor?.TypeId)
				{
					case "MidiStimulusAdaptor":
						this.Type = "Midi";
						break;
					case "DmxStimulusAdaptor":
						this.Type = "Dmx";
						break;
					case "DJTapStimulusAdaptor":
						this.Type = "PioneerDJ";
						break;
					case "GPIOStimulusAdaptor":
						this.Type = "GPIO";
						break;
					case "SAcnStimulusAdaptor":
						this.Type = "sACN";
						break;
					case "AudioStimulusAdaptor":
						this.Type = "Audio";
						break;
					default:
						this.Type = string.Empty;
						break;
				}
				this.Stimulus = this.source.Key;
				// Action is taken from the trigger action's Description.
				this.Action = this.source.Action.Description;
			}
		}

		public string Type
		{
			get { return (string)GetValue(TypeProperty); }
			set { SetValue(TypeProperty, value); }
		}

		public string Stimulus
		{
			get { return (string)GetValue(StimulusProperty); }
			set { SetValue(StimulusProperty, value); }
		}

		public string Action
		{
			get { return (string)GetValue(ActionProperty); }
			set { SetValue(ActionProperty, value); }
		}

		/// <summary>
		/// Selected is never copied from the source; only the view sets it.
		/// </summary>
		public bool Selected
		{
			get { return (bool)GetValue(SelectedProperty); }
			set { SetValue(SelectedProperty, value); }
		}

		public void Dispose()
		{
			// Clearing the source leaves the last displayed values as they were.
			this.SourceTrigger = null;
		}
	}
}
