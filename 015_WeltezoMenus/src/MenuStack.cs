/*
 * Keeps one named stack of menu ids, whose top entry is the menu that is loaded and shown, and
 * turns script actions, menu links and injected input into pushes, pops and reorders of that
 * stack. Most navigation requests go through SetPendingMenuChange, which queues the change while a
 * LockMenuChanges count is above zero; UnlockMenuChanges runs the queued changes once the count is
 * back to zero, so navigation asked for inside running actions is applied after those actions
 * finish. After a change, UpdateCurrentMenu compares the stack top with CurrentMenuId. When they
 * differ, or a reload is forced, it unloads the old menu (OnExit and OnAccendOut actions,
 * unwiring) and loads the new one (build, wiring, OnDescendInto, OnEnter and OnLoad actions), then
 * raises MenuChanged. Two locks are shared: menuStackLock guards the stack contents, and
 * changeMenuLock, taken with a two-second timeout, serialises menu updates and input injection.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus.Debugger.CustomDebuggers;
using Weltezo.Menus.TextInput;
using Weltezo.Menus.Variables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Weltezo.Menus
{
    public class MenuStack : IDisposable
    {
        #region Fields

        private String id;
        private String currentMenuId;
        /// <summary>
        /// The getter and setter hold menuStackLock only while reading or writing the reference.
        /// Code that reads the stack and then changes it takes menuStackLock around the whole
        /// sequence, as the navigation delegates below do.
        /// </summary>
        public TrackingStack<String, RemovalReason> Stack { 
            get{ 
                lock(menuStackLock) {
                    return menuStack; 
                }
            } 
            set {
                lock (menuStackLock)
                {
                    menuStack = value;
                }
            } 
        }
        /// <summary>
        /// Besides push and pop order, this class reads the tracking stack's AddedAt pairs (used to
        /// pick entries to evict), its AddedItems queue (drained for OnDescendInto) and its
        /// RemovedItems queue of reason and id pairs (drained for OnAccendOut).
        /// </summary>
        private TrackingStack<String, RemovalReason> menuStack = new TrackingStack<String, RemovalReason>();
        /// <summary>
        /// Public, so code outside the class can hold it while inspecting the stack; ContainsMenu
        /// takes it with lockTimeout instead of blocking indefinitely.
        /// </summary>
        public Object menuStackLock = new Object();
        private ScriptExecutor scriptExecutor;
        private MenuManager menuManager;
        /// <summary>
        /// Static, so it is shared by every stack in the process: whichever stack last called
        /// SetChangeMenuDescription overwrites it, and IncludeChangeMenuDescription attaches its
        /// contents to a timeout raised on any stack, describing what the holding thread was doing.
        /// </summary>
        private static (Thread, string)? changeMenuDescription;

        /// <summary>
        /// Empty means no group filter. A non-empty value is copied to a newly loaded menu only if
        /// that menu has a group with this id.
        /// </summary>
        private String groupFilterId = String.Empty;

        #endregion

        #region Locking

        /// <summary>
        /// Held for the whole of UpdateCurrentMenu and InjectInput. It is a Monitor, so the same
        /// thread can take it again; that happens when InjectInput navigates and so calls
        /// UpdateCurrentMenu on the same thread, and when InjectInput replays a button down as
        /// OnSelect.
        /// </summary>
        protected readonly Object changeMenuLock = new Object();
        /// <summary>
        /// Milliseconds passed to Monitor.TryEnter. A longer wait throws a TimeoutException in
        /// UpdateCurrentMenu and InjectInput, and makes ContainsMenu return null.
        /// </summary>
        protected readonly int lockTimeout = 2000;

        #endregion

        #region Constructor

        public MenuStack(String id, MenuManager menuManager)
        {
            Id = id;
            // This must run before the two Register calls: setting MenuSystem to a non-null
            // manager is what creates this stack's Executor.
            MenuSystem = menuManager;
            Executor.RegisterActions(this);
            // Properties are registered under a prefix made of "Menu." and this stack's id, so the
            // CurrentMenu.* properties of different stacks stay distinct to scripts.
            Executor.RegisterProperties(this, String.Format("Menu.{0}", id));
        }

        #endregion

        #region Id

        public String Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        #endregion

        #region Stack

        public String CurrentMenuId
        {
            get
            {
                return currentMenuId;
            }
            protected set
            {
                // Raises MenuChanged with updateItemsOnly false only when the id really differs.
                // Setting the same id again raises nothing, which is why SetCurrentMenu raises the
                // event itself for a forced reload of the same menu.
                if (currentMenuId != value)
                {
                    currentMenuId = value;
                    OnMenuChanged(false);
                }
            }
        }

        #endregion

        #region CurrentMenu
        public IMenu CurrentMenu
        {
            get
            {

                IMenu result = null;
                // Looked up in the shared library on every read rather than cached. It is null
                // when no id is set or the library has no entry for it.
                if (CurrentMenuId != null) Library.TryGetValue(CurrentMenuId, out result);
                return result;
            }
        }
        #endregion

        #region GroupFilterId
        public String GroupFilterId
        {
            get
            {
                return groupFilterId;
            }
            set
            {
                // The new filter is stored even when the current menu has no group with that id;
                // it is then applied only to later menus that do have such a group. An empty
                // filter is passed on to the current menu to clear it.
                if (groupFilterId != value)
                {
                    groupFilterId = value;
                    if (CurrentMenu != null)
                    {
                        if (CurrentMenu.Groups.Any(g => g.Id == GroupFilterId) || String.IsNullOrEmpty(GroupFilterId))
                        {
                            CurrentMenu.GroupFilterId = GroupFilterId;
                        }
                    }
                }
            }
        }
        #endregion

        #region Executor

        public ScriptExecutor Executor
        {
            get
            {
                return scriptExecutor;
            }
            protected set
            {
                if (scriptExecutor != value)
                {
                    // Replacing the executor disposes the previous one, so an executor given to
                    // this stack is owned by it. Setting the same instance again does nothing.
                    if (scriptExecutor != null) scriptExecutor.Dispose();
                    scriptExecutor = value;
                }
            }
        }

        #endregion

        #region MenuSystem

        public MenuManager MenuSystem
        {
            get
            {
                return menuManager;
            }
            set
            {
                // Each new manager gets a fresh ScriptExecutor built from the manager's executor,
                // with this stack as its ContextStack. Setting null disposes the current executor
                // through the Executor setter.
                if (menuManager != value)
                {
                    menuManager = value;
                    if (menuManager != null)
                    {
                        Executor = new ScriptExecutor(menuManager.Executor);
                        Executor.ContextStack = this;
                    }
                    else Executor = null;
                }
            }
        }

        #endregion

        #region Library

        public MenuLibrary Library
        {
            get
            {
                // Every stack of the same manager shares this library, so menu objects and their
                // Owner values are shared between stacks.
                return MenuSystem.Library;
            }
        }

        #endregion

        #region ChangeMenuDebugging

        /// <summary>
        /// Records the calling thread together with the text. A null or empty text clears the
        /// record, which UpdateCurrentMenu and InjectInput do in their finally blocks.
        /// </summary>
        protected void SetChangeMenuDescription(string description=null) => changeMenuDescription = (string.IsNullOrEmpty(description)) ? null : ((Thread, string)?)(Thread.CurrentThread, description);
        
        /// <summary>
        /// Adds the stored description, and the state, name, managed id and a captured stack trace
        /// of the thread that recorded it, to the exception's Data, so a lock timeout shows who
        /// held changeMenuLock. The static record is first copied to a local because another thread
        /// may clear it at any moment. If capturing the stack trace fails, the nested exception's
        /// text is stored under the same key instead, and the original exception is still returned
        /// for the caller to throw.
        /// </summary>
        protected T IncludeChangeMenuDescription<T>(T e) where T : Exception
        {
            (Thread, string)? given = changeMenuDescription;
            if (given.HasValue)
            {
                var (thread, description) = given.Value;
                if (thread != null && description != null)
                {
                    e.Data["ChangeMenuDescription"] = description;
                    if (thread != null)
                    {
                        e.Data["ChangeMenuThreadState"] = thread.ThreadState;
                        e.Data["ChangeMenuThreadName"] = thread.Name;
                        e.Data["ChangeMenuThreadManagedId"] = thread.ManagedThreadId;
                        try
                        {
                            e.Data["ChangeMenuStackTrace"] = Process.GetCurrentProcess().GetStackTrace(thread, true, 25);
                        }
                        catch(Exception nested)
                        {
                            e.Data["ChangeMenuStackTrace"] = nested.ToString();
                        }
                    }
                }
            }
            return e;
        }
        #endregion

        #region CurrentMenuLatched

        /// <summary>
        /// Exposed to scripts as CurrentMenu.Latched through the registration in the constructor.
        /// SetCurrentMenu and Menu_LatchStateChanged keep it in step with the current menu.
        /// </summary>
        [MenuProperty("CurrentMenu.Latched", false, MenuAPIVisibility.Included)]
        protected readonly MenuProperty<Boolean> currentMenuLatched = new MenuProperty<Boolean>(false);
        public Boolean CurrentMenuLatched
        {
            get
            {
                return currentMenuLatched.Value;
            }
            set
            {
                currentMenuLatched.Value = value;
            }
        }

        #endregion

        #region CurrentMenuName

        /// <summary>
        /// Set to the menu's Name on each menu change, and to empty when no menu is current.
        /// </summary>
        [MenuProperty("CurrentMenu.Name", false, MenuAPIVisibility.Included)]
        protected readonly MenuProperty<String> currentMenuName = new MenuProperty<String>(String.Empty);
        public String CurrentMenuName
        {
            get
            {
                return currentMenuName.Value;
            }
            set
            {
                currentMenuName.Value = value;
            }
        }

        #endregion

        #region Menu Timing/Lock

        /// <summary>
        /// Holds changes that arrived while menuLocks was above zero. They run in arrival order
        /// once the last lock is released.
        /// </summary>
        private Queue<VoidHandler> pendingMenuChanges = new Queue<VoidHandler>();
        /// <summary>
        /// Guards only menuLocks and pendingMenuChanges. Changes are run outside this lock, so a
        /// change can itself lock, queue and unlock without deadlocking.
        /// </summary>
        private Object menuThreadLock = new Object();

        /// <summary>
        /// Runs the change on the calling thread at once when no lock is held, otherwise enqueues
        /// it. The decision is made under menuThreadLock, but the call happens after the lock is
        /// released, so an immediate change may take menu change locks of its own.
        /// </summary>
        protected void SetPendingMenuChange(VoidHandler change)
        {
            Boolean execute = false;
            lock (menuThreadLock)
            {
                if (menuLocks > 0)
                {
                    pendingMenuChanges.Enqueue(change);
                }
                else
                {
                    execute = true;
                }
            }
            if (execute) change();
        }

        /// <summary>
        /// Counts nested LockMenuChanges calls. Each must be paired with UnlockMenuChanges, in this
        /// class always inside a finally block, or queued changes never run.
        /// </summary>
        private int menuLocks;

        protected internal void LockMenuChanges()
        {
            lock (menuThreadLock)
            {
                menuLocks++;
            }
        }

        /// <summary>
        /// When the count drops below one, the queue is copied and cleared under the lock, and the
        /// copies then run in order outside it. A change that is queued again while these run (for
        /// example because a delegate locks and calls navigation) lands in the emptied queue and
        /// runs at that delegate's own unlock. Example: lock, lock, two changes queued; the first
        /// unlock leaves count 1 and runs nothing; the second brings it to 0 and runs both.
        /// </summary>
        protected internal void UnlockMenuChanges()
        {
            VoidHandler[] pendingMenuChangesArray = null;
            lock (menuThreadLock)
            {
                menuLocks--;
                if (menuLocks < 1 && pendingMenuChanges.Count > 0)
                {
                    pendingMenuChangesArray = pendingMenuChanges.ToArray();
                    pendingMenuChanges.Clear();
                }
            }
            if (pendingMenuChangesArray != null)
            {
                foreach (VoidHandler pendingMenuChange in pendingMenuChangesArray)
                {
                    pendingMenuChange();
                }
            }
        }

        #endregion

        #region Taskbar

        #region Menu Control

        /// <summary>
        /// Throws ObvolinMenuException when the id is null, empty or not in the library. The
        /// navigation methods call it before queuing, so a bad id fails in the caller and not later
        /// inside a queued delegate.
        /// </summary>
        protected void ValidateMenu(String newMenuId)
        {
            if (String.IsNullOrEmpty(newMenuId) || !Library.ContainsKey(newMenuId)) throw new ObvolinMenuException(String.Format("Couldn't find requested menu {0} in stack {1}", newMenuId, Id));
        }

        [MenuAction("Menu.PushOrReloadMenu", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void PushOrReloadMenu(String newMenuId)
        {
            PushOrReloadMenu(newMenuId, String.Empty);  
        }

        /// <summary>
        /// The comparison with the stack top happens when the change runs, not when it is
        /// requested. A different id is pushed through PushMenu, which validates and queues again
        /// and runs at once when nothing is locked; the same id forces a full reload of the current
        /// menu.
        /// </summary>
        public void PushOrReloadMenu(String newMenuId, String owner)
        {
            ValidateMenu(newMenuId);
            SetPendingMenuChange(()=>
            {
                String currentMenuId = null;
                lock (menuStackLock)
                {
                    if (Stack.Count > 0) currentMenuId = Stack.Peek();
                }
                if (currentMenuId != newMenuId)
                {
                    PushMenu(newMenuId, owner);
                }
                else RefreshCurrentMenu();
            });
        }

        [MenuAction("Menu.PushMenu", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void PushMenu(String newMenuId)
        {
            PushMenu(newMenuId, String.Empty);
        }

        /// <summary>
        /// Sets the library menu's Owner before the plugin check, so the owner changes even when
        /// the push is refused. A refused push still ends with a forced UpdateCurrentMenu, which
        /// reloads the current menu. The maximum-level trimming runs only for pushes the plugins
        /// allow.
        /// </summary>
        protected void PushMenu(String newMenuId, string ownerId)
        {
            ValidateMenu(newMenuId);
            SetPendingMenuChange(() =>
            {
                lock (menuStackLock)
                {
                    Library[newMenuId].Owner = ownerId;
                    if (MenuSystem.PluginManager.CanPushMenu(this, newMenuId))
                    {
                        RemoveLatestForAddIfNeeded(newMenuId);
                        Stack.Push(newMenuId);
                    }
                }
                UpdateCurrentMenu(true, false);
            });
        }

        /// <summary>
        /// Makes room before a push when MaximumStackLevel is set, removing Count - Maximum + 1
        /// entries with reason MaximumStackLevel. Those with the highest AddedAt value are chosen
        /// first, and the id about to be pushed is never chosen. Example: maximum 3 and a stack of
        /// 3 gives 3 - 3 + 1 = 1 removal, so the push leaves 3 entries. A null maximum means no
        /// limit.
        /// </summary>
        private void RemoveLatestForAddIfNeeded(String newMenuId)
        {
            if (!MaximumStackLevel.HasValue) return;
            if (Stack.Count >= MaximumStackLevel.Value)
            {
                Int32 numberToRemove = Stack.Count - MaximumStackLevel.Value + 1;
                var removeOrder = Stack.AddedAt
                    .Where(kvp => kvp.Key != newMenuId)
                    .OrderByDescending(kvp => kvp.Value)
                    .Take(numberToRemove)
                    .Select(kvp => kvp.Key)
                    .ToList();
                foreach (var menuId in removeOrder)
                {
                    Stack.Remove(menuId, RemovalReason.MaximumStackLevel);
                }
            }
        }

        [MenuAction("Menu.Stack.PushOrRaise", true, null, true)]
        [MenuDebug( typeof(CallMenuStackScriptDebugger))]
        public void StackPushOrRaise(String stackId, String menuId)
        {
            // Resolves the named stack through the manager, so a script running in one stack can
            // reorder another; GetStack validates the id first.
            var stack = GetStack(stackId);
            stack.PushOrRaise(menuId);
        }

        [MenuAction("Menu.PushOrRaise", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void PushOrRaise(String menuId)
        {
            PushOrRaise(menuId, String.Empty, false);
        }

        [MenuAction("Menu.PushRaiseOrReload", null, false, MenuAPIVisibility.Included)]
        public void PushRaiseOrReload(String menuId, String owner)
        {
            PushOrRaise(menuId, owner, true);
        }

        /// <summary>
        /// An id already on the stack but not on top is raised. If it is already on top nothing
        /// happens unless reload is true, in which case the current menu is reloaded. An id not on
        /// the stack has its owner set and is pushed after the plugin check and maximum-level
        /// trimming. The early returns inside the lock skip UpdateCurrentMenu, so no load events
        /// fire when nothing changed.
        /// </summary>
        protected void PushOrRaise(String menuId, String ownerId, Boolean reload)
        {
            ValidateMenu(menuId);
            SetPendingMenuChange(() =>
            {
                lock (menuStackLock)
                {
                    if (Stack.Contains(menuId))
                    {
                        if (Stack.Peek() != menuId) Stack.Raise(menuId);
                        else if (!reload)
                            return; //No change then
                    }
                    else
                    {
                        Library[menuId].Owner = ownerId;
                        if (MenuSystem.PluginManager.CanPushMenu(this, menuId))
                        {
                            RemoveLatestForAddIfNeeded(menuId);
                            Stack.Push(menuId);
                        }
                        else return; //No change then
                    }
                }
                UpdateCurrentMenu(true, false);
            });
        }

        [MenuAction("Menu.Stack.LowerToBottom", true, null, false)]
        [MenuDebug( typeof(CallMenuStackScriptDebugger))]
        public void StackLowerToBottom(String stackId, String menuId)
        {
            var stack = GetStack(stackId);
            stack.LowerToBottom(menuId);
        }

        [MenuAction("Menu.LowerToBottom", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        [MenuDebug( typeof(CallMenuScriptDebugger))]
        public void LowerToBottom(String menuId)
        {
            // An id not on the stack is ignored without any update. Otherwise it is moved to the
            // bottom and the current menu is force-reloaded, which brings whatever is now on top
            // into view.
            ValidateMenu(menuId);
            SetPendingMenuChange(() =>
            {
                lock (menuStackLock)
                {
                    if (!Stack.Contains(menuId)) return; //Do nothing
                    Stack.ToBottom(menuId);
                }
                UpdateCurrentMenu(true, false);
            });
        }

        internal void PushOrAscendTo(String menuId, Boolean forceUpdate)
        {
            PushOrAccendTo(menuId, String.Empty, forceUpdate);
        }

        /// <summary>
        /// If the id is on the stack, entries above it are popped until it is on top;
        /// MinimumStackLevel is not consulted because the loop stops at the id itself. Otherwise
        /// the id is pushed when plugins allow, without maximum-level trimming. forceUpdate decides
        /// whether an unchanged top is reloaded anyway.
        /// </summary>
        protected void PushOrAccendTo(String menuId, String ownerId, Boolean forceUpdate)
        {
            ValidateMenu(menuId);
            SetPendingMenuChange(() =>
            {
                lock (menuStackLock)
                {
                    if (Stack.Contains(menuId))
                    {
                        while (Stack.Peek() != menuId)
                            Stack.Pop();
                    }
                    else
                    {
                        Library[menuId].Owner = ownerId;
                        if (MenuSystem.PluginManager.CanPushMenu(this, menuId))
                        {
                            Stack.Push(menuId);
                        }
                    }
                }
                UpdateCurrentMenu(forceUpdate, false);
            });
        }

        [MenuAction("Menu.GotoMenu", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        [MenuDebug( typeof(CallMenuScriptDebugger))]
        public void GotoMenu(String newMenuId)
        {
            GotoMenu(newMenuId, String.Empty);
        }

        [MenuAction("Menu.SwapMenu", null, false, MenuAPIVisibility.Included)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void SwapMenu(String newMenuId, String previousMenuId, String ownerId)
        {
            // The argument order differs from GotoMenu: previousMenuId becomes the condition.
            // RunLink passes the calling stack's current menu id here.
            GotoMenu(newMenuId, ownerId, previousMenuId);
        }

        /// <summary>
        /// Replaces the top entry instead of adding one, so depth stays the same. With
        /// gotoIfCurrentMenuId set, nothing happens unless that id is on top when the change runs,
        /// so a swap asked for by a menu that has since been left is dropped. The owner is set
        /// before the plugin check, and when the id is already on top only the owner changes. The
        /// update is not forced.
        /// </summary>
        protected void GotoMenu(String newMenuId, String ownerId, String gotoIfCurrentMenuId = null)
        {
            ValidateMenu(newMenuId);
            SetPendingMenuChange(() =>
            {
                lock (menuStackLock)
                {
                    if (gotoIfCurrentMenuId == null || Stack.Peek() == gotoIfCurrentMenuId)
                    {
                        Library[newMenuId].Owner = ownerId;
                        if (Stack.Peek() != newMenuId)
                        {
                            if (MenuSystem.PluginManager.CanPushMenu(this, newMenuId))
                            {
                                Stack.Pop();
                                Stack.Push(newMenuId);
                            }
                        }
                    }
                }
                UpdateCurrentMenu();
            });
        }

        [MenuAction("Menu.NewMainMenu", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        [MenuDebug( typeof(CallMenuScriptDebugger))]
        public void NewMainMenu(String newMenuId)
        {
            // Clears the whole stack, ignoring MinimumStackLevel, and leaves only the new menu. It
            // compares with currentMenuId, the loaded menu, rather than the stack top: asking for
            // the menu already current does nothing when it is the only entry and throws when
            // other entries remain. Because the throw sits inside the queued delegate, it surfaces
            // from whichever call runs the delegate, possibly a later UnlockMenuChanges.
            ValidateMenu(newMenuId);
            SetPendingMenuChange(() =>
            {
                lock (menuStackLock)
                {
                    if (newMenuId == currentMenuId)
                    {
                        if (Stack.Count > 1)
                            throw new ObvolinMenuException("A main menu was found at the bottom of a menu stack. While changing the main menu this would cause dead items to remain on the stack and so is not allowed.");
                        return;
                    }
                    else if (MenuSystem.PluginManager.CanPushMenu(this, newMenuId))
                    {
                        while (Stack.Count > 0) Stack.Pop();
                        Stack.Push(newMenuId);
                    }
                }
                UpdateCurrentMenu();
            });
        }

        [MenuAction("Menu.UpOneLevel", typeof(VoidHandler), null, false, MenuAPIVisibility.Included)]
        public void UpOneLevel()
        {
            MoveUpLevels(1);
        }

        [MenuAction("Menu.MoveUpLevels", typeof(IntHandler), null, false, MenuAPIVisibility.Included)]
        public void MoveUpLevels(Int32 number)
        {   
            MoveUpLevels(number, RemovalReason.Normal);
        }

        /// <summary>
        /// Pops up to number entries but stops at MinimumStackLevel. Example: with the default
        /// minimum of 1 and a stack of three, MoveUpLevels(5) pops two. Zero or a negative number
        /// pops nothing, yet still runs the unforced update. The reason is recorded with each pop,
        /// and OnMenuExited reads it later to decide on OnAccendOut actions.
        /// </summary>
        protected void MoveUpLevels(Int32 number, RemovalReason reason)
        {
            SetPendingMenuChange(()  =>
            {
                lock (menuStackLock)
                {
                    while (number > 0 && Stack.Count > MinimumStackLevel)
                    {
                        Stack.Pop(reason);
                        number--;
                    }
                }
                UpdateCurrentMenu();
            });
        }

        /// <summary>
        /// The number of entries the navigation methods keep when popping. FinalLoad treats a
        /// smaller count as an uninitialised stack. NewMainMenu and PushOrAccendTo pop without
        /// consulting it.
        /// </summary>
        public int MinimumStackLevel { get; set; } = 1;
        /// <summary>
        /// Null means no limit. When set, pushes through PushMenu and PushOrRaise evict entries
        /// first through RemoveLatestForAddIfNeeded.
        /// </summary>
        public int? MaximumStackLevel { get; set; } = null;

        [MenuAction("Menu.UpRootOrLatched", typeof(VoidHandler), null, false, MenuAPIVisibility.Included)]
        public virtual void ReturnToRootOrLatched()
        {
            // The top id is captured when the request is made. Once the change runs, nothing
            // happens if the top has changed in between, so a stale request can't unwind a
            // different menu. It then pops until the top is latched, is a RootMenu, or only
            // MinimumStackLevel entries remain. ReturnedToRoot is raised whenever the captured top
            // was still on top.
            String nextMenuId;
            lock (menuStackLock)
            {
                nextMenuId = Stack.Peek();
            }
            SetPendingMenuChange(() =>
            {
                lock (menuStackLock)
                {
                    if (nextMenuId != Stack.Peek()) return;
                    IMenu rm = Library[nextMenuId];
                    while (Stack.Count > MinimumStackLevel && (!rm.Latched && !(rm is RootMenu)))
                    {
                        Stack.Pop();
                        // The null branch matters only with MinimumStackLevel below one, where the
                        // stack can be emptied. The loop then ends on the count test, which is
                        // evaluated before rm is used.
                        if (Stack.Count > 0)
                        {
                            nextMenuId = Stack.Peek();
                            rm = Library[nextMenuId];
                        }
                        else
                        {
                            rm = null;
                            nextMenuId = null;
                        }
                    }
                }
                UpdateCurrentMenu();
                OnReturnedToRoot();
            });
        }

        [MenuAction("Menu.ExitRootOrLatched", typeof(VoidHandler), null, false, MenuAPIVisibility.Included)]
        public virtual void ExitRootOrLatched()
        {
            // Unlike ReturnToRootOrLatched, this first leaves the current menu unconditionally
            // (within MinimumStackLevel) and doesn't check whether the top changed since the
            // request. The walk then stops at the first latched or RootMenu entry below.
            SetPendingMenuChange(() =>
            {
                lock (menuStackLock)
                {
                    if (Stack.Count > MinimumStackLevel) Stack.Pop();
                    String nextMenuId = Stack.Peek();
                    IMenu rm = Library[nextMenuId];
                    while (!rm.Latched && Stack.Count > MinimumStackLevel && !(rm is RootMenu))
                    {
                        Stack.Pop();
                        nextMenuId = Stack.Peek();
                        rm = Library[nextMenuId];
                    }
                }
                UpdateCurrentMenu();
                OnReturnedToRoot();
            });
        }

        public event EventHandler ReturnedToRoot;

        private void OnReturnedToRoot()
        {
            if (ReturnedToRoot != null) ReturnedToRoot(this, EventArgs.Empty);
        }

        private void MoveToNextRoot()
        {
            lock (menuStackLock)
            {
                if (menuStack.Count > MinimumStackLevel)
                {
                    CurrentMenu.GroupFilterId = String.Empty;
                    menuStack.Pop();
                }
            }
            ReturnToRootOrLatched();
        }

        public Boolean? ContainsMenu(String menuId)
        {
            // Returns null instead of blocking when menuStackLock can't be taken within
            // lockTimeout, so callers must treat null as unknown rather than absent.
            if (!Monitor.TryEnter(menuStackLock, lockTimeout)) return null;
            try {
                return menuStack.Contains(menuId);
            } finally {
                Monitor.Exit(menuStackLock);
            }
        }

        [MenuAction("Menu.Stack.StackContainsMenu", null, false, MenuAPIVisibility.Included)]
        public Boolean StackContainsMenu(String stackId, String menuId)
        {
            var stack = GetStack(stackId);
            // A null or empty menuId yields false without looking at the stack.
            return !String.IsNullOrEmpty(menuId) && stack.Stack.Contains(menuId);
        }

        [MenuAction("Menu.Stack.RemoveMenu", typeof(StringStringHandler), null, false, MenuAPIVisibility.Included)]
        [MenuDebug( typeof(CallMenuStackScriptDebugger))]
        public void RemoveMenu(String stackId, String menuId)
        {
            var stack = GetStack(stackId);
            stack.Remove(menuId, RemovalReason.Normal);
        }

        /// <summary>
        /// Removing the current menu is done as a one-level move up, so unload and load run and the
        /// removal reason is kept. Any other id is taken out of the stack in place, followed by an
        /// unforced update that reloads nothing unless the top no longer matches the loaded menu.
        /// The id must exist in the library but need not be on the stack.
        /// </summary>
        public virtual void Remove(String menuId, RemovalReason reason)
        {
            ValidateMenu(menuId);
            SetPendingMenuChange(() =>
            {
                if (menuId == CurrentMenuId)
                {
                    MoveUpLevels(1, reason);
                }
                else
                {
                    lock (menuStackLock)
                    {
                        if (Stack.Contains(menuId))
                        {
                            Stack.Remove(menuId, reason);
                        }
                    }
                    UpdateCurrentMenu(false, false);
                }
            });
        }

        [MenuAction("Menu.Stack.RemoveByOwner", typeof(StringStringHandler), null, false, MenuAPIVisibility.Included)]
        public void RemoveByOwner(String stackId, String ownerId)
        {
            var stack = GetStack(stackId);
            stack.RemoveByOwner(ownerId);
        }

        [MenuAction("Menu.RemoveByOwner", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        public void RemoveByOwner(String ownerId)
        {
            // The change lock makes each Remove below only queue its delegate, so the stack isn't
            // modified while it is being enumerated. The removals run in UnlockMenuChanges when
            // this is the outermost lock.
            LockMenuChanges();
            try
            {
                lock (menuStackLock)
                {
                    foreach (String menuIdEnumerable in Stack)
                    {
                        // Owner is read from the shared library entry, which holds the owner set
                        // by the most recent push or link for that menu.
                        if (Library[menuIdEnumerable].Owner == ownerId) Remove(menuIdEnumerable, RemovalReason.Normal);
                    }
                }
            }
            finally
            {
                UnlockMenuChanges();
            }
        }

        #endregion

        #region TryNextMenu

        /// <summary>
        /// Applies the item's MoveAfter, then follows its child links, and reports whether anything
        /// was done; false makes NextMenu fall back to ReturnToRootOrLatched. Pops here run
        /// directly under menuStackLock rather than through SetPendingMenuChange. hold counts as a
        /// change, so the item stays where it is.
        /// </summary>
        private bool TryNextMenu(ActionMenuBase currentMenuItem, params ActionParameter[] parameters)
        {
            Boolean changed = false;

            if (currentMenuItem.MoveAfter == MenuMove.hold)
            {
                changed = true;
            }
            else if (currentMenuItem.MoveAfter == MenuMove.exitRoot || currentMenuItem.MoveAfter == MenuMove.exitRootOrLatched || currentMenuItem.MoveAfter == MenuMove.upOne)
            {
                lock (menuStackLock) { if (menuStack.Count > MinimumStackLevel) Stack.Pop(); }
                changed = true;
            }

            // exitRoot and upRoot unwind to the nearest entry the library reports as root,
            // stopping at MinimumStackLevel.
            if (currentMenuItem.MoveAfter == MenuMove.exitRoot || currentMenuItem.MoveAfter == MenuMove.upRoot)
            {
                lock (menuStackLock)
                {
                    String currentMenuIdInList = Stack.Peek();
                    while (menuStack.Count > MinimumStackLevel && !Library.IsRoot(currentMenuIdInList))
                    {
                        Stack.Pop();
                        currentMenuIdInList = Stack.Peek();
                    }
                }
                changed = true;
            }
            else if (currentMenuItem.MoveAfter == MenuMove.exitRootOrLatched || (currentMenuItem.MoveAfter == MenuMove.upRootOrLatched && currentMenuItem.ChildMenuLinks.Count > 0))
            {
                lock (menuStackLock)
                {
                    String currentMenuIdInList = Stack.Peek();
                    IMenu rm = Library[currentMenuIdInList];
                    while (!rm.Latched && Stack.Count > MinimumStackLevel && !(rm is RootMenu))
                    {
                        Stack.Pop();
                        currentMenuIdInList = Stack.Peek();
                        rm = Library[currentMenuIdInList];
                    }
                }
                changed = true;
            }
            else if (currentMenuItem.MoveAfter == MenuMove.top)
            {
                lock (menuStackLock)
                {
                    while (Stack.Count > MinimumStackLevel)
                    {
                        Stack.Pop();
                    }
                }
                changed = true;
            }

            // Links are followed after the pops, so a pushed link lands on the unwound stack. Each
            // RunLink queues its change when a menu change lock is held.
            foreach (MenuLink ml in currentMenuItem.ChildMenuLinks)
            {
                RunLink(ml, parameters);
                changed = true;
            }

            // The update is not forced, so nothing reloads when the top id still matches the
            // loaded menu.
            if (changed) UpdateCurrentMenu();

            return changed;
        }

        #endregion

        #region RunLink

        /// <summary>
        /// Resolves the target stack: a link StackId names another stack, and a PopUpMenuLink is
        /// then redirected from that stack to its touch stack. The link is built with the language
        /// text for its menu before the target menu's variables extension records it with the
        /// incoming parameters, so those are available when LoadMenu calls SetLinkParameters. Swap
        /// passes this stack's current menu id as the condition, even when the target is another
        /// stack.
        /// </summary>
        internal void RunLink(MenuLink link, ActionParameter[] parameters)
        {
            ValidateMenu(link.MenuId);
            IMenu targetMenu = Library[link.MenuId];
            link.Build(menuManager.LanguageLibrary.Lookup(link.MenuId), Library);
            MenuStack targetStack = this;
            if (!String.IsNullOrEmpty(link.StackId))
            {
                targetStack = GetStack(link.StackId);
            }

            if (link is PopUpMenuLink)
            {
                targetStack = targetStack.GetStack(MenuManager.TouchStackId);
            }

            if (TryGetVariablesExtension(targetMenu, out var variablesExtension))
            {
                variablesExtension.AddIncomingLink(link, parameters);
            }

            switch (link.Behaviour)
            {
                case MenuLinkBehaviour.Goto:
                    targetStack.GotoMenu(link.MenuId, link.OwnerId);
                    break;
                case MenuLinkBehaviour.Swap:
                    targetStack.SwapMenu(link.MenuId, CurrentMenuId, link.OwnerId);
                    break;
                case MenuLinkBehaviour.PushOrRaise:
                    targetStack.PushOrRaise(link.MenuId, link.OwnerId, false);
                    break;
                case MenuLinkBehaviour.PushOrAccendTo:
                    targetStack.PushOrAccendTo(link.MenuId, link.OwnerId, true);
                    break;
                case MenuLinkBehaviour.PushRaiseOrReload:
                    targetStack.PushOrRaise(link.MenuId, link.OwnerId, true);
                    break;
                case MenuLinkBehaviour.InsertFirst:
                    // Two separately queued changes, push then lower, so the link's menu ends at
                    // the bottom and the previous top is reloaded.
                    targetStack.PushMenu(link.MenuId, link.OwnerId);
                    targetStack.LowerToBottom(link.MenuId);
                    break;
                case MenuLinkBehaviour.Push:
                // Any behaviour not listed falls back to a plain push.
                default:
                    targetStack.PushMenu(link.MenuId, link.OwnerId);
                    break;
            }
        }

        /// <summary>
        /// Looks up the extension registered under the VariablesMenuPlugin type and succeeds only
        /// if it is a MenuVariables. A null menu or any other extension type gives false with a
        /// null out value.
        /// </summary>
        protected static bool TryGetVariablesExtension(IMenu targetMenu, out MenuVariables variablesExtension)
        {
            if (targetMenu == null)
            {
                variablesExtension = null;
                return false;
            }

            targetMenu.Extensions.TryGetValue(typeof(VariablesMenuPlugin), out IMenuExtension extension);
            variablesExtension = extension as MenuVariables;
            return variablesExtension != null;
        }

        #endregion

        #region MenuStack

        protected MenuStack GetStack(String stackId)
        {
            // Validates the id through the manager before indexing its Stacks dictionary.
            ValidateStackId(stackId);
            return MenuSystem.Stacks[stackId];
        }

        #endregion

        #region MenuEvents

        #region LockedEvents

        /// <summary>
        /// Maps an input context string to events waiting for the next matching trigger. After an
        /// event fires, RunActions stores its EventLock target under the context; the next input in
        /// that context runs the target instead of the normal events, provided the target matches
        /// the trigger.
        /// </summary>
        public Dictionary<string, List<MenuEvent>> LockedEvents { get; } = new Dictionary<string, List<MenuEvent>>();

        #endregion

        #region RunActions

        /// <summary>
        /// Runs under a menu change lock, so navigation asked for by the scripts is queued until
        /// they finish. Waiting locked events for the context take precedence: those matching
        /// filter run and are removed, and the last one's result is returned. Scriptless locked
        /// events navigate whatever the filter and are not removed. Otherwise every scripted event
        /// is handed to the executor with the filter, and the first Handled result stops the loop.
        /// </summary>
        private EventPropergation RunActions(ActionMenuBase actionMenu, string context, MenuEventTypes filter, params ActionParameter[] parameters)
        {
            LockMenuChanges();
            try
            {
                if (!string.IsNullOrEmpty(context) && LockedEvents.TryGetValue(context, out List<MenuEvent> eventsInContext))
                {
                    bool found = false;
                    object result = EventPropergation.UnHandled;
                    // Iterates a copy because matching events are removed from the list during the
                    // loop.
                    foreach (MenuEvent menuEvent in new List<MenuEvent>(eventsInContext))
                    {
                        if (menuEvent.HasScript)
                        {
                            if (menuEvent.EventTrigger == filter)
                            {
                                result = RunAction(menuEvent, filter, parameters);
                                eventsInContext.Remove(menuEvent);
                                if (eventsInContext.Count < 0) LockedEvents.Remove(context);
                                found = true;
                            }
                        }
                        else
                        {
                            NextMenu(menuEvent, parameters);
                        }
                    }
                    if (found)
                    {
                        if (result is EventPropergation && ((EventPropergation)result) == EventPropergation.Handled) return EventPropergation.Handled;
                        else return EventPropergation.UnHandled;
                    }
                }
                IEnumerable<MenuEvent> menuEvents;
                // Paged items supply the events for their current dynamic page, computed from the
                // parameters, instead of their fixed list.
                if (actionMenu is PagedActionMenuItem pagedItem)
                {
                    menuEvents = pagedItem.GetActionsForDynamicPage(parameters);
                }
                else
                {
                    menuEvents = actionMenu.Events;
                }
                foreach (MenuEvent menuEvent in menuEvents)
                {
                    if (menuEvent.HasScript)
                    {
                        object result = RunAction(menuEvent, filter, parameters);
                        // A fired event's lock target is stored under the context. Example:
                        // context "Key1:0:Grp" (id, index, group) means the next input on Key1 at
                        // index 0 in Grp runs that target.
                        if (menuEvent.EventTrigger == filter && !string.IsNullOrEmpty(context) && actionMenu.TryGetEvent(menuEvent.EventLock, out MenuEvent lockTarget))
                        {
                            List<MenuEvent> lockedInContext = null;
                            if (!LockedEvents.TryGetValue(context, out lockedInContext))
                            {
                                lockedInContext = new List<MenuEvent>();
                                LockedEvents.Add(context, lockedInContext);
                            }
                            lockedInContext.Add(lockTarget);
                        }
                        if (result is EventPropergation && ((EventPropergation)result) == EventPropergation.Handled) return EventPropergation.Handled;
                    }
                    else if (menuEvent.EventTrigger == filter)
                    {
                        // Scriptless events navigate only when their trigger equals the filter.
                        NextMenu(menuEvent, parameters);
                    }
                }
                return EventPropergation.UnHandled;
            }
            finally
            {
                UnlockMenuChanges();
            }
        }

        /// <summary>
        /// A conditional MenuAction first runs its ConditionAction at once; the result is cast to
        /// Boolean, so the condition script must return one. The navigation itself is queued:
        /// TryNextMenu applies MoveAfter and links, and when it did nothing and the item isn't
        /// Hold, the stack returns to the nearest latched or root menu unless it is already at
        /// MinimumStackLevel.
        /// </summary>
        internal void NextMenu(ActionMenuBase action, params ActionParameter[] parameters)
        {
            Boolean canRun = true;
            if (action is MenuAction && ((MenuAction)action).Conditional)
            {
                canRun = (Boolean)Executor.Run((MenuAction)((MenuAction)action).ConditionAction, parameters);
            }
            if (canRun)
            {
                SetPendingMenuChange(()=>
                {
                    if (!TryNextMenu(action, parameters))
                    {
                        if (menuStack.Count > MinimumStackLevel && !action.Hold) ReturnToRootOrLatched();
                    }
                });
            }
        }

        /// <summary>
        /// The event is cast to MenuAction for the executor. RunLoadActions does its own trigger
        /// matching and passes a null filter.
        /// </summary>
        private object RunAction(MenuEvent action, MenuEventTypes? filter, params ActionParameter[] parameters)
        {
            return Executor.Run((MenuAction)action, filter, true, parameters);
        }

        /// <summary>
        /// Runs the events whose trigger equals type and, for OnLoad, also those marked FireOnLoad,
        /// all under one menu change lock. Each event's failure is wrapped, annotated and logged,
        /// so one failing action stops neither the rest of the events nor the menu load.
        /// </summary>
        protected void RunLoadActions(MenuEventTypes type, ActionMenuBase actionMenu, params ActionParameter[] parameters)
        {
            LockMenuChanges();
            try
            {
                foreach (MenuEvent menuEvent in actionMenu.Events)
                {
                    try
                    {
                        if ((menuEvent.EventTrigger == type) || (menuEvent.FireOnLoad && type == MenuEventTypes.OnLoad))
                        {
                            if (menuEvent.HasScript)
                            {
                                ActionParameter[] newParameters;
                                if (menuEvent.EventTrigger == MenuEventTypes.OnPropertyChanged)
                                {
                                    // Property-changed events get the property's changed values
                                    // appended after the given parameters. Example: two given
                                    // parameters plus one changed value yield a three-element
                                    // array.
                                    ActionParameter[] changedParameters = Executor.GetPropertyChangedParameters(menuEvent.PropertyId, null);
                                    newParameters = new ActionParameter[parameters.Length + changedParameters.Length];
                                    parameters.CopyTo(newParameters, 0);
                                    changedParameters.CopyTo(newParameters, parameters.Length);
                                }
                                else
                                {
                                    newParameters = parameters;
                                }
                                RunAction(menuEvent, null, newParameters);
                            }
                            else
                            {
                                NextMenu(menuEvent, parameters);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ObvolinMenuException exception = new ObvolinMenuException("Exception occured in load action", e);
                        try
                        {
                            if (menuEvent != null)
                            {
                                exception.Data["ItemId"] = menuEvent.Id;
                                exception.Data["Script"] = menuEvent.Script;
                            }
                            exception.Data["CurrentMenu"] = CurrentMenuId;
                            foreach (ActionParameter parameter in parameters)
                            {
                                // Null values are logged as a visible marker so that missing
                                // values can be seen. Parameters sharing an id overwrite each
                                // other's entry.
                                if (parameter != null) exception.Data[parameter.Id] = (parameter.Value == null) ? " ** NULL ** " : parameter.Value.ToString();
                            }
                        }
                        finally
                        {
                            ExceptionManager.LogException(exception, TraceEventType.Error);
                        }
                    }
                }
            }
            finally
            {
                UnlockMenuChanges();
            }
        }

        /// <summary>
        /// Only property-changed and user events are wired, each to the executor under its
        /// PropertyOrEventId, after receiving the item id and owning menu as parameters.
        /// UnWireActions removes the same set when the menu unloads or a page changes.
        /// </summary>
        private void WireUpEvents(IMenu contextMenu, ActionMenuBase actionItem)
        {
            foreach (MenuEvent menuEvent in actionItem.Events)
            {
                if (menuEvent.EventTrigger == MenuEventTypes.OnPropertyChanged || menuEvent.EventTrigger == MenuEventTypes.User)
                {
                    menuEvent.SetParameter("id", actionItem.Id);
                    menuEvent.SetParameter("CurrentMenu", contextMenu);
                    Executor.WireupEvent(menuEvent.PropertyOrEventId, menuEvent);
                }
            }
        }

        private void UnWireActions(ActionMenuBase actionItem)
        {
            foreach (MenuEvent menuEvent in actionItem.Events)
            {
                if (menuEvent.EventTrigger == MenuEventTypes.User || menuEvent.EventTrigger == MenuEventTypes.OnPropertyChanged)
                {
                    Executor.UnwireEvent(menuEvent.PropertyOrEventId, menuEvent);
                }
            }
        }

        #endregion

        #region CurrentMenu

        [MenuAction("Menu.RefreshMenu", typeof(VoidHandler), null, false, MenuAPIVisibility.Included)]
        public void RefreshCurrentMenu()
        {
            // Calls UpdateCurrentMenu directly rather than through SetPendingMenuChange, so the
            // reload happens at once even while changes are locked.
            UpdateCurrentMenu(true, false);
        }

        [MenuAction("Menu.RefreshMenuItems", typeof(VoidHandler), null, false, MenuAPIVisibility.Included)]
        public void RefreshCurrentMenuItems()
        {
            // Queued, unlike RefreshCurrentMenu, and passes updateItemsOnly so MenuChanged
            // listeners learn that only the items changed.
            SetPendingMenuChange(() =>
            {
                UpdateCurrentMenu(true, true);
            });
        }

        private void UpdateCurrentMenu()
        {
            UpdateCurrentMenu(false, false);
        }

        /// <summary>
        /// Serialised by changeMenuLock. If another thread holds it for longer than lockTimeout, a
        /// TimeoutException carrying the holder's recorded description is thrown. Under a menu
        /// change lock it reads the stack top, and when forced or when the id differs it unloads
        /// the old menu, loads the new one and makes it current. Navigation queued by load actions
        /// runs when the lock is released at the end.
        /// </summary>
        protected virtual void UpdateCurrentMenu(Boolean forceUpdate, Boolean updateItemsOnly)
        {
            Boolean updating = false;
            if (!Monitor.TryEnter(changeMenuLock, lockTimeout)) throw IncludeChangeMenuDescription(new TimeoutException("While waiting update a menu a timeout occurred. Only one thread may update a menu at a time and it was already in use."));
            LockMenuChanges();
            try
            {
                if (updating)
                {
                    try
                    {
                        throw new ObvolinMenuException("UpdateCurrentMenu re-entry - this is a bad thing, UpdateCurrentMenu does not support rentrancy");
                    }
                    catch (ObvolinMenuException e)
                    {
                        ExceptionManager.LogException(e, TraceEventType.Error);
                    }
                }
                updating = true;

                lock (menuStackLock)
                {
                    // The description lists both flags, the previous menu id and the stack
                    // entries, one per tab-indented line, for timeout reports raised on other
                    // threads.
                    SetChangeMenuDescription("UpdateCurrentMenu\n" +
                        $"ForceUpdate: {forceUpdate}\n" +
                        $"UpdateItemsOnly: {updateItemsOnly}\n" +
                        "PreviousMenu: " + currentMenuId + "\nStack:\n\t" +
                        String.Join("\n\t", Stack));
                }
                String newMenuId = null;
                IMenu newMenu = null;
                lock (menuStackLock)
                {
                    if (Stack.Count > 0)
                    {
                        newMenuId = Stack.Peek();
                        if (newMenuId != null) Library.TryGetValue(newMenuId, out newMenu);
                    }
                }

                if (forceUpdate || newMenuId != currentMenuId)
                {
                    IMenu oldMenu = CurrentMenu;
                    
                    // Unload runs before load, so the old menu's OnExit actions see the stack
                    // already changed. OnEnterMenu inside LoadMenu still compares against the old
                    // CurrentMenu, which only SetCurrentMenu replaces.
                    UnLoadMenu(oldMenu);
                    LoadMenu(newMenu);

                    // True for a forced reload of the same menu. CurrentMenuId then doesn't change
                    // and raises nothing, so SetCurrentMenu must raise MenuChanged itself.
                    Boolean sameMenuId = forceUpdate && CurrentMenu == newMenu;

                    SetCurrentMenu(newMenu, updateItemsOnly, sameMenuId);

                    if (CurrentMenu != null)
                    {
                        // The stack's filter is applied only if the new menu has that group or the
                        // filter is empty; otherwise the menu keeps its own filter.
                        if (CurrentMenu.Groups.Any(g => g.Id == GroupFilterId) || String.IsNullOrEmpty(GroupFilterId))
                        {
                            CurrentMenu.GroupFilterId = GroupFilterId;
                        }
                    }
                }
            }
            finally
            {
                SetChangeMenuDescription(null);
                updating = false;
                Monitor.Exit(changeMenuLock);
                // UnlockMenuChanges comes after changeMenuLock is released, so queued navigation
                // runs with that lock free and can take it for its own update.
                UnlockMenuChanges();
            }
        }

        /// <summary>
        /// The id, latch and name are set first (raising MenuChanged if the id changed). Then come
        /// the entering hooks and the keyboard text input, and last the OnLoaded actions, so
        /// OnLoaded scripts see the menu already current.
        /// </summary>
        protected void SetCurrentMenu(IMenu newMenu, Boolean updateItemsOnly, Boolean forceUpdateEvent)
        {
            if (newMenu != null)
            {
                CurrentMenuId = newMenu.Id;
                CurrentMenuLatched = newMenu.Latched;
                CurrentMenuName = newMenu.Name;
            }
            else
            {
                CurrentMenuId = null;
                CurrentMenuName = String.Empty;
            }
            if (forceUpdateEvent) OnMenuChanged(updateItemsOnly);

            // The menu's own entering hook runs before the stack's EnteringMenu event.
            if (CurrentMenu is ActionMenuBase) ((ActionMenuBase)CurrentMenu).OnEnteringMenu();
            OnEnteringMenu();
            EditTextInput(CurrentMenu);

            if (newMenu != null)
            {
                RunLoadActions(MenuEventTypes.OnLoaded, (ActionMenuBase)newMenu, new ActionParameter("NewMenu", newMenu), new ActionParameter("CurrentMenu", newMenu));
            }
        }

        /// <summary>
        /// Builds the menu with its language text, applies incoming link variables, then subscribes
        /// item handlers and wires events before any load action runs. Items are wired, and their
        /// page's OnEnterView actions run, only when they have a current caption page; prompts are
        /// wired in every case. The menu's OnDescendInto and OnEnter actions run before its OnLoad;
        /// then each shown item, each input and each prompt runs OnLoad and its entering hook. The
        /// menu's refresh, visibility and latch events are subscribed last.
        /// </summary>
        public void LoadMenu(IMenu newMenu)
        {
            if (newMenu != null)
            {
                newMenu.Build(menuManager.LanguageLibrary.Lookup(newMenu.Id));

                if (TryGetVariablesExtension(newMenu, out MenuVariables variablesExtension))
                {
                    variablesExtension.SetLinkParameters();
                }

                foreach (MenuItem item in newMenu.Items)
                {
                    item.Selected += item_Selected;
                    item.PageChanged += item_PageChanged;
                    if (item.CurrentCaptionPage != null)
                    {
                        WireUpEvents(newMenu, item);
                        ItemPageEntersView(item.CurrentPage);
                    }
                }
                foreach (MenuItem item in newMenu.Prompts)
                {
                    WireUpEvents(newMenu, item);
                    if (item.CurrentCaptionPage != null)
                    {
                        ItemPageEntersView(item.CurrentPage);
                    }
                    item.Selected += item_Selected;
                    item.PageChanged += item_PageChanged;
                }
                WireUpEvents(newMenu, (ActionMenuBase)newMenu);

                OnEnterMenu(newMenu);

                RunLoadActions(MenuEventTypes.OnLoad, (ActionMenuBase)newMenu, new ActionParameter("NewMenu", newMenu), new ActionParameter("CurrentMenu", newMenu));

                foreach (MenuItem item in newMenu.Items)
                {
                    if (item.CurrentCaptionPage != null)
                    {
                        RunLoadActions(MenuEventTypes.OnLoad, item, new ActionParameter("NewMenu", newMenu), new ActionParameter("CurrentMenu", newMenu));
                    }
                    item.OnEnteringMenu();
                }

                foreach (MenuInput input in newMenu.Inputs)
                {
                    RunLoadActions(MenuEventTypes.OnLoad, input, new ActionParameter("NewMenu", newMenu), new ActionParameter("CurrentMenu", newMenu));
                    input.OnEnteringMenu();
                }

                foreach (MenuItem item in newMenu.Prompts)
                {
                    RunLoadActions(MenuEventTypes.OnLoad, item, new ActionParameter("NewMenu", newMenu), new ActionParameter("CurrentMenu", newMenu));
                    item.OnEnteringMenu();
                }

                newMenu.RefreshDisplay += Menu_RefreshDisplay;
                newMenu.VisibleItemsChanged += Menu_VisibleItemsChangedChanged;
                newMenu.LatchStateChanged += Menu_LatchStateChanged;
            }
        }

        /// <summary>
        /// Drains the stack's AddedItems queue, running OnDescendInto for each menu pushed since
        /// the last load, in queue order. OnEnter runs only when the menu differs from the one
        /// still current, so a forced reload of the same menu skips it.
        /// </summary>
        protected virtual void OnEnterMenu(IMenu newMenu)
        {
            while (Stack.AddedItems.Count > 0)
            {
                IMenu menu = Library[Stack.AddedItems.Dequeue()];
                if (menu != null) RunLoadActions(MenuEventTypes.OnDescendInto, (ActionMenuBase)menu, new ActionParameter("NewMenu", menu), new ActionParameter("CurrentMenu", menu));
            }
            if (newMenu != CurrentMenu) RunLoadActions(MenuEventTypes.OnEnter, (ActionMenuBase)newMenu, new ActionParameter("NewMenu", newMenu), new ActionParameter("CurrentMenu", newMenu));
        }

        /// <summary>
        /// Ends text editing first, then runs the menu's OnExit events and the OnAccendOut events
        /// of removed menus. Only afterwards are item handlers unsubscribed and events unwired, so
        /// exit scripts still run with the items wired. OnExit runs with an empty context, so it
        /// never consumes or stores locked events.
        /// </summary>
        protected void UnLoadMenu(IMenu leavingMenu)
        {
            if (leavingMenu != null)
            {
                leavingMenu.RefreshDisplay -= Menu_RefreshDisplay;
                leavingMenu.VisibleItemsChanged -= Menu_VisibleItemsChangedChanged;
                leavingMenu.LatchStateChanged -= Menu_LatchStateChanged;

                foreach (MenuItem item in leavingMenu.Prompts.Concat(leavingMenu.Items))
                {
                    TextEditor.Instance.EndEdit(item.CurrentCaptionPage?.PageCaption?.TextInputInfo);
                }
                RunActions((ActionMenuBase)leavingMenu, String.Empty, MenuEventTypes.OnExit);
                OnMenuExited(leavingMenu);

                foreach (MenuItem item in leavingMenu.Items)
                {
                    item.Selected -= item_Selected;
                    item.PageChanged -= item_PageChanged;
                    UnWireActions(item);
                    item.OnLeavingMenu();
                }
                foreach (MenuItem item in leavingMenu.Prompts)
                {
                    item.Selected -= item_Selected;
                    item.PageChanged -= item_PageChanged;
                    UnWireActions(item);
                    item.OnLeavingMenu();
                }

                if (leavingMenu is ActionMenuBase)
                {
                    UnWireActions((ActionMenuBase)leavingMenu);
                    ((ActionMenuBase)leavingMenu).OnLeavingMenu();
                }
            }
        }

        /// <summary>
        /// Drains the stack's RemovedItems queue of reason and id pairs, running OnAccendOut on
        /// each removed menu whose reason allows it.
        /// </summary>
        protected virtual void OnMenuExited(IMenu leavingMenu)
        {
            while (Stack.RemovedItems.Count > 0)
            {
                var (reason, menuId) = Stack.RemovedItems.Dequeue();
                if (ShouldFireOnAccendEvent(reason))
                {
                    ActionMenuBase actionMenu = Library[menuId] as ActionMenuBase;
                    RunActions(actionMenu, String.Empty, MenuEventTypes.OnAccendOut);
                }
            }
        }

        /// <summary>
        /// Only MutexMenu removals suppress OnAccendOut; MaximumStackLevel evictions and every
        /// other reason fire it.
        /// </summary>
        protected static bool ShouldFireOnAccendEvent(RemovalReason reason)
        {
            if(reason == RemovalReason.MutexMenu){
                return false;
            }
            return true;
        }

        private void Menu_VisibleItemsChangedChanged(object sender, EventArgs e)
        {
            // A change in visible items is reported as an items-only MenuChanged, without
            // reloading the menu.
            OnMenuChanged(true);

        }

        private void Menu_LatchStateChanged(object sender, EventArgs e)
        {
            // Reads the current menu rather than the sender, and reports false when no menu is
            // current.
            IMenu currentMenu = CurrentMenu;
            if (currentMenu != null)
            {
                CurrentMenuLatched = currentMenu.Latched;
            }
            else
            {
                CurrentMenuLatched = false;
            }
        }

        #endregion

        #region InjectInput

        /// <summary>
        /// Multi-index form: the whole list counts as one range, with index, startIndex and
        /// endIndex all set to its first entry, so the list must hold at least one index (it is
        /// read before the lock is taken). The context, "{id}:{first index}:{group}", gets
        /// ":rootKeyClass" appended only when parameters are given. Each input that the current
        /// menu looks up runs the event; for any event except OnPreviewRangeSelect the pending
        /// range start is cleared and navigation follows. A Handled result stops the remaining
        /// inputs.
        /// </summary>
        public void InjectInput(InputSources source, MenuEventTypes eventType, String id, String group, List<int> indexList, String rootKeyClass, RangeSelectFilterHandler rangeSelectFilter, ActionParameter[] parameters)
        {
            ActionMenuBase input = null;
            String context = String.Format("{0}:{1}:{2}", id, indexList[0], group);
            ActionParameterDictionary inputParameters = new ActionParameterDictionary();
            if (parameters != null)
            {
                inputParameters = new ActionParameterDictionary(parameters);
                if (!String.IsNullOrEmpty(rootKeyClass))
                {
                    context = context + ":" + rootKeyClass;
                }
            }
            if (!Monitor.TryEnter(changeMenuLock, lockTimeout)) throw IncludeChangeMenuDescription(new TimeoutException("While waiting for inject input a timeout occurred. Only one thread may access inject input at a time and it was already in use."));
            try
            {
                SetChangeMenuDescription("InjectInput\n" +
                    $"Source: {source}\n" +
                    $"EventType: {eventType}\n" +
                    "ID: " + id + "\nGroup: " + group +
                    "\nIndex: " + String.Join(",", indexList) +
                    "\nRootKeyClass: " + rootKeyClass + "\nParams:\n\t" +
                    String.Join("\n\t", (parameters ?? new ActionParameter[0]).Select(p => $"{p.Id}: {p}")) +
                    "\nCurrentMenu: " + currentMenuId);
                inputParameters.Add(new ActionParameter("group", group));
                inputParameters.Add(new ActionParameter("indexList", indexList));
                inputParameters.Add(new ActionParameter("index", indexList[0]));
                inputParameters.Add(new ActionParameter("startIndex", indexList[0]));
                inputParameters.Add(new ActionParameter("endIndex", indexList[0]));
                inputParameters.Add(new ActionParameter("indexCount", indexList.Count));
                String inputType = null;
                if (inputParameters.TryGetValue("type", out ActionParameter typeParameter))
                {
                    inputType = typeParameter.Value as String;
                }
                if (CurrentMenu != null)
                {
                    // The filter may adjust the parameters for the range. It runs once before the
                    // lookup and again for each input, after eventType, inputId and CurrentMenu
                    // have been set.
                    if (rangeSelectFilter != null) rangeSelectFilter(group, indexList, inputParameters);
                    // The current menu is cast to Menu, so it must be one for input lookup.
                    foreach (MenuInput menuInput in ((Menu)CurrentMenu).LookupInputs(id, inputType))
                    {
                        input = menuInput;
                        inputParameters.Set(new ActionParameter("eventType", eventType));
                        inputParameters.Set(new ActionParameter("inputId", id));
                        inputParameters.Set(new ActionParameter("CurrentMenu", CurrentMenu));
                        if (rangeSelectFilter != null) rangeSelectFilter(group, indexList, inputParameters);
                        EventPropergation propagation = RunActions(input, context, eventType, inputParameters.ToArray());
                        if (eventType != MenuEventTypes.OnPreviewRangeSelect)
                        {
                            RangeSelectStartItem = MenuInputItemId.Empty;
                            NextMenu(input, parameters);
                        }
                        if (propagation == EventPropergation.Handled) break;
                    }
                }
            }
            catch (ObvolinMenuErrorBaseException e)
            {
                // Menu error exceptions go to HandleMenuException for the configured handler.
                // Other exceptions propagate after the finally clears the description and releases
                // the lock.
                HandleMenuException(e);
            }
            finally
            {
                SetChangeMenuDescription(null);
                Monitor.Exit(changeMenuLock);
            }
        }

        /// <summary>
        /// Single-index form, which also handles range selection for inputs whose dynamic range
        /// select is enabled. A button down with no pending start records keyClass, group and index
        /// as the start. The next button down on the same keyClass and group runs OnRangeSelect
        /// over every index from the start to this one. Example: start 3 and a down on 6 give
        /// indexList 3,4,5,6 with count 4; start 6 and a down on 3 give 6,5,4,3. A button up on the
        /// start index completes a one-item range.
        /// </summary>
        public void InjectInput(InputSources source, MenuEventTypes eventType, String id, String group, int index, String rootKeyClass, RangeSelectFilterHandler rangeSelectFilter, params ActionParameter[] parameters)
        {
            ActionMenuBase input;
            Boolean rangeCompleted = false;
            ActionParameterDictionary inputParameters = new ActionParameterDictionary(parameters);
            String context = String.Format("{0}:{1}:{2}", id, index, group);
            if (!String.IsNullOrEmpty(rootKeyClass))
            {
                context = context + ":" + rootKeyClass;
            }
            if (!Monitor.TryEnter(changeMenuLock, lockTimeout)) throw IncludeChangeMenuDescription(new TimeoutException("While waiting for inject input a timeout occurred. Only one thread may access inject input at a time and it was already in use."));
            try
            {
                try
                {
                    SetChangeMenuDescription("InjectInput\n" +
                        $"Source: {source}\n" +
                        $"EventType: {eventType}\n" +
                        "ID: " + id + "\nGroup: " + group + "\n" +
                        $"Index: {index}\n" +
                        "RootKeyClass: " + rootKeyClass + "\nParams:\n\t" +
                        String.Join("\n\t", parameters.Select(p => $"{p.Id}: {p}")) +
                        "\nCurrentMenu: " + currentMenuId);
                    inputParameters.Add(new ActionParameter("eventType", eventType));
                    inputParameters.Add(new ActionParameter("inputId", id));
                    inputParameters.Add(new ActionParameter("group", group));
                    inputParameters.Add(new ActionParameter("index", index));
                    String keyClass;
                    if (inputParameters.TryGetValue("keyClass", out ActionParameter keyClassParameter))
                    {
                        keyClass = keyClassParameter.Value as String;
                    }
                    else
                    {
                        keyClass = id;
                    }
                    // An index suffix is stripped so that keys of one class share a range, and
                    // leading or trailing dots are trimmed. Example: id "Key.5" with index 5
                    // becomes "Key".
                    if (keyClass.EndsWith(index.ToString()))
                    {
                        keyClass = keyClass.Substring(0, keyClass.Length - index.ToString().Length).Trim('.');
                    }
                    String inputType = null;
                    if (inputParameters.TryGetValue("type", out ActionParameter typeParameter))
                    {
                        inputType = typeParameter.Value as String;
                    }
                    if (CurrentMenu != null)
                    {
                        foreach (MenuInput menuInput in ((Menu)CurrentMenu).LookupInputs(id, inputType))
                        {
                            input = menuInput;
                            Boolean rangeSelectEnabled = menuInput.GetDynamicRangeSelectEnabled(inputParameters.ToArray());
                            if (rangeSelectEnabled)
                            {
                                // Any down or up while a start is pending clears the start in the
                                // finally block, whether or not it completed a range.
                                if (!RangeSelectStartItem.IsEmpty() && (eventType == MenuEventTypes.OnButtonDown || eventType == MenuEventTypes.OnButtonUp))
                                {
                                    try
                                    {
                                        if (keyClass == RangeSelectStartItem.Id && group == RangeSelectStartItem.Group)
                                        {
                                            List<int> rangeIndexes = new List<int>();
                                            if (eventType == MenuEventTypes.OnButtonDown)
                                            {
                                                if (RangeSelectStartItem.Index <= index)
                                                {
                                                    for (int i = RangeSelectStartItem.Index; i <= index; i++) rangeIndexes.Add(i);
                                                }
                                                else
                                                {
                                                    for (int i = RangeSelectStartItem.Index; i >= index; i--) rangeIndexes.Add(i);
                                                }
                                                rangeCompleted = true;
                                            }
                                            else if (eventType == MenuEventTypes.OnButtonUp && RangeSelectStartItem.Index == index)
                                            {
                                                rangeIndexes.Add(index);
                                                rangeCompleted = true;
                                            }
                                            if (rangeCompleted)
                                            {
                                                inputParameters.Set(new ActionParameter("startIndex", RangeSelectStartItem.Index));
                                                inputParameters.Set(new ActionParameter("endIndex", index));
                                                inputParameters.Set(new ActionParameter("indexList", rangeIndexes));
                                                inputParameters.Set(new ActionParameter("indexCount", rangeIndexes.Count));
                                                inputParameters.Set(new ActionParameter("CurrentMenu", CurrentMenu));
                                                if (rangeSelectFilter != null) rangeSelectFilter(group, rangeIndexes, inputParameters);
                                                RunActions(input, context, MenuEventTypes.OnRangeSelect, inputParameters.ToArray());
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        RangeSelectStartItem = MenuInputItemId.Empty;
                                    }
                                }
                                else if (eventType == MenuEventTypes.OnButtonDown)
                                {
                                    // Starting a range leaves rangeCompleted false, so after the
                                    // loop the button down is also replayed as an ordinary
                                    // OnSelect.
                                    RangeSelectStartItem = new MenuInputItemId(keyClass, group, index);
                                }
                                else if (eventType == MenuEventTypes.OnRangeSelect)
                                {
                                    // An OnRangeSelect injected from outside counts as a completed
                                    // range, so navigation follows it.
                                    rangeCompleted = true;
                                }
                            }
                            inputParameters.Set(new ActionParameter("CurrentMenu", CurrentMenu));
                            EventPropergation propagation = RunActions(input, context, eventType, inputParameters.ToArray());
                            if (eventType != MenuEventTypes.OnPreviewRangeSelect)
                            {
                                // Navigation follows OnSelect for ordinary inputs and only a
                                // completed range for range-select inputs, so a button down that
                                // merely starts a range doesn't move the menu.
                                if ((!rangeSelectEnabled && eventType == MenuEventTypes.OnSelect) || (rangeSelectEnabled && rangeCompleted))
                                {
                                    NextMenu(input, parameters);
                                }
                            }
                            if (propagation == EventPropergation.Handled) break;
                        }
                    }
                }
                catch (ObvolinMenuErrorBaseException e)
                {
                    RangeSelectStartItem = MenuInputItemId.Empty;
                    HandleMenuException(e);
                }
                if (eventType == MenuEventTypes.OnButtonDown && !rangeCompleted)
                {
                    // The replay goes through this same method with no rootKeyClass.
                    // changeMenuLock is re-entered on the same thread, and since the replay is an
                    // OnSelect, it doesn't replay again.
                    InjectInput(InputSources.Menu, MenuEventTypes.OnSelect, id, group, index, null, rangeSelectFilter, parameters);
                }
            }
            finally
            {
                SetChangeMenuDescription(null);
                Monitor.Exit(changeMenuLock);
            }
        }

        [MenuAction("Menu.HighlightClear", typeof(VoidHandler), null, false, MenuAPIVisibility.Included)]
        public void ClearHighlight()
        {
            // Only Items are unhighlighted; prompts keep their state.
            foreach (MenuItem item in CurrentMenu.Items)
            {
                item.Highlight = false;
            }
        }

        [MenuAction("Menu.ClearCurrentMenuFilterText", typeof(VoidHandler), null, false, MenuAPIVisibility.Included)]
        public void ClearMenuFilterText()
        {
            ClearMenuFilterText(CurrentMenu);
        }

        [MenuAction("Menu.ClearMenuFilterText", typeof(StringHandler), null, false, MenuAPIVisibility.Included)]
        [MenuDebug( typeof(CallMenuScriptDebugger))]
        public void ClearMenuFilterText(String menuId)
        {
            ValidateMenu(menuId);
            // Validation throws for unknown ids, so the static overload's null check only matters
            // for the current-menu form.
            ClearMenuFilterText(Library[menuId]);
        }

        private static void ClearMenuFilterText(IMenu menu)
        {
            if (menu != null)
            {
                menu.ClearFilterString();
            }
        }

        [MenuAction("Menu.HasSingleItem", typeof(TestHandler), null, false, MenuAPIVisibility.Included)]
        public Boolean MenuHasSingleItem()
        {
            // Counts every entry in Items; GetItemCount counts VisibleItems instead.
            return CurrentMenu.Items.Count == 1;
        }

        delegate int GetIntHandler();

        [MenuAction("Menu.GetItemCount", typeof(GetIntHandler), null, false, MenuAPIVisibility.Included)]
        public int GetItemCount()
        {
            // Returns 0 when there is no current menu or it has no visible item list.
            return CurrentMenu?.VisibleItems?.Count ?? 0;
        }

        #endregion

        #region RangeSelect

        /// <summary>
        /// The pending range start set by a button down on a range-select input; Empty means no
        /// range is in progress. It is cleared by the next button down or up, by any multi-index
        /// input other than a preview, and by menu errors during input.
        /// </summary>
        public MenuInputItemId RangeSelectStartItem
        {
            get
            {
                return rangeSelectStartItem;
            }
            set
            {
                rangeSelectStartItem = value;
            }
        }

        private MenuInputItemId rangeSelectStartItem = MenuInputItemId.Empty;

        /// <summary>
        /// Recorded with each removal in the stack's RemovedItems queue; OnMenuExited reads it to
        /// choose whether OnAccendOut runs.
        /// </summary>
        public enum RemovalReason
        {
            Normal,
            EnsureSingleton,
            MutexMenu,
            MaximumStackLevel,
            // the window stacks' reasons (048)
            OverlayMoved,
            CloseButton,
            Removed
        }

        #endregion

        #region OnItemSelected

        /// <summary>
        /// Raised after a selection's actions have run and its navigation has been requested, only
        /// for selections this stack handles.
        /// </summary>
        public event EventHandler<MenuItemSelectedEventArgs> ItemSelected;

        #endregion

        #region FinalLoad

        /// <summary>
        /// Pushes this stack's main menu if it holds fewer than MinimumStackLevel entries, and
        /// throws if that didn't help, for example when no main menu names this stack. The second
        /// check relies on the push running at once, which happens only when no menu change lock is
        /// held.
        /// </summary>
        public virtual void FinalLoad()
        {
            if (Stack.Count < MinimumStackLevel) EnterMainMenu();
            if (Stack.Count < MinimumStackLevel) throw new ObvolinMenuException("Couldn't initialise menu stack - no main menu was found for stack " + Id);
        }

        #endregion

        #region EnterMainMenu

        /// <summary>
        /// Pushes the first menu of type mainMenu whose StackId equals this stack's id and stops;
        /// nothing happens when none matches.
        /// </summary>
        public virtual void EnterMainMenu()
        {
            foreach (String mmId in Library.GetMenusOfType("mainMenu"))
            {
                MainMenu mm = Library[mmId] as MainMenu;
                if (mm.StackId == Id)
                {
                    PushMenu(mmId);
                    return;
                }
            }
        }

        public void EnsureMainMenu()
        {
            // Queued, and it tests for an empty stack rather than MinimumStackLevel, so it only
            // fills a completely empty stack.
            SetPendingMenuChange(()=> { if (Stack.Count < 1) EnterMainMenu(); });
        }

        #endregion

        #region Close

        /// <summary>
        /// Switches, through NewMainMenu, to the first shutdownMenu assigned to this stack, which
        /// clears the stack; nothing happens when none matches.
        /// </summary>
        public void Close()
        {
            foreach (String mmId in Library.GetMenusOfType("shutdownMenu"))
            {
                if (Library[mmId] is MainMenu mm && mm.StackId == Id)
                {
                    NewMainMenu(mmId);
                    return; // We don't want to go though all the shutdown menus, will overwrite the earlier ones
                }
            }
        }

        #endregion

        #region ValidateStackId

        protected void ValidateStackId(String stackId)
        {
            MenuSystem.ValidateStackId(stackId);
        }

        #endregion

        #region LoadNode

        public void LoadStackMenus(XmlNode stackNode)
        {
            // The manager loads the node's menus and associates them with this stack's id.
            MenuSystem.LoadMenus(stackNode, Id);
        }

        #endregion

        #endregion

        #region Locking CallbackData (Enable)

        public bool EnabledForInput
        {
            get
            {
                return enabledForInput;
            }
            set
            {
                if (enabledForInput != value)
                {
                    enabledForInput = value;
                }
            }
        }

        #endregion


        private bool enabledForInput;
        private bool enabled = true;

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // Only an actual change triggers disabling or enabling, and both are queued
                // changes.
                if (enabled != value)
                {
                    enabled = value;
                    if (enabled)
                    {
                        EnableStack();
                    }
                    else
                    {
                        DisableStack();
                    }
                }
            }
        }

        /// <summary>
        /// Pops everything above MinimumStackLevel into disabledMenus, top first, clears the
        /// current menu's group filter and reloads. Example: stack A,B,C with C on top and minimum
        /// 1 stores C then B, leaving A.
        /// </summary>
        private void DisableStack()
        {
            SetPendingMenuChange(() =>
            {
                LockMenuChanges();
                try
                {
                    lock (menuStackLock)
                    {
                        while (Stack.Count > MinimumStackLevel)
                        {
                            disabledMenus.Add (Stack.Pop());
                        }
                    }
                    if (CurrentMenu != null) CurrentMenu.GroupFilterId = string.Empty;
                    UpdateCurrentMenu(true, false);
                }
                finally
                {
                    UnlockMenuChanges();
                }
            });
        }

        /// <summary>
        /// Menus popped by DisableStack, top first; EnableStack pushes them back from the end of
        /// the list, so their original order returns.
        /// </summary>
        List<string> disabledMenus = new List<string>();

        /// <summary>
        /// Pushes the saved menus from last to first (B then C in the example above), restoring
        /// A,B,C. A menu the plugins now refuse is dropped rather than kept. These pushes skip
        /// maximum-level trimming and don't set owners.
        /// </summary>
        private void EnableStack()
        {
            SetPendingMenuChange(() =>
            {
                LockMenuChanges();
                try
                {
                    lock (menuStackLock)
                    {
                        while (disabledMenus.Count > 0)
                        {
                            if (MenuSystem.PluginManager.CanPushMenu(this, disabledMenus[disabledMenus.Count - 1]))
                            {
                                Stack.Push(disabledMenus[disabledMenus.Count - 1]);
                            }
                            disabledMenus.RemoveAt(disabledMenus.Count - 1);
                        }
                    }
                    UpdateCurrentMenu(true, false);
                }
                finally
                {
                    UnlockMenuChanges();
                }
            });
        }

        /// <summary>
        /// Passes the message, the exception and every Data entry as parameters to the handler
        /// registered under the exception's full type name. A scripted handler action runs with
        /// OnCaught; a scriptless one navigates through NextMenu. Without a registered handler
        /// nothing further happens.
        /// </summary>
        internal void HandleMenuException(ObvolinMenuErrorBaseException e)
        {
            List<ActionParameter> parameters = new List<ActionParameter>();
            parameters.Add(new ActionParameter("message", e.Message));
            parameters.Add(new ActionParameter("exceptionObject", e));
            foreach (DictionaryEntry entry in e.Data)
            {
                parameters.Add(new ActionParameter(entry.Key.ToString(), entry.Value));
            }
            MenuErrorHandler handler = MenuSystem.ErrorHandlerLibrary.Items(e.GetType().FullName);
            if (handler != null)
            {
                if (handler.Action.HasScript)
                {
                    RunAction(handler.Action, MenuEventTypes.OnCaught, parameters.ToArray());
                }
                else
                {
                    NextMenu(handler.Action, parameters.ToArray());
                }
            }
        }

        private void Menu_RefreshDisplay(object sender, EventArgs e)
        {
            // Only a refresh request from the current menu reloads. It calls UpdateCurrentMenu
            // directly and forced, so a menu change lock doesn't defer it.
            if (CurrentMenu == (IMenu)sender) UpdateCurrentMenu(true, false);
        }

        #region MenuItem Select

        private void item_Selected(object sender, MenuItemSelectedEventArgs e)
        {
            
            // Handles only selections that name this stack or no stack. Under a menu change lock
            // it runs the current menu's OnSelect events, then each of the item's events with
            // OnSelect as filter, then the item's MoveAfter and links. If the item did nothing,
            // the current menu's own navigation rules apply. TryNextMenu's pops happen at once;
            // changes queued meanwhile run when finally releases the lock.
            if (sender is MenuItem)
            {
                if (String.IsNullOrEmpty(e.CallingStackId) || e.CallingStackId == this.Id)
                {

                    MenuItem callbackData = (MenuItem)sender; // Items passed to this function are always MenuItems
                    try
                    {
                        LockMenuChanges();
                        RunActions((ActionMenuBase)CurrentMenu, String.Empty, MenuEventTypes.OnSelect, new ActionParameter("CurrentMenu", CurrentMenu), new ActionParameter("SelectedMenuItem", callbackData), new ActionParameter("SelectedMenuItemId", callbackData.Id));
                        foreach (MenuEvent action in callbackData.Events)
                        {
                            RunAction(action, MenuEventTypes.OnSelect, new ActionParameter("CurrentMenu", CurrentMenu), new ActionParameter("SelectedMenuItem", callbackData), new ActionParameter("SelectedMenuItemId", callbackData.Id));
                        }
                        if (!TryNextMenu(callbackData)) NextMenu((ActionMenuBase)CurrentMenu, new ActionParameter("CurrentMenu", CurrentMenu), new ActionParameter("SelectedMenuItem", callbackData), new ActionParameter("SelectedMenuItemId", callbackData.Id));
                        if (ItemSelected != null) ItemSelected(sender, e);
                    }
                    catch (ObvolinMenuErrorBaseException ex)
                    {
                        HandleMenuException(ex);
                    }

                    finally
                    {
                        UnlockMenuChanges();
                    }

                }
            }

        }

        #endregion

        #region MenuItem PageChanged

        private void item_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Queued. When it runs, the old page's OnLeaveView actions run and its events are
            // unwired, menu extensions are told of the change, and the new page is wired and runs
            // its OnEnterView actions. Keyboard editing then moves from the old page's text input
            // to the first one shown in the menu.
            SetPendingMenuChange(() =>
            {
                LockMenuChanges();
                try
                {
                    if (e.OldPage != null)
                    {
                        foreach (MenuEvent action in e.OldPage.Events)
                        {
                            RunAction(action, MenuEventTypes.OnLeaveView, new ActionParameter("CurrentMenu", CurrentMenu));
                        }
                        this.UnWireActions(e.OldPage);
                    }
                    if (CurrentMenu != null)
                    {
                        foreach (IMenuExtension extension in CurrentMenu.Extensions.Values) extension.OnItemPageChange(e);
                    }
                    this.WireUpEvents(CurrentMenu, e.NewPage);
                    this.ItemPageEntersView(e.NewPage);
                    TextEditor.Instance.EndEdit((e.OldPage as MenuCaptionPage)?.PageCaption?.TextInputInfo);
                    EditTextInput(CurrentMenu);
                }
                finally
                {
                    UnlockMenuChanges();
                }
            });
        }

        /// <summary>
        /// The keyboard edits the text input of the menu's first prompt, else first item, that shows one.
        /// </summary>
        private static void EditTextInput(IMenu menu)
        {
            // Prompts are searched before items. With no menu, the null-conditional yields null
            // and nothing is edited.
            var textInput = menu?.Prompts.Concat(menu.Items).Select(item => item.CurrentCaptionPage?.PageCaption?.TextInputInfo).FirstOrDefault(info => info != null);
            if (textInput != null)
            {
                TextEditor.Instance.Edit(textInput);
            }
        }

        private void ItemPageEntersView(ActionMenuItemPage newPage)
        {
            // Runs each of the page's events with OnEnterView as the filter, passing the current
            // menu.
            foreach (MenuEvent action in newPage.Events)
            {
                RunAction(action, MenuEventTypes.OnEnterView, new ActionParameter("CurrentMenu", CurrentMenu));
            }
        }

        #endregion

        #endregion

        #region IDisposable Members

        public event EventHandler Disposed;

        /// <summary>
        /// Raises Disposed while the stack is still attached, then detaches the manager, which
        /// disposes the executor through the Executor setter; the last assignment then finds the
        /// executor already null.
        /// </summary>
        public void Dispose()
        {
            if (Disposed != null) Disposed(this, EventArgs.Empty);
            MenuSystem = null;
            Executor = null;
        }

        #endregion

        #region LeavingStack
        
        public event EventHandler LeavingMenu;
        private void OnLeavingMenu()
        {
            if (LeavingMenu != null) LeavingMenu(this, EventArgs.Empty);
        }

        #endregion

        #region MenuChanged

        public event EventHandler<MenuChangedEventArgs> MenuChanged;

        /// <summary>
        /// updateItemsOnly tells listeners whether only the item list changed (visible items or an
        /// items refresh) rather than the whole menu.
        /// </summary>
        protected virtual void OnMenuChanged(Boolean updateItemsOnly)
        {
            if (MenuChanged != null)
            {
                MenuChanged(this, new MenuChangedEventArgs(updateItemsOnly));
            }
        }

        #endregion

        #region EnteringStack

        /// <summary>
        /// Raised from SetCurrentMenu after the id, latch and name are updated and before the
        /// OnLoaded actions run.
        /// </summary>
        public event EventHandler EnteringMenu;
        private void OnEnteringMenu()
        {
            if (EnteringMenu != null) EnteringMenu(this, EventArgs.Empty);
        }

        #endregion
    }
}
