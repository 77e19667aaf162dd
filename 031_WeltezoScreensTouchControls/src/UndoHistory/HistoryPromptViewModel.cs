/*
 * Extends the mini history with a user name, key profile, header flag and an owned
 * PromptViewModel. SyncProperties lets the base apply its keys first, then reads "Username",
 * "KeyProfile", "ShowHeader" and "HistoryLines" when present. It then passes the same dictionary
 * on to the prompt. Keys that are absent leave the current values unchanged.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.Menu;


namespace Weltezo.Screens.Touch.Controls.UndoHistory
{
	class HistoryPromptViewModel : MiniHistoryViewModel
	{
		private string userName;
		private string keyProfile;
		private bool showHeader;
		private PromptViewModel promptModel = new PromptViewModel();

		public HistoryPromptViewModel()
		{
			
		}

		public string UserName
		{
			get { return this.userName; }
			set
			{
				if (this.userName != value)
				{
					this.userName = value;
					this.OnPropertyChanged("UserName");
				}
			}
		}

		public string KeyProfile
		{
			get { return this.keyProfile; }
			set
			{
				if (this.keyProfile != value)
				{
					this.keyProfile = value;
					this.OnPropertyChanged("KeyProfile");
				}
			}
		}

		public bool ShowHeader
		{
			get { return this.showHeader; }
			set
			{
				if (this.showHeader != value)
				{
					this.showHeader = value;
					this.OnPropertyChanged("ShowHeader");
				}
			}
		}

		public PromptViewModel PromptViewModel
		{
			get { return this.promptModel; }
			set
			{
				if (this.promptModel != value)
				{
					this.promptModel = value;
					this.OnPropertyChanged("PromptViewModel");
				}
			}
		}

		protected override void OnDispose()
		{
			// Clearing the reference after disposal makes a repeated dispose skip the prompt; the
			// prompt goes before the base.
			if (this.PromptViewModel != null)
			{
				this.PromptViewModel.Dispose();
				this.PromptViewModel = null;
			}

			base.OnDispose();
		}

		public override void SyncProperties(ActionParameterDictionary Properties)
		{
			base.SyncProperties(Properties);

			ActionParameter param;
			if (Properties.TryGetValue("Username", out param))
			{
				// Values are cast directly, so each key's value must be of the matching type or
				// the cast throws.
				this.UserName = (string)param.Value;
			}
			if (Properties.TryGetValue("KeyProfile", out param))
			{
				this.KeyProfile = (string)param.Value;
			}
			if (Properties.TryGetValue("ShowHeader", out param))
			{
				this.ShowHeader = (bool)param.Value;
			}
			if (Properties.TryGetValue("HistoryLines", out param))
			{
				// Replaces the default of 3 set by MiniHistoryViewModel.
				this.MaxNumberOfEntries = (int)param.Value;
			}

			// The prompt receives the whole dictionary, not only the keys read above.
			this.PromptViewModel.SyncProperties(Properties);

		}
	}
}
