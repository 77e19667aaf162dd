/*
 * Emulates a handle service in memory, keeping one HandleSet per show-section id in a dictionary
 * that every IHandles, IShowSections and notification entry point shares. GetShowSection creates a
 * section the first time its id is used, so most reads and writes never fail for an unknown id.
 * DoesShowSectionExist is the only check that does not create one. Load fills sections from
 * "showSection" XML children, Reset empties the dictionary, and each HandleSet is given this
 * manager as its EventDelegate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Clients;
using System.Xml.XPath;

namespace Weltezo.TitanEmulator
{
	internal class HandlesManager : IManager, IHandles, Weltezo.Acw.Titan.IShowSections, IHandlesNotifications, IHandlesNotificationsEvents
	{
		/// <summary>
		/// Keyed by show-section id. Entries are added only by GetShowSection or CopyShowSection
		/// and removed only by Reset, which clears them all.
		/// </summary>
		Dictionary<string, HandleSet> showSections = new Dictionary<string,HandleSet>();

		#region Implementation of IManager
		public void Reset()
		{
			showSections.Clear();
		}

		/// <summary>
		/// Adds to the sections that already exist rather than replacing them, so a fresh load
		/// needs Reset first. A null node loads nothing.
		/// </summary>
		public void Load(XPathNavigator node)
		{
			if(node != null)
			{
				foreach(XPathNavigator child in node.Select("showSection"))
				{
					var idAttribute = child.SelectSingleNode("@sectionId");
					// When two children share a sectionId, the section is reused, so the second
					// child's handles load into the same set.
					var showSet = GetShowSection(idAttribute.Value);
					showSet.Load(child);
				}
			}
		}

		public string XmlNodeName { get { return "handles"; } }
		#endregion

		#region Implementation of IHandles
		public bool CreateShowSection(AcwTransactionToken token, string showSectionId)
		{
			// The hub's CommunicationDelay runs before any state is touched. GetShowSection calls
			// it again, so this path runs it twice.
			EmulatorHub.CommunicationDelay();

			// Asking for a section that already exists returns the existing set unchanged, so the
			// call always reports true.
			GetShowSection(showSectionId);
			return true;
		}

		public bool CopyShowSection(AcwTransactionToken token, string sourceShowSectionId, string newShowSectionId, AcwClientId client)
		{
			EmulatorHub.CommunicationDelay();

			// A missing source is created empty here, so copying from an unknown id gives an empty
			// destination.
			HandleSet source = GetShowSection(sourceShowSectionId);
			HandleSet destination;
			// If the destination already exists, nothing is copied and its handles stay as they
			// were. The result is true either way.
			if(!showSections.TryGetValue(newShowSectionId, out destination))
			{
				destination = new HandleSet() { SectionId = newShowSectionId, EventDelegate = this};
				// Each source handle is claimed in the new set on behalf of the given client, and
				// the bool each claim returns is ignored.
				foreach(var handle in source.AllHandles)
					destination.TryClaimHandle(handle, client);
				// The set is added only after it is filled, so the dictionary never holds a
				// half-copied destination.
				showSections.Add(newShowSectionId, destination);
			}

			return true;
		}

		public bool DoesShowSectionExist(string showSectionId)
		{
			EmulatorHub.CommunicationDelay();

			// This is the only lookup that does not create the section as a side effect.
			return showSections.ContainsKey(showSectionId);
		}

		public List<AcwHandle> GetShowSectionHandles(string showSectionId)
		{
			EmulatorHub.CommunicationDelay();

			// An unknown id first creates an empty section, so the result comes from that new
			// set's AllHandles.
			return GetShowSection(showSectionId).AllHandles;
		}

		public IEnumerable<AcwHandle> GetShowSectionHandlesFromShow(string showName, string showSectionId)
		{
			EmulatorHub.CommunicationDelay();

			// showName is not used, so the result matches GetShowSectionHandles for the same
			// section.
			return GetShowSection(showSectionId).AllHandles;
		}

		public bool SubscribeToShowSection(string showSectionId, AcwClientId clientId)
		{
			EmulatorHub.CommunicationDelay();

			// Records no subscription and always reports success.
			return true;
		}

		public bool TryClaimHandle(AcwTransactionToken token, AcwHandle handle, string showSectionId, AcwClientId clientId)
		{
			EmulatorHub.CommunicationDelay();

			HandleSet set = GetShowSection(showSectionId);
			return set.TryClaimHandle(handle, clientId);
		}

		/// <summary>
		/// Get-or-create: on a miss it adds a new HandleSet tagged with the id and wired to this
		/// manager. Later calls with the same id then get the same instance.
		/// </summary>
		private HandleSet GetShowSection(string showSectionId)
		{
			EmulatorHub.CommunicationDelay();

			HandleSet set;
			if(!showSections.TryGetValue(showSectionId, out set))
			{
				set = new HandleSet(){SectionId = showSectionId, EventDelegate = this };
				showSections.Add(showSectionId, set);
			}
			return set;
		}

		public bool TryMoveHandle(AcwTransactionToken token, AcwHandleLocation fromLocation, AcwHandleLocation toLocation, string showSectionId, AcwClientId clientId, bool swapIfRequired)
		{
			EmulatorHub.CommunicationDelay();

			throw new NotImplementedException();
		}

		public bool TryReleaseHandle(AcwTransactionToken token, AcwHandleLocation location, string showSectionId, AcwClientId clientId, bool delete)
		{
			EmulatorHub.CommunicationDelay();

			throw new NotImplementedException();
		}

		public void SetPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwHandleLocation location, string propertyKey, string propertyValue)
		{
			throw new NotImplementedException();
		}

		public void ConnectToMaster()
		{
			throw new NotImplementedException();
		}

		public void RegisterForBackupUpdates()
		{
			throw new NotImplementedException();
		}
		#endregion

		#region Implementation of IHandlesNotifications
        public void ChangePage(string Group, int Index, string showSectionId, AcwClientId clientId)
        {
            // Goes straight to the set without the CommunicationDelay call that most IHandles
            // methods make first.
            HandleSet set = GetShowSection(showSectionId);
            set.ChangePage(Group, Index, clientId);
        }

		public void UnsubscribeToShowSection(string showSectionId, AcwClientId clientId)
		{
			throw new NotImplementedException();
		}
		#endregion

		#region Implementation of IHandlesNotificationsEvents
		/// <summary>
		/// These are backing delegates for the explicit add/remove accessors. OnHandleClaimed and
		/// OnHandleReleased read handleClaimed and handleReleased directly to raise those events.
		/// </summary>
		EventHandler<HandleClaimedEventArgs> handleClaimed;
		public event EventHandler<HandleClaimedEventArgs> HandleClaimed
		{
			add{handleClaimed += value;}
			remove{handleClaimed -= value;}
		}

		EventHandler<HandlesMovedEventArgs> handlesMoved;
		public event EventHandler<HandlesMovedEventArgs> HandlesMoved
		{
			add{handlesMoved += value;}
			remove{handlesMoved -= value;}
		}

		EventHandler<HandleReleasedEventArgs> handleReleased;
		public event EventHandler<HandleReleasedEventArgs> HandleReleased
		{
			add{handleReleased += value;}
			remove{handleReleased -= value;}
		}

		EventHandler handlesReset;
		public event EventHandler HandlesReset
		{
			add{handlesReset += value;}
			remove{handlesReset -= value;}
		}

		EventHandler<PageIndexChangedEventArgs> pageIndexChanged;
		public event EventHandler<PageIndexChangedEventArgs> PageIndexChanged
		{
			add{pageIndexChanged += value;}
			remove{pageIndexChanged -= value;}
		}

		EventHandler<PageLegendChangedEventArgs> pageLegendChanged;
		public event EventHandler<PageLegendChangedEventArgs> PageLegendChanged
		{
			add{pageLegendChanged += value;}
			remove{pageLegendChanged -= value;}
		}

		public Task OnHandleClaimed(AcwHandle handle, String showSection, AcwClientId clientId)
		{
			// The delegate is copied to a local before the null check. A handler removed on
			// another thread between the check and the call therefore cannot cause a null
			// invocation.
			EventHandler<HandleClaimedEventArgs> e = handleClaimed;
			if(e != null)
			{
				e(this, new HandleClaimedEventArgs(){
					Handle = handle,
					ShowSection = showSection,
					ClientId = clientId
				});
			}
			// Handlers have already run synchronously by this point, so the returned task is
			// always completed.
			return Task.CompletedTask;
		}

		public Task OnHandleReleased(AcwHandle handle, String showSection, AcwClientId clientId, bool deleted)
		{
			// Uses the same local-copy pattern as OnHandleClaimed, and the deleted flag is passed
			// through as Deleted.
			EventHandler<HandleReleasedEventArgs> e =  handleReleased;
			if(e != null)
			{
				e(this, new HandleReleasedEventArgs(){
		    		Handle = handle,
		    		ShowSection = showSection,
		    		ClientId = clientId,
		    		Deleted = deleted
				});
			}
			return Task.CompletedTask;
		}

		public void OnHandlesMoved(AcwHandleLocation source, AcwHandleLocation destination, bool isSwap, String showSection, AcwClientId clientId)
		{
			throw new NotImplementedException();
		}

		public void OnHandlesReset()
		{
			throw new NotImplementedException();
		}

		public void OnPropertyChanged(AcwHandleLocation location, String propertyId, String newValue, String showSection, AcwClientId clientId)
		{
			throw new NotImplementedException();
		}

		EventHandler<PropertyChangedEventArgs> propertyChanged;
		public event EventHandler<PropertyChangedEventArgs> PropertyChanged
		{
			add{propertyChanged += value;}
    		remove{propertyChanged -= value;}
		}
		#endregion

		#region Implementation of IShowSections
		public void SetHandleWorldLegend(AcwTransactionToken token, string sectionId, string legend)
		{
            EmulatorHub.CommunicationDelay();

            HandleSet set = GetShowSection(sectionId);
            // The legend lives on the HandleSet, so it is lost when Reset clears the dictionary.
            set.Legend = legend;
		}

		public string GetHandleWorldLegend(string sectionId)
		{
            // Reading the legend of an unknown section creates that section and returns whatever a
            // new HandleSet holds.
            HandleSet set = GetShowSection(sectionId);
            return set.Legend;
		}

		public List<string> GetShowSectionIds()
		{
			throw new NotImplementedException();
		}

		public void OnHandleWorldPropertyChanged(string propertyId, string newValue, string showSection)
		{
			throw new NotImplementedException();
		}

		EventHandler<HandleWorldPropertyChangedEventArgs> handleWorldPropertyChanged;
		public event EventHandler<HandleWorldPropertyChangedEventArgs> HandleWorldPropertyChanged
		{
			add{handleWorldPropertyChanged += value;}
    		remove{handleWorldPropertyChanged -= value;}
		}

		public void OnHandleWorldDeleted(string showSection)
		{
			throw new NotImplementedException();
		}

		EventHandler<HandleWorldDeletedEventArgs> handleWorldDeleted;
		public event EventHandler<HandleWorldDeletedEventArgs> HandleWorldDeleted
		{
			add{handleWorldDeleted += value;}
    		remove{handleWorldDeleted -= value;}
		}

		public void CopyHandleWorld(AcwTransactionToken token, string sourceSectionId, string destinationSectionId)
		{
		}

		public void SetPageIndex(string group, int index, string showSectionId, AcwClientId clientId, bool setShared)
		{
			// setShared is dropped, and the change goes through ChangePage for the given client.
			ChangePage(group, index, showSectionId, clientId);
		}

		public void SetPageLegend(AcwTransactionToken token, string group, int index, string legend, string showSectionId, AcwClientId clientId)
		{
			throw new NotImplementedException();
		}

		public bool DeleteHandleWorld(AcwTransactionToken token, string showSection)
		{
		    return true;
		}

		public List<AcwHandleGroupInformation> GetGroupInformation(string showSectionId, AcwClientId clientId, bool getShared)
		{
			EmulatorHub.CommunicationDelay();

			// A new empty list is built on each call, so changes a caller makes never show up in
			// later results.
			return new List<AcwHandleGroupInformation>();
		}

		public void OnPageIndexChanged(string group, int index, string showSection, AcwClientId clientId, bool shared)
		{
			throw new NotImplementedException();
		}

		public void OnPageLegendChanged(string group, int index, string legend, string showSection, AcwClientId clientId)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
