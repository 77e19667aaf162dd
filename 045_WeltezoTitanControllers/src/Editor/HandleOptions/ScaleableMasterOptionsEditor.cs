/*
 * Provides the menu scale option for scaleable masters other than the board master. When a
 * non-owner changes the scale, a queued action writes the new scale to each filtered master. It
 * then either resets the fader level, if the master's level exceeds the new scale, or raises the
 * master's update notifications. The Scale setter writes with owner credentials, so setting it
 * from code does not start that action.
 */
using System.Linq;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
	[MenuProvider("HandleOptions.Masters.Scaleable")]
	public class ScaleableMasterOptionsEditor : BaseOptionsEditor<ScaleableMasterHandle, MastersStateInfo>
	{
		private const string ProviderName = "HandleOptions.Masters.Scaleable";

		protected MastersController Masters { get; set; }

		protected override string Name
		{
			get { return ProviderName; }
		}

		public ScaleableMasterOptionsEditor(MastersController mastersController, HandleController handleController)
			: base(handleController)
		{
			Masters = mastersController;
			RegisterInterfaces();
		}

		public const string ScalePropertyId = "HandleOptions.Masters.Scaleable.Scale";
		[MenuProperty("Scale", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<MasterScale> scaleProperty = new MenuProperty<MasterScale>(MasterScale.One)
		{
			DisplayName = "Scale",
			ConvertCallback =
			(v) =>
			{
				// Menu values may arrive as float; they are truncated to int before the enum cast,
				// so 2.7f becomes (MasterScale)2.
				if (v is float)
				{
					var fv = (float)v;
					return (MasterScale)(int)fv;
				}
				return (MasterScale)v;
			}
		};

		protected override void FillFilteredHandles()
		{
			FilteredHandles = GetHandlesOfType<ScaleableMasterHandle>(AllSelectedHandles).Where(h => h.Master.Type != Acw.Titan.AcwMasterType.BoardMaster);
		}

		/// <summary>
		/// Gets or sets the value of master scale
		/// </summary>
		public MasterScale Scale
		{
			get { return scaleProperty.Value; }
			set { scaleProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}
		[MenuPropertyChanged("Scale", "Set Master Scale")]
		protected void Scale_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				QueueAction(token =>
				{
					// The enum's numeric value becomes the float scale written to each master and
					// compared with its level.
					var newScale = (float)Scale;
					foreach (var info in FilteredItems)
					{
						Masters.TitanMasters.SetIntensityMasterPropertyValue(token, info.MasterId, new TitanProperty<IntensityMasterProperties>(IntensityMasterProperties.Scale, newScale));
						// A level above the new scale is reset through an absolute level adjust of
						// 1; otherwise listeners are only notified of the change.
						if (info.Level > newScale)
						{
							Masters.SetMasterFaderLevel(new Acw.Titan.AcwMaster(info.Type, info.Index), Menus.Maths.LevelAdjust.Absolute(1, true));
						}
						else
						{
							info.OnUpdated();
							info.OnFaderUpdated(AcwClientId.Empty);
						}
					}
					// Cleared after the loop because every filtered master now shares the one
					// scale.
					scaleProperty.MixedValues = false;
				});
			}
		}
	}
}
