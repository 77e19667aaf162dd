/*
 * Exposes a pattern-filtered handle selection to the menu system under many menu names. Two
 * boolean menu properties mirror the selection's Repeat and Enabled state, and menu actions
 * forward to the selection's navigation and pattern methods. Assigning PatternSelection rewires
 * the selection's change events and copies its current state into the properties. A change to the
 * RepeatPattern menu property is written back to the selection. RegisterInterfaces hands this
 * object and a root namespace to the action provider, and Dispose detaches the selection and
 * disposes the provider.
 */
using System;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Menus.Providers;

using Weltezo.Titan.Controllers;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
	[MenuProvider("Selection.Context")]
	[MenuProvider("Selection.Context.Global")]
	[MenuProvider("Selection.Context.Programmer")]
	[MenuProvider("Playbacks.Editor.Selection")]
	[MenuProvider("Palettes.Editor.Selection")]
	[MenuProvider("GroupEditSelection")]
	[MenuProvider("AlignSelection")]
	[MenuProvider("ShapeFixtureOrder")]
	[MenuProvider("PlaybackFixtureOrderStep")]
	[MenuProvider("Palette.Selection")]
	[MenuProvider("PatchSelection")]
	[MenuProvider("Programmer.Editor.Selection")]
	[MenuProvider("Programmer.Include.Selection")]
	[MenuProvider("KeyFrameShapeFixtureSelection")]
	[MenuProvider("Bob")]
	[MenuProvider("Programmer.OnOff.Selection")]
	[MenuProvider("GroupOrderSelection")]
	[MenuProvider("PatchSelection")]
	public class PatternSelectMenuInterface<THandle> : IDisposable where THandle : Handle
	{
		/// <summary>
		/// Owns this object's menu registration; the Provider setter disposes the old provider
		/// whenever it is replaced.
		/// </summary>
		protected Weltezo.Menus.Providers.ActionProvider actionProvider = new ActionProvider();
		[MenuProperty("RepeatPattern", false)]
		protected readonly MenuProperty<Boolean> repeatPattern = new MenuProperty<Boolean>(false);
		[MenuProperty("PatternSelect", false)]
		protected readonly MenuProperty<Boolean> patternSelectEnabled = new MenuProperty<Boolean>(false);
		
		
		/// <summary>
		/// While this is non-null, this object is subscribed to its RepeatChanged and
		/// EnabledChanged events.
		/// </summary>
		private PatternFilteredHandleSelection<THandle> filteredSelection;
		public PatternFilteredHandleSelection<THandle> PatternSelection
		{
			get 
			{ 
				return filteredSelection; 
			}
			set 
			{
				// Assigning the same selection again does nothing, so handlers are not attached
				// twice to one selection.
				if (filteredSelection != value)
				{
					// Unsubscribe from the old selection first so it stops pushing its state into
					// this menu once replaced.
					if (filteredSelection != null)
					{
						filteredSelection.RepeatChanged -= new EventHandler (filteredSelection_RepeatChanged);
						filteredSelection.EnabledChanged -= new EventHandler(filteredSelection_EnabledChanged);
					}
					filteredSelection = value;
					if (filteredSelection != null)
					{
						filteredSelection.RepeatChanged += new EventHandler(filteredSelection_RepeatChanged);
						filteredSelection.EnabledChanged += new EventHandler(filteredSelection_EnabledChanged);
						// Copy the new selection's current state at once, since the events only
						// report later changes.
						this.RepeatPattern = PatternSelection.Repeat;						
                        this.PatternSelectEnabled = PatternSelection.Enabled;
					}
				}
			}
		}

		void filteredSelection_RepeatChanged(object sender, EventArgs e)
		{
			this.RepeatPattern = PatternSelection.Repeat;
		}
		
		void filteredSelection_EnabledChanged(object sender, EventArgs e)
		{
			this.PatternSelectEnabled = PatternSelection.Enabled;
		}
		
		protected Weltezo.Menus.Providers.ActionProvider Provider
		{
			get
			{ 
				return this.actionProvider; 				
			}
			set
			{ 
				// Disposes the current provider before storing the new value, so setting null in
				// Dispose releases it.
				if (this.actionProvider != null) 
				{ 
					this.actionProvider.Dispose(); 
				}
				
			    this.actionProvider = value; 								
			}
		}
		
		public void RegisterInterfaces(string rootNamespace)
		{
			Provider.RegisterProvider(this, rootNamespace);
		}
		
		public bool RepeatPattern
		{
			get { return this.repeatPattern.Value; }
			set { this.repeatPattern.Value = value; }
		}
		
		/// <summary>
		/// Runs when the RepeatPattern menu property changes and copies the value onto the
		/// selection; PatternSelection must be non-null here.
		/// </summary>
		[MenuPropertyChanged("RepeatPattern", "Set Pattern Repeat")]		
		protected void RepeatPatternChanged (object sender, EventArgs args)
		{
			PatternSelection.Repeat = RepeatPattern;
		}
		
		/// <summary>
		/// Outside code can only read this; it is set from the selection's Enabled value on
		/// assignment and on EnabledChanged.
		/// </summary>
		public bool PatternSelectEnabled
		{
			get { return this.patternSelectEnabled.Value; }
			protected set { this.patternSelectEnabled.Value = value; }
		}
		
		#region Pattern select commands
		
		/// <summary>
		/// Each command below forwards to the current selection and throws NullReferenceException
		/// if PatternSelection is null.
		/// </summary>
		[MenuAction("InvertPattern", "Invert Selection", false)]
		public void InvertPattern()
		{
			PatternSelection.Invert();
		}
		
		[MenuAction("PatternNext", "Next Fixture", false)]
		public void PatternNext()
		{
			PatternSelection.Next();
		}

		[MenuAction("PatternPrevious", "Previous Fixture", false)]
		public void PatternPrevious()
		{
			PatternSelection.Previous();
		}

		[MenuAction("PatternJumpNext", "Next Fixture", false)]
		public void PatternJumpNext()
		{
			PatternSelection.JumpNext();
		}

		[MenuAction("PatternJumpPrevious", "Previous Fixture", false)]
		public void PatternJumpPrevious()
		{
			PatternSelection.JumpPrevious();
		}

		[MenuAction("ClearPatternSelect", "Clear Pattern", false)]
		public void ClearSelectionPattern()
		{
			PatternSelection.ClearPattern();
		}
		#endregion
		
		/// <summary>
		/// Clearing PatternSelection goes through its setter, which detaches the event handlers;
		/// clearing Provider disposes the action provider.
		/// </summary>
		public void Dispose ()
		{
			PatternSelection = null;
			Provider = null;
		}
		
	}
}
