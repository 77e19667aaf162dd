/*
 * Provides a shared folder layout and a recent-icon history for icon libraries; derived classes
 * supply the lookups. The constructor first lays out the paths, then builds a ten-entry history
 * saved to History.xml under the archive path. This order is required because the history filename
 * depends on ArchivePath. The history stores icon ids, and GetHistory turns each one back into an
 * icon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Weltezo.General.IconLibrary
{
    public abstract class IconLibraryBase<TIcon> where TIcon : IScribbleIcon
    {
        public abstract TIcon Get(string id, bool useWork, bool useUser, bool useFactory);
        public abstract IEnumerable<TIcon> GetTagIcons(string tag, bool useWork, bool useUser, bool useFactory);

        // Paths tot use when defining the Icon Library, it's locations and resources
        protected string IconLibraryPath;
        protected string WorkDirectoryPath;
        protected string DefaultFactoryLibraryPath;
        protected string UserLibraryPath;

        protected string ArchivePath { get; set; }

        public string FactoryLibraryPath { get; protected set; }

        private IconHistoryList history;

        public IconLibraryBase() {
            InitializeLibraryPaths();

            history = new IconHistoryList
            {
                Length = 10,
                Filename = Path.Combine(ArchivePath, "History.xml"),
            };
        }

        /// <summary>
        /// Overrides run from the base constructor, before the derived constructor body.
        /// FactoryLibraryPath starts equal to the default, but subclasses can repoint it later.
        /// </summary>
        protected virtual void InitializeLibraryPaths(string rootPath = "") {
            if (string.IsNullOrEmpty(rootPath)) {
                // Example: ApplicationData\Weltezo\Icon Library, with WorkingSet and Archive
                // inside, and Factory and User inside Archive.
                rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Weltezo\Icon Library");
            }
            this.IconLibraryPath = rootPath;
            this.WorkDirectoryPath = Path.Combine(IconLibraryPath, "WorkingSet");
            this.ArchivePath = Path.Combine(IconLibraryPath, "Archive");
            this.DefaultFactoryLibraryPath = Path.Combine(ArchivePath, "Factory");
            this.FactoryLibraryPath = this.DefaultFactoryLibraryPath;
            this.UserLibraryPath = Path.Combine(ArchivePath, "User");
        }

        public TIcon Get(string id) {
             return this.Get(id, true, true, true);
        }

        public void ReloadHistory()
        {
            // Clears the in-memory ids before reading. If the file is corrupt, it is deleted and
            // an ApplicationException is thrown.
            this.history.Load();
        }

        public void AddToHistory(TIcon icon)
        {
            // Re-adding an existing id moves it to the newest end. Past ten ids, the oldest is
            // dropped, and the file is rewritten each time.
            this.history.Enqueue(icon.Id);
        }

        public IEnumerable<TIcon> GetHistory()
        {
            // Lookups are lazy, searching work, user and factory when enumerated. Ids that no
            // longer resolve to an icon are skipped.
            return this.history.Select<string, TIcon>(
                i => this.Get(i)).Where(p => p != null);
        }
    }
}
