using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Collections;

namespace Weltezo.General.IconLibrary
{
    /// <summary>
    /// A IconHistoryList is ferred to as a *Queue*.
    /// 
    /// IconHistoryList can store a limited number of items: one it gets past the Max Length items-- items are removed from the top of the queue, giving each
    /// newly added item more prominance and importance than the previously added item.
    /// </summary>
    public class IconHistoryList : IEnumerable<string>, ICollection
    {
        /// <summary>
        /// The default Length is 10, and the library base also sets it to 10 explicitly.
        /// </summary>
        public IconHistoryList() {
            this.Length = 10; //Institute a default queue length
        }

        public int Length { get; set; }

        private Queue<string> queue = new Queue<string>();

        /// <summary>
        /// Enqueue adds a file name to the queue-- but in this case,
        /// it first checks if the item already exists and, if it finds it, deletes it  and adds 
        /// it to the end of the queue.
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(string item) {
            Enqueue(item, false);
        }

        /// <summary>
        /// Enqueue adds a file name to the queue-- the caller determines whether to remove then append
        /// or just append (i.e., if the item already exists, does the caller want a duplicate or re-ordering)
        /// </summary>
        /// <param name="item"></param>
        /// <param name="ignoreExisting"></param>
        public void Enqueue(string item, bool ignoreExisting) {
            // With ignoreExisting false, an item that is already present moves to the newest end
            // instead of appearing twice.
            if(!ignoreExisting) {
                Remove(item);
            }
            queue.Enqueue(item);
            // TrimLength always ends with Save, so every Enqueue writes the file even when nothing
            // was dropped.
            TrimLength();
        }

        public string Dequeue() {
            string item = queue.Dequeue();

            Save();

            return item;
        }

        public string Peek() {
            return queue.Peek();
        }
        public void Clear() {
            queue.Clear();
            Save();
        }

        public bool Contains(string item) {
            return queue.Contains(item);
        }

        private void TrimLength() {
            // The oldest items leave first. If Length is zero or negative, the queue is emptied
            // after each add.
            while(queue.Count > Length)
            {
                // Trimming dequeues directly and does not go through Dequeue, so Save runs only
                // once, after the loop.
                queue.Dequeue();
            }

            Save();
        }
        /// <summary>
        /// The path and file to save the queue (history) to
        /// </summary>
        public string Filename { get; set; }

        public void Save() {
            // With no Filename set, the history stays in memory only and Save does nothing.
            if(this.Filename != null) {
                // Codacy Fix: Wrap XML Settings & Writer in "using" statements
                // to ensure Dispose is called at time of scope exit.
                var xmlsettings = new XmlWriterSettings { Indent = false };
                using (var writer = XmlWriter.Create(Filename, xmlsettings)) {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("history");

                    // Items are written oldest first, so reloading them in document order keeps
                    // the queue order.
                    foreach (var item in this)
                    {
                        writer.WriteElementString("item", item);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }
            }
        }

        public void Load() {
            // The queue is cleared before the file check, so a missing file leaves an empty
            // history rather than the old items.
            queue.Clear();
            if(this.Filename != null && File.Exists(Filename)) {
                try {
                    var doc = new XmlDocument();
                    // With no resolver, external entities and DTDs in the file are not fetched.
                    doc.XmlResolver = null;
                    doc.Load(Filename);
                    foreach(XmlNode node in doc.SelectNodes("history/item")) {
                        // Loaded items go straight into the queue, so a longer file is neither
                        // trimmed nor deduplicated until the next Enqueue.
                        queue.Enqueue(node.InnerText);
                    }
                }
                catch(Exception ex) {
                    //File is corrupt. Delete the file and start over
                    try {
                        // A file that cannot be read is deleted before the error is rethrown, so
                        // the next Load starts empty.
                        File.Delete(Filename);
                    }
                    catch(Exception deleteEx) {
                        throw new ApplicationException("Failed to clean up Icon Library history file: " + Filename, deleteEx);
                    }

                    throw new ApplicationException(String.Format("Failed to read Icon Library history file: {0}", Filename), ex);
                }
           }
        }

        private void Remove(string item) {
            if(queue.Contains(item)) {
                // The queue is rebuilt without every copy of the item, keeping the order of the
                // rest.
                List<string> updated = @queue.Where(x => x != item).ToList();

                queue.Clear();

                updated.ForEach(x =>
                {
                    queue.Enqueue(x);
                });

                Save();
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            // The cast works because the enumerator of Queue<string> implements
            // IEnumerator<string>.
            return (IEnumerator<string>)queue.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)queue).GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)queue).CopyTo(array, index);
        }

        public int Count
        {
            get { return queue.Count(); }
        }

        public bool IsSynchronized
        {
            get { return ((ICollection)queue).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)queue).SyncRoot; }
        }
    }
}
