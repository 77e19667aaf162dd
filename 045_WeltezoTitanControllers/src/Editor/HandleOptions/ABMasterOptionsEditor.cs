/*
 * Exposes the fader action of AB master handles as a menu option, with AutoCommitAndInvert as its
 * default. It reuses the base editor's selection filtering but subscribes to no state updates. Its
 * constructor stores the masters controller and registers the provider, which gathers every
 * property whose id starts with the provider name.
 */
using System;

using Weltezo.General.Utilities;

using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
	[MenuProvider(ProviderName)]
	public class ABMasterOptionsEditor : BaseOptionsEditor<ABMasterHandle, MastersStateInfo>
	{
		/// <summary>
		/// Built as the provider name plus the FaderAction property name, the same pattern the base
		/// class uses when it removes Name + ".ContextHandle".
		/// </summary>
		public static readonly string ABMasterFadeActionId = "HandleOptions.Masters.AB.FaderAction";
		private const string ProviderName = "HandleOptions.Masters.AB";

		protected MastersController Masters { get; set; }
		protected override string Name => ProviderName;

		public ABMasterOptionsEditor(MastersController mastersController, Handles.HandleController handleController) : base(handleController)
		{
			Masters = mastersController;
			RegisterInterfaces();
		}

		/// <summary>
		/// These three overrides are empty, so state changes never trigger a refilter here. Options
		/// change only when FilterOptionsForSelection is called directly.
		/// </summary>
		protected override void AttachUpdateEvents()
		{ }

		protected override void DetachUpdateEvents()
		{ }

		protected override void Info_Updated(object sender, EventArgs e)
		{ }

		protected override void FillFilteredHandles()
		{
			FilteredHandles = GetHandlesOfType<ABMasterHandle>(AllSelectedHandles);
		}

		/// <summary>
		/// Whether filtering copies a value into this option depends on a HandleOptionLink
		/// attribute on MastersStateInfo carrying this option's id.
		/// </summary>
		[MenuProperty("FaderAction")]
		readonly DistributedProperty<ABMasterFaderOptions> faderActionProperty = new DistributedProperty<ABMasterFaderOptions>(ABMasterFaderOptions.AutoCommitAndInvert) { DisplayName = "Fader Action" };
		public ABMasterFaderOptions FaderAction
		{
			get => faderActionProperty.Value;
			set => faderActionProperty.Value = value;
		}
	}
}
