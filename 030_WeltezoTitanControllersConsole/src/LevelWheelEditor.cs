/*
 * Supplies the attribute for a single programmer level wheel. That attribute is the context
 * fixture's attribute whose id is AttributeId, which starts at 16. WheelAssignmentChanged fires
 * when the fixture editor's context fixture changes or AttributeId changes, so listeners can call
 * SelectedWheelAttribute again. The constructor subscribes through the FixtureEditor setter and
 * registers with the provider. Dispose clears FixtureEditor to unsubscribe.
 */
using System;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console
{
	/// <summary>
	/// Editor for the programmer level wheel
	/// </summary>
	[MenuProvider("Programmer.Editor.Fixtures.LevelWheel")]
	public class LevelWheelEditor : EditorItem, IWheelAttributeSource
	{
		private FixtureEditor fixtureEditor;

		protected FixtureEditor FixtureEditor
		{
			get { return this.fixtureEditor; }
			// The handler is moved from the old editor to the new one, so only the current
			// editor's context changes raise wheel events.
			set
			{
				if (value != this.fixtureEditor)
				{
					if (this.fixtureEditor != null)
					{
						this.fixtureEditor.ContextFixtureChanged -= this.FixtureEditor_ContextFixtureChanged;
					}
					this.fixtureEditor = value;
					if (this.fixtureEditor != null)
					{
						this.fixtureEditor.ContextFixtureChanged += this.FixtureEditor_ContextFixtureChanged;
					}
				}
			}
		}
		#region Menu Properties

		/// <summary>
		/// Attribute id
		/// </summary>
		[MenuProperty("AttributeId", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<int> attributeId = new DistributedProperty<int>(16);

		public int AttributeId
		{
			get { return this.attributeId.Value; }
		}

		#endregion

		#region Construction and Registration

		public LevelWheelEditor(FixtureController fixtureController, FixtureEditor fixtureEditor) : base(fixtureController)
		{
			this.FixtureEditor = fixtureEditor;
			this.RegisterInterfaces();
		}

		public override void RegisterInterfaces()
		{
			this.Provider.RegisterProperty("Programmer.Editor.Fixtures.LevelWheel.Editor", this);
			this.Provider.RegisterProvider(this);
		}

		public override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Setting the editor to null goes through the setter and removes the
			// ContextFixtureChanged handler.
			this.FixtureEditor = null;
		}

		#endregion

		#region IWheelAttributeSource Members

		public event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<int>> WheelAssignmentChanged;

		public void RaiseWheelAssignmentChanged()
		{
			// The argument 0 is the index of the only wheel, the one index SelectedWheelAttribute
			// accepts.
			this.WheelAssignmentChanged?.Invoke(this, new EventArgs<int>(0));
		}

		private void FixtureEditor_ContextFixtureChanged(object sender, EventArgs e)
		{
			this.RaiseWheelAssignmentChanged();
		}

		[MenuPropertyChanged("AttributeId", null)]
		private void AttributeId_Changed(object sender, ActionParameterChangedEventArgs e)
		{
			this.RaiseWheelAssignmentChanged();
		}

		public IAttribute SelectedWheelAttribute(int wheelIndex)
		{
			// Only index 0 is valid; any other index throws.
			if (wheelIndex != 0)
				throw new ArgumentOutOfRangeException(nameof(wheelIndex), wheelIndex, "Only one level wheel is defined.");

			FixtureHandle fixture = this.FixtureEditor?.ContextFixture;
			FixtureControlStateInfo controlState = null;

			// The result is null when there is no context fixture, no Info, or no control map
			// entry for AttributeId. The "!= true" test also covers the null produced when Info is
			// null.
			if (fixture == null || fixture.Info?.ControlMap.TryGetValue(this.AttributeId, out controlState) != true)
			{
				return null;
			}

			return this.FixtureEditor.GetFilledFixtureAttribute(fixture, controlState);
		}

		#endregion
	}
}
