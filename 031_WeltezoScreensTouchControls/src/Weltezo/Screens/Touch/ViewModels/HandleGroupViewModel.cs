using Weltezo.Acw;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.Controls;
using Weltezo.Shell;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// This class handles the interaction between a view that displays a <see cref="HandleGroup"/> and an underlying group itself.
    /// </summary>
    public class HandleGroupViewModel : ViewModelBase
    {
        private HandleGroup handleGroup;
        private ProfileController keyProfileController;
        private AutoGrowCollection<HandleViewModel> wrapperSource;
        private int visibleElements;
        /// <summary>
        /// -1 means no upper limit. Any negative value turns off the clamp in VisibleItems and
        /// IsValidHandleIndex.
        /// </summary>
        private int handleMaxCount = -1;
        private int handleStartIndex;
        private HandleHaloView showHalo;
        private bool showDmxAddress = true;
        private bool timeCodeDisplayMode;
        private ObservableCollection<HandlePageViewModel> pages = new ObservableCollection<HandlePageViewModel>();
        private int startPage;
        private int pageCount;
        private ObservableCollection<HandlePageBankViewModel> banks = new ObservableCollection<HandlePageBankViewModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="HandleGroupViewModel"/> class.
        /// </summary>
        public HandleGroupViewModel()
        {
            this.ItemList = new AutoGrowCollection<HandleViewModel>();
            // CreateEmptyWrapper becomes the factory for ItemList. Its placeholders reference
            // CurrentHandleGroup as it is when they are made, which may still be null.
            this.ItemList.SetObjectFactory = new AutoGrowCollection<HandleViewModel>.DefaultObjectFactoryMethod(CreateEmptyWrapper);
        }

        /// <summary>
        /// Creates a new empty <see cref="HandleViewModel"/> based on a <see cref="Handle"/> at the given index.
        /// </summary>
        /// <param name="index">The index to create the handle wrapper at. This is a handle index used to reference the <see cref="Handle"/>.</param>
        /// <returns>An emoty <see cref="HandleViewModel"/>.</returns>
        protected HandleViewModel CreateEmptyWrapper(int index)
        {
            // The placeholder wraps a HandleReference to the slot rather than a real handle.
            // UpdateIndex recognises this and keeps the placeholder while the slot stays empty.
            return new HandleViewModel(){Handle = new HandleReference(this.CurrentHandleGroup, index) };
        }

        /// <summary>
        /// Gets or sets the <see cref="HandleGroup"/> that is the current target.
        /// </summary>
        public HandleGroup CurrentHandleGroup
        {
            get
            {
                return this.handleGroup;
            }
            set
            {
                if (this.handleGroup != value)
                {
                    this.handleGroup = value;
                    this.OnPropertyChanged("CurrentHandleGroup");
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ProfileController"/> that is used to format generics by key. The key profile is passed to any contained <see cref="HandleViewModel" />s.
        /// </summary>
        public ProfileController KeyProfileController
        {
            get
            {
                return this.keyProfileController;
            }
            set
            {
                if (this.keyProfileController != value)
                {
                    this.keyProfileController = value;

                    // Only items already in the list are updated here. View models built later by
                    // CreateViewModel pick the profile up there.
                    foreach(var handle in this.ItemList)
                    {
                        handle.KeyProfileController = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently visible list of <see cref="HandleViewModel"/>s.
        /// </summary>
        public AutoGrowCollection<HandleViewModel> ItemList
        {
            get
            {
                return this.wrapperSource;
            }
            set
            {
                if (this.wrapperSource != value)
                {
                    this.wrapperSource = value;
                    this.OnPropertyChanged("ItemList");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the number of <see cref="HandleViewModel"/>s that can be displayed.
        /// </summary>
        public int VisibleItems
        {
            get
            {
                return this.visibleElements;
            }
            set
            {
                if (this.visibleElements != value)
                {
                    // Can't exceed any preset maximum
                    value = this.HandleMaxCount < 0 ? value : Math.Min(value, this.HandleMaxCount);

                    // The old count is passed before the field is overwritten, so ResizeList knows
                    // which slots to add or remove.
                    this.ResizeList(this.visibleElements, value);
                    this.visibleElements = value;
                    this.OnPropertyChanged("VisibleItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets an upper limit on the number of handles displayed.
        /// </summary>
        public int HandleMaxCount
        {
            get
            {
                return this.handleMaxCount;
            }
            set
            {
                if (this.handleMaxCount != value)
                {
                    this.handleMaxCount = value;

                    // If there's a max count then it might need visible items to be re-specific
                    this.VisibleItems = this.HandleMaxCount < 0 ? this.VisibleItems : Math.Min(this.VisibleItems, this.HandleMaxCount);

                    this.OnPropertyChanged("HandleMaxCount");
                }
            }
        }

        /// <summary>
        /// Indicates whether the given handle index is a valid handle for this group.
        /// Checks against the start index and max count.
        /// </summary>
        /// <param name="handleIndex">The index to check.</param>
        /// <returns>True if the index is valid for this group.</returns>
        public virtual bool IsValidHandleIndex(int handleIndex)
        {
            // The index is made relative to the first displayed handle. For example, with a start
            // of 8 and a maximum of 4, handle indices 8 to 11 are valid.
            handleIndex -= this.HandleStartIndex;
            return handleIndex >= 0 &&(HandleMaxCount < 0 || handleIndex < HandleMaxCount); 
        }

        /// <summary>
        /// Gets or sets the index of the first <see cref="Handle"/> displayed by this <see cref="HandleGroup"/>.
        /// </summary>
        /// <remarks>
        /// This value is zero indexed and represents the index in the underlying <see cref="HandleGroup"/> associated with this view model.
        /// </remarks>
        public int HandleStartIndex
        {
            get
            {
                return this.handleStartIndex;
            }
            set
            {
                if (this.handleStartIndex != value)
                {
                    this.handleStartIndex = value;
                    // Every visible slot is rebuilt for the new offset before listeners hear of
                    // the change.
                    this.UpdateAll();
                    this.OnPropertyChanged("HandleStartIndex");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the DMX address should be shown in a <see cref="FixtureHandleViewModel"/> for this group.
        /// </summary>
        public bool ShowDmxAddress
        {
            get
            {
                return this.showDmxAddress;
            }
            set
            {
                if (this.showDmxAddress != value)
                {
                    this.showDmxAddress = value;

                    // Only fixture items carry this option. CreateViewModel copies it into new
                    // ones.
                    foreach (var item in this.ItemList)
                    {
                        if (item is FixtureHandleViewModel handleViewModel)
                        {
                            handleViewModel.ShowDmxAddress = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="HandleHaloView"/> that handles should use and respond to being displayed.
        /// </summary>
        /// <remarks>
        /// Depending on this value additional view options will be available for display such as flypanel or colorwheel setup.
        /// </remarks>
        public HandleHaloView ShowHalo
        {
            get
            {
                return this.showHalo;
            }
            set
            {
                if (this.showHalo != value)
                {
                    this.showHalo = value;

                    foreach (var item in this.ItemList)
                    {
                        item.ShowHalo = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether time code is used as the display mode for <see cref="PlaybackHandleViewModel"/>s for this group.
        /// </summary>
        public bool TimeCodeDisplayMode
        {
            get
            {
                return this.timeCodeDisplayMode;
            }
            set
            {
                if (this.timeCodeDisplayMode != value)
                {
                    this.timeCodeDisplayMode = value;

                    foreach (var item in this.ItemList)
                    {
                        if (item is PlaybackHandleViewModel handleViewModel)
                        {
                            handleViewModel.TimeCodeDisplayMode = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Growing fills slots oldCount to newCount - 1 through UpdateIndex. Shrinking removes
        /// items from the end and disposes each one. A new count of zero or less changes nothing.
        /// </summary>
        private void ResizeList(int oldCount, int newCount)
        {
            if (newCount > 0)
            {
                if (newCount > oldCount)
                {
                    for (int i = oldCount; i < newCount; i++)
                    {
                        this.UpdateIndex(i);
                    }
                }
                else
                {
                    if (this.ItemList != null)
                    {
                        // Walking backwards keeps the remaining indices valid while items are
                        // removed.
                        for (int i = oldCount - 1; i >= newCount; i--)
                        {
                            if (i < this.ItemList.Count)
                            {
                                var item = this.ItemList[i];
                                this.ItemList.RemoveAt(i);
                                if (item != null) item.Dispose();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IconController"/> that provides icon for this view model.
        /// </summary>
        public IconController IconController
        {
            get;set;
        }

        /// <summary>
        /// Updates an existing <see cref="HandleViewModel"/> already used in the list given the handle index specified.
        /// </summary>
        /// <param name="handleIndex">The handle index of the handle to update.</param>
        public void UpdateHandleIndex(int handleIndex)
        {
            // This maps a group handle index to a list slot. For example, with a start of 8,
            // handle 10 updates slot 2.
            this.UpdateIndex(handleIndex - this.HandleStartIndex);
        }

        /// <summary>
        /// Updates an existing <see cref="HandleViewModel"/> already used in the list given the index specified.
        /// </summary>
        /// <param name="index">The index to in the <see cref="ItemList"/> to update.</param>
        protected void UpdateIndex(int index)
        {
            // Indices outside the start/max window throw rather than being ignored.
            if (!this.IsValidHandleIndex(index + this.HandleStartIndex))
            {
                throw new InvalidOperationException("Tried to update a handle outside the allowed index range");
            }

            // Without a group, the slot is left as it is.
            if (this.CurrentHandleGroup != null)
            {
                int handleIndex = index + this.HandleStartIndex;

                var newHandle = this.CurrentHandleGroup.Item(handleIndex);
                Handle newShadowedHandle = null;

                // A held-over slot also gets the handle underneath it on the current page, which
                // is shown as ShadowedHandle.
                if (this.CurrentHandleGroup.IsHeldOver(this.CurrentHandleGroup.Page, handleIndex))
                {
                    newShadowedHandle = this.CurrentHandleGroup.Item(this.CurrentHandleGroup.Page, handleIndex, false);
                }

                var oldVm = this.ItemList[index];
                var newVm = oldVm;

                // The existing view model is kept when it already wraps the same handle. It is
                // also kept when the slot is still empty and it holds a reference equal to this
                // slot. In every other case it is replaced.
                if (oldVm == null
                    || oldVm.Handle == null
                    || (newHandle != oldVm.Handle && (newHandle != null || !(oldVm.Handle is HandleReference) || !HandleComparer.HandlesAreEqual(new HandleReference(this.CurrentHandleGroup, handleIndex), oldVm.Handle)))) 
                {
                    // An empty slot gets a placeholder reference instead of null.
                    if (newHandle == null)
                    {
                        newVm = this.CreateEmptyWrapper(handleIndex);
                    }
                    else
                    {
                        newVm = this.CreateViewModel(newHandle);
                    }

                    this.ItemList[index] = newVm;
                }

                // The shadow is rebuilt when it is missing or points at a different handle.
                // CreateViewModel returns null for a null handle, so a slot without a holdover
                // ends up with no shadow.
                if (oldVm == null 
                    || oldVm.ShadowedHandle == null
                    || newShadowedHandle != oldVm.ShadowedHandle.Handle)
                {
                    if (newVm != null)
                    {
                        if (newVm.ShadowedHandle != null)
                        {
                            // The previous shadow is disposed before it is overwritten.
                            newVm.ShadowedHandle.Dispose();
                        }

                        newVm.ShadowedHandle = this.CreateViewModel(newShadowedHandle);
                    }
                }

                // The replaced view model is disposed only after the list holds its successor.
                if (oldVm != null && oldVm != newVm)
                {
                    oldVm.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ProgrammerController"/> used by fixture handles within this context.
        /// </summary>
        public ProgrammerController Programmers
        {
            get;set;
        }

        /// <summary>
        /// Creates a <see cref="HandleViewModel"/> of the correct type for the type of <see cref="Handle"/> provided.
        /// </summary>
        /// <param name="handle">The <see cref="Handle"/> to create a <see cref="HandleViewModel"/> for.</param>
        /// <returns>A <see cref="HandleViewModel"/>.</returns>
        protected HandleViewModel CreateViewModel(Handle handle)
        {
            HandleViewModel handleViewModel = null;

            try
            {
                // A null handle yields a null view model.
                if (handle != null)
                {
                    handleViewModel = CreateHandleViewModel(handle.VirtualXmlNodeName);

                    // These casts rely on CreateHandleViewModel mapping the listed node names to
                    // fixture and playback view model types. Both lists must stay in step with its
                    // switch.
                    if (handle.VirtualXmlNodeName == "fixtureHandle" || handle.VirtualXmlNodeName == "unfoldFixtureHandle")
                    {
                        ((FixtureHandleViewModel)handleViewModel).ShowDmxAddress = this.ShowDmxAddress;
                        ((FixtureHandleViewModel)handleViewModel).Programmers = this.Programmers;
                    }
                    if (handle.VirtualXmlNodeName == "playbackHandle" || handle.VirtualXmlNodeName == "cueHandle" || handle.VirtualXmlNodeName == "chaseHandle" || handle.VirtualXmlNodeName == "unfoldHandle" || handle.VirtualXmlNodeName == "cueListHandle" || handle.VirtualXmlNodeName == "unfoldCueListHandle")
                    {
                        ((PlaybackHandleViewModel)handleViewModel).TimeCodeDisplayMode = this.TimeCodeDisplayMode;
                    }

                    handleViewModel.ShowHalo = this.ShowHalo;
                    handleViewModel.IconController = this.IconController;
                    handleViewModel.Handle = handle;
                    handleViewModel.KeyProfileController = this.KeyProfileController;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller may receive null or a partly
                // configured view model.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

            return handleViewModel;
        }

        /// <summary>
        /// Creates a <see cref="HandleViewModel"/> given an XML node name.
        /// </summary>
        /// <param name="xmlNodeName">The node name of a <see cref="Handle"/>.</param>
        /// <returns>A <see cref="HandleViewModel"/> for the given node name.</returns>
        public static HandleViewModel CreateHandleViewModel(string xmlNodeName)
        {
            HandleViewModel handleViewModel;

            // Unknown or null names fall back to the base HandleViewModel, so this never returns
            // null.
            switch(xmlNodeName)
            {
                case "fixtureHandle":
                case "unfoldFixtureHandle":
                    handleViewModel = new FixtureHandleViewModel();
                    break;
                case "paletteHandle":
                    handleViewModel = new PaletteHandleViewModel();
                    break;
                case "groupHandle":
                    handleViewModel = new GroupHandleViewModel();
                    break;
                case "macroLibraryHandle":
                case "macroHandle":
                    handleViewModel = new MacroHandleViewModel();
                    break;
                case "playbackHandle":
                    handleViewModel = new PlaybackHandleViewModel();
                    break;
                case "cueHandle":
                    handleViewModel = new CueHandleViewModel();
                    break;
                case "chaseHandle":
                    handleViewModel = new ChaseHandleViewModel();
                    break;
                case "cueListHandle":
                    handleViewModel = new CueListHandleViewModel();
                    break;
                case "unfoldHandle":
                    handleViewModel = new ChaseHandleViewModel();
                    break;
                case "unfoldCueListHandle":
                    handleViewModel = new CueListHandleViewModel();
                    break;
                case "masterHandle":
                    handleViewModel = new MasterHandleViewModel();
                    break;
                case "rateMasterHandle":
                    handleViewModel = new MasterHandleViewModel();
                    break;
                case "abMasterHandle":
                    handleViewModel = new ABMasterHandleViewModel();
                    break;
                case "handleGroupPage":
                    handleViewModel = new HandleGroupPageHeaderViewModel();
                    break;
                case "importPlaybackHandle":
                    handleViewModel = new ImportPlaybackHandleViewModel();
                    break;
                case "importPaletteHandle":
                    handleViewModel = new ImportPaletteHandleViewModel();
                    break;
                case "importFixtureHandle":
                    handleViewModel = new ImportFixtureHandleViewModel();
                    break;
                case "keyFrameHandle":
                    handleViewModel = new KeyFrameHandleViewModel();
                    break;
                case "timelineHandle":
                    handleViewModel = new TimelineHandleViewModel();
                    break;
                case "workspaceHandle":
                    handleViewModel = new WorkspaceHandleViewModel();
                    break;
                default:
                    handleViewModel = new HandleViewModel();
                    break;
            }

            // The node name, not the type, is the reuse key. Names that share a type, such as
            // "cueListHandle" and "unfoldCueListHandle", therefore keep distinct keys.
            handleViewModel.ReuseId = xmlNodeName;
            return handleViewModel;
        }

        /// <summary>
        /// Updates all displayed handles.
        /// </summary>
        public void UpdateAll()
        {
            // Only visible slots are covered, and UpdateIndex validates each one.
            for (int i = 0; i < this.VisibleItems; i++)
            {
                this.UpdateIndex(i);
            }
        }
        /// <summary>
        /// Called when disposing to handle any clean up.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (this.ItemList != null)
            {
                foreach (var item in this.ItemList)
                {
                    if (item != null) item.Dispose();
                }
            }

            // The field is cleared directly, so no ItemList change is raised during disposal.
            this.wrapperSource = null;

            foreach (var page in this.Pages)
            {
                page.Dispose();
            }

            this.Pages.Clear();
        }

        /// <summary>
        /// Gets or sets the pages within this group.
        /// </summary>
        public ObservableCollection<HandlePageViewModel> Pages
        {
            get { return this.pages; }
            set
            {
                if (this.pages != value)
                {
                    this.pages = value;
                    this.OnPropertyChanged("Pages");
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the first page to display in the <see cref="Pages"/> collection().
        /// </summary>
        public int StartPage
        {
            get { return this.startPage; }
            set
            {
                // Negative start pages are clamped to zero.
                if (value < 0)
                {
                    value = 0;
                }
                if (this.startPage != value)
                {
                    this.startPage = value;
                    // No change notification is raised; only the page descriptions are refreshed.
                    // For example, a start of 10 with 5 pages shows page indices 10 to 14.
                    this.UpdatePageDescriptions();
                }
            }
        }

        /// <summary>
        /// Loads information for the pages in the <see cref="CurrentHandleGroup"/>.
        /// </summary>
        public void UpdatePageDescriptions()
        {
            // The loop is bounded by both counts, so a PageCount larger than the collection cannot
            // index past it.
            for (int i = 0; i < this.PageCount && i < this.Pages.Count; i++)
            {
                int index = i + this.StartPage;
                this.Pages[i].SetValues(this.CurrentHandleGroup, index);
            }
        }

        /// <summary>
        /// Gets or sets the number of page descriptions to display in this screen.
        /// </summary>
        public int PageCount
        {
            get { return this.pageCount; }
            set
            {
                if (this.pageCount != value)
                {
                    this.pageCount = value;

                    // Changing the page count also recalculates the banks.
                    this.UpdatePageCount(value);
                }
            }
        }

        /// <summary>
        /// Updates the number of pages in the <see cref="Pages"/> collection().
        /// </summary>
        /// <param name="newPageCount"></param>
        private void UpdatePageCount(int newPageCount)
        {
            if (this.Pages.Count > newPageCount)
            {
                // Pages are removed from the end, so lower pages keep their view models.
                for (int i = this.Pages.Count; i > newPageCount; i--)
                {
                    this.Pages.RemoveAt(i -1);
                }
            }
            else
            {
                for (int i = this.Pages.Count; i < newPageCount; i++)
                {
                    this.Pages.Add(this.CreatePage(i));
                }
            }

            this.UpdateBanks();
        }

        /// <summary>
        /// Updates the number of bank entries
        /// </summary>
        public void UpdateBanks()
        {
            // Nothing changes unless a group and its page info both exist.
            if (this.CurrentHandleGroup != null && this.CurrentHandleGroup.PageInfo != null)
            {
                int maxHandleIndex = Algorithms.Maximum<int>(this.CurrentHandleGroup.PageInfo.Keys);

                int handlesPerPage = 1;
                if (this.PageCount > 0)
                {
                    // The bank count is the highest page index divided by pages per bank, rounded
                    // up, plus one. For example, a highest index of 25 with PageCount 10 gives 4
                    // banks, named "1 - 10" to "31 - 40". With a PageCount of 0, one bank is kept.
                    handlesPerPage = (int)Math.Ceiling((double)maxHandleIndex / (double)this.PageCount) + 1;
                }

                for (int i = 0; i < handlesPerPage; i++)
                {
                    HandlePageBankViewModel bank;

                    // Existing bank view models are reused and renamed rather than recreated.
                    if (i >= this.Banks.Count)
                    {
                        bank = new HandlePageBankViewModel();
                        this.Banks.Add(bank);
                    }
                    else
                    {
                        bank = this.Banks[i];
                    }

                    bank.Name = $"{(i * this.PageCount) + 1} - {((i + 1) * this.PageCount)}";
                    bank.StartIndex = i * this.PageCount;
                }

                // Surplus banks are removed from the end.
                for (int i = this.Banks.Count; i > handlesPerPage; i--)
                {
                    this.Banks.RemoveAt(i - 1);
                }
            }
        }

        /// <summary>
        /// Creates a new <see cref="HandlePageViewModel"/>.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        private HandlePageViewModel CreatePage(int pageIndex)
        {
            var handlePage = new HandlePageViewModel();

            // The page reads CurrentHandleGroup as it is now. A null group leaves only the default
            // name.
            handlePage.SetValues(this.CurrentHandleGroup, pageIndex);

            return handlePage;
        }

        /// <summary>
        /// Gets or sets the bank entries associated with a <see cref="Pages"/> collection from the <see cref="CurrentHandleGroup"/>.
        /// </summary>
        public ObservableCollection<HandlePageBankViewModel> Banks
        {
            get
            {
                return this.banks;
            }
            set
            {
                if (this.banks != value)
                {
                    this.banks = value;
                    this.OnPropertyChanged("Banks");
                }
            }
        }
    }
}
