/*
 * Base for editors that show menu options for the selected handles of one handle type, with some
 * options linked to properties of the handles' state info. RegisterInterfaces collects this
 * provider's properties and maps each linked option id to its TInfo property.
 * FilterOptionsForSelection narrows the selection to THandle and fills options from the first
 * match. It then sets visibility and records which linked options differ across the selection. A
 * deferred task later marks those options as mixed. State updates on the filtered items queue
 * another filtering pass on updateQueue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;

using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Threading;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;

using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
	public abstract class BaseOptionsEditor<THandle, TInfo> : EditorItem, IOptionsEditor
		where THandle : Handle
		where TInfo : StateInfo
	{
		/// <summary>
		/// Passed to UniqueInvoke as the key that every queued refilter request shares.
		/// </summary>
		protected const int AsyncUpdateId = 0;

		[MenuProperty("ContextHandle")]
		readonly protected MenuProperty<THandle> contextHandleProperty = new MenuProperty<THandle>(default(THandle));

		protected InvokeQueue updateQueue = new InvokeQueue();
		protected List<MenuProperty> Options;
		protected Dictionary<string, PropertyInfo> linkedItemProperties;

		protected abstract string Name { get; }

		protected List<Handle> AllSelectedHandles;
		protected IEnumerable<THandle> FilteredHandles;
		protected List<TInfo> FilteredItems;
		protected abstract void FillFilteredHandles();

		protected HandleController Handles { get; set; }

		protected IEnumerable<MenuProperty> LinkedOptions
			=> Options.Where(o => linkedItemProperties.ContainsKey(o.Id));

		protected IEnumerable<MenuProperty> UnlinkedOptions
			=> Options.Where(o => !linkedItemProperties.ContainsKey(o.Id));

		public THandle ContextHandle
		{
			get => contextHandleProperty.Value;
			set => contextHandleProperty.Value = value;
		}

		[MenuPropertyChanged("ContextHandle")]
		protected void ContextHandle_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// The cast to Handle reads the base Info. A null handle gives a null ContextInfo, and
			// so does an Info that is not a TInfo, through the as cast.
			ContextInfo = (((Handle)ContextHandle)?.Info) as TInfo;
		}

		protected virtual TInfo ContextInfo { get; set; }

		/// <summary>
		/// Guards propertiesInValueClash between the filtering pass that rebuilds it and the
		/// deferred SetExtraFlags that reads it.
		/// </summary>
		private readonly object extraFlagsLock = new object();
		protected HashSet<string> propertiesInValueClash = new HashSet<string>();

		private static readonly TimeSpan SetExtraFlagsTaskDelay = TimeSpan.FromMilliseconds(100);
		private readonly DeferredTask SetExtraFlagsDeferredTask = new DeferredTask();

		public BaseOptionsEditor(HandleController handleController) : base(null)
		{
			Handles = handleController;
			// Both constructors wire the deferred task so that filtering can schedule
			// SetExtraFlags.
			SetExtraFlagsDeferredTask.Work = SetExtraFlags;
		}

		public BaseOptionsEditor(FixtureController fixtureController, HandleController handleController) : base(fixtureController)
		{
			Handles = handleController;
			SetExtraFlagsDeferredTask.Work = SetExtraFlags;
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);

			// Must follow RegisterProvider so this editor's properties are present. The filter
			// keeps only ids starting with Name, that is, this provider's own properties.
			Options = Provider.GetAllProperties()
				.Where(p => p.Id.StartsWith(Name))
				.Cast<MenuProperty>()
				.ToList();

			RemoveNonOptionProperties();

			// Maps an option id to the TInfo property whose HandleOptionLink id starts with Name.
			// Properties without such an attribute become empty placeholder tuples, which
			// Aggregate drops. If two properties link the same id, the later one wins.
			linkedItemProperties = typeof(TInfo)
				.GetProperties()
				.Select(property => {
					var linkAttribute = property
						.GetCustomAttributes(typeof(HandleOptionLinkAttribute), true)
						.OfType<HandleOptionLinkAttribute>()
						.FirstOrDefault(a => a.HandleOptionId.StartsWith(Name));

					if ( linkAttribute != null )
						return (optionId: linkAttribute.HandleOptionId, property);

					return (optionId: String.Empty, null);
				})
				.Aggregate(new Dictionary<string, PropertyInfo>(), (dictionary, tuple) => {
					if ( tuple.property != null )
						dictionary[tuple.optionId] = tuple.property;

					return dictionary;
				});
		}

		protected virtual void RemoveNonOptionProperties()
		{
			// ContextHandle is itself a menu property under this provider, but it is not an option
			// to show or fill.
			Options.RemoveAll(o => o.Id == Name + ".ContextHandle");
		}

		public override void Reset()
		{
			this.ClearOptionsFilter();
		}

		public override void InitialiseShow()
		{
			base.InitialiseShow();
		}

		public override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			updateQueue.Dispose();
			// With the queue nulled, later QueueAction and QueueFilterOptions calls do nothing,
			// through their ?. guards.
			updateQueue = null;
		}

		protected void QueueAction(Action<AcwTransactionToken> action)
		{
			// The token is created on the calling thread when the action is queued. The action
			// receives it later, when the queue runs it.
			var token = Handles.Session.CreateScriptToken();
			QueueAction(() => action(token));
		}

		protected void QueueAction(Action action)
		{
			updateQueue?.Invoke(action);
		}

		protected IEnumerable<T> GetHandlesOfType<T>(IEnumerable<Handle> selectedHandles) where T : Handle
		{
			return selectedHandles.OfType<T>();
		}

		protected void FillFilteredItems()
		{
			// Handles whose Info is null or not a TInfo are skipped, so FilteredItems can be
			// shorter than FilteredHandles.
			FilteredItems = FilteredHandles.SelectNotNull(h => h.Info as TInfo).ToList();
		}

		protected virtual void AttachUpdateEvents()
		{
			if ( FilteredItems != null )
				foreach ( StateInfo stateInfo in FilteredItems )
					stateInfo.Updated += Info_Updated;
		}

		protected virtual void DetachUpdateEvents()
		{
			if ( FilteredItems != null )
				foreach ( StateInfo stateInfo in FilteredItems )
					stateInfo.Updated -= Info_Updated;
		}

		protected virtual void Info_Updated(object sender, EventArgs e)
		{
			QueueFilterOptions();
		}

		protected virtual void QueueFilterOptions()
		{
			// Repeated updates are queued under one id. After refiltering, the action sleeps 50
			// ms, holding up whatever runs it.
			updateQueue?.UniqueInvoke(AsyncUpdateId, new Action(() =>
			{
				FilterOptionsForSelection(AllSelectedHandles, true);
				Thread.Sleep(50);
			}));
		}

		public void FilterOptionsForSelection(List<Handle> selectedHandles)
		{
			FilterOptionsForSelection(selectedHandles, true);
		}

		protected void FilterOptionsForSelection(List<Handle> selectedHandles, bool fill)
		{
			// Detaching must happen before FilteredItems is replaced; otherwise the old items
			// would keep calling Info_Updated.
			this.DetachUpdateEvents();

			this.AllSelectedHandles = selectedHandles;

			this.FillFilteredHandles();
			this.FillFilteredItems();

			// The first filtered handle becomes the context handle, and its values fill the
			// options.
			THandle fillHandle = FilteredHandles.FirstOrDefault();

			if ( fillHandle != null )
			{
				if ( fill ) FillOptions(fillHandle);

				// The count of items with a TInfo is compared with all selected handles. Example:
				// 3 selected with 3 items gives Visible; 3 selected with 2 items gives AsDefault.
				var visibilityMode = ( FilteredItems.Count == selectedHandles.Count ? VisibilityMode.Visible : VisibilityMode.AsDefault );

				foreach ( MenuProperty property in this.Options )
					property.Visible = visibilityMode;

				lock ( extraFlagsLock )
				{
					this.propertiesInValueClash.Clear();

					foreach ( TInfo optionHandle in FilteredItems )
					{
						foreach ( MenuProperty property in this.LinkedOptions )
						{
							PropertyInfo linkedProperty = linkedItemProperties[property.Id];
							// Each item's linked value is compared with the context item's, or
							// with null when there is no ContextInfo. Example: 50 on the context
							// and 70 on another item adds the id.
							if ( !object.Equals(linkedProperty.GetValue(optionHandle), ContextInfo != null ? linkedProperty.GetValue(ContextInfo) : null) )
								this.propertiesInValueClash.Add(property.Id);
						}
					}

					// Called while holding the lock, so an override can also change
					// propertiesInValueClash under it.
					FilterUnlinkedOptions();
				}

				// The mixed flags are applied 100 ms later by SetExtraFlags rather than here.
				SetExtraFlagsDeferredTask.RunDefered(SetExtraFlagsTaskDelay);
			}
			else
			{
				// No matching handle: the context is cleared and every option is hidden.
				ContextHandle = default(THandle);

				foreach ( MenuProperty property in Options )
					property.Visible = VisibilityMode.Hidden;
			}

			PostFilterOptions();
			// Subscribes to the newly built FilteredItems.
			this.AttachUpdateEvents();
		}

		public virtual void PostFilterOptions()
		{
		}

		public virtual void FilterUnlinkedOptions()
		{ }

		/// <summary>
		/// Currently this is supposed to display mixed text segments over
		/// selection pads that are for properties that have multiple different values.
		/// </summary>
		private void SetExtraFlags()
		{
			lock ( extraFlagsLock )
			{
				// Every option is set, so options not in the clash set have their mixed flag
				// cleared.
				foreach ( MenuProperty property in this.Options )
					property.MixedValues = this.propertiesInValueClash.Contains(property.Id);
			}
		}

		/// <summary>
		/// Undoes filtering: stops update events, empties the items, and shows every option without
		/// mixed flags. Reset calls this.
		/// </summary>
		public virtual void ClearOptionsFilter()
		{
			this.DetachUpdateEvents();

			this.FilteredItems?.Clear();

			if ( Options != null )
			{
				foreach ( MenuProperty property in this.Options )
				{
					property.Visible = VisibilityMode.Visible;
					property.MixedValues = false;
				}
			}
		}

		protected void FillOptions(THandle handle)
		{
			// The ContextInfo check below relies on ContextHandle_ValueChanged, the handler bound
			// to this property, having updated it.
			this.ContextHandle = handle;

			if ( ContextInfo != null )
			{
				foreach ( var option in LinkedOptions )
					option.SetValue(linkedItemProperties[option.Id].GetValue(ContextInfo), Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner, false);

				FillUnlinkedOptions();
			}

			else
			{
				// With no state info, every option goes back to its reset value.
				foreach ( MenuProperty property in this.Options )
					property.Reset(Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
			}
		}

		protected virtual void FillUnlinkedOptions()
		{ }

		[MenuAction("GetSelection")]
		public IEnumerable<Handle> GetSelection()
		{
			// Returns the handles from the last filtering pass. This is null before any pass has
			// run.
			return FilteredHandles;
		}

	}
}
