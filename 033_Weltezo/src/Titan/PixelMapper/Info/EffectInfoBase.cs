using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// An item of an effect tree (a timeline and its tracks and triggers, a stage object…): menu
    /// properties with an id and a type, a path from the root of its tree, and children that
    /// derived types hold. Loads from and saves to XML as an element named after its type with an
    /// id attribute, its properties and its children's collections; syncs from another copy of the
    /// same item.
    /// </summary>
    public abstract class EffectInfoBase : PropertyObject
    {
        private const string IdAttributeName = "id";
        private const string PropertiesXmlNodeName = "properties";

        private int id;
        private EffectPath path = new EffectPath();

        /// <summary>
        /// The type name; an element of this name holds the item in XML.
        /// </summary>
        public abstract string TypeId { get; }

        /// <summary>
        /// The item's name as shown to the user; its type name unless the kind names itself.
        /// </summary>
        public virtual string DisplayName
        {
            get { return TypeId; }
        }

        public virtual int Id
        {
            get { return id; }
            set
            {
                id = value;
                CheckPath();
            }
        }

        /// <summary>
        /// The path of this item; setting it also sets the paths of the children. An item that
        /// has not been placed in a tree is the root of its own: its path is its type and id.
        /// </summary>
        public EffectPath Path
        {
            get { return path.Count > 0 ? path : new EffectPath().PushHead(TypeId, Id); }
            set
            {
                path = value ?? new EffectPath();
                UpdateChildPaths(path);
            }
        }

        /// <summary>
        /// Raised when the item's children change.
        /// </summary>
        public event EventHandler ElementChanged;

        protected void RaiseElementChanged()
        {
            ElementChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the head of the path, and the children's paths, on this item's id once the id
        /// changes.
        /// </summary>
        protected void CheckPath()
        {
            if (path.Count == 0)
            {
                UpdateChildPaths(Path);
            }
            else if (path.HeadType == TypeId && path.HeadId != Id)
            {
                Path = path.WithHeadId(Id);
            }
        }

        /// <summary>
        /// Takes the id and every property value of the source.
        /// </summary>
        public virtual void Sync(EffectInfoBase source)
        {
            Id = source.Id;
            foreach (var property in source.GetProperties())
            {
                TrySetProperty(property.Id, property.Value, MenuPropertyAuthorCredentials.System);
            }
        }

        /// <summary>
        /// Takes the source's values; derived types also bring their children in line, making
        /// missing children with the factory (type name to new item).
        /// </summary>
        public virtual void Sync(EffectInfoBase source, Func<string, EffectInfoBase> objectFactory)
        {
            Sync(source);
            if (source.GetType() == GetType())
            {
                for (int i = 0; i < childLists.Count; i++)
                {
                    var children = childLists[i];
                    SyncChildren(children.Items().ToList(), source.childLists[i].Items().ToList(), children.Add, children.Remove, objectFactory);
                }
            }
        }

        /// <summary>
        /// Makes the children list match the source's, child by child on type and id: a child both
        /// have is synced, one only the source has is made and added, one only this has is deleted.
        /// </summary>
        protected void SyncChildren<T>(IList<T> children, IList<T> sourceChildren, Action<T> add, Action<T> delete, Func<string, EffectInfoBase> objectFactory)
            where T : EffectInfoBase
        {
            foreach (var child in children.Where(c => FindChild(sourceChildren, c.TypeId, c.Id) == null).ToList())
            {
                delete(child);
            }

            foreach (var sourceChild in sourceChildren)
            {
                var child = FindChild(children, sourceChild.TypeId, sourceChild.Id);
                if (child == null)
                {
                    child = (T)objectFactory(sourceChild.TypeId);
                    child.Sync(sourceChild, objectFactory);
                    add(child);
                }
                else
                {
                    child.Sync(sourceChild, objectFactory);
                }
            }
        }

        /// <summary>
        /// Reads the id, the properties and the children from the item's element.
        /// </summary>
        public void Load(XPathNavigator node, MenuLanguage language, Func<string, EffectInfoBase> objectFactory)
        {
            int value;
            if (int.TryParse(node.GetAttribute(IdAttributeName, string.Empty), out value))
            {
                Id = value;
            }

            var properties = node.SelectSingleNode(PropertiesXmlNodeName);
            if (properties != null)
            {
                Properties.LoadXml(properties, language);
            }

            LoadChildren(node, language, objectFactory);
        }

        /// <summary>
        /// Writes the item as an element named after its type.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(TypeId);
            writer.WriteAttributeString(IdAttributeName, Id.ToString());
            writer.WriteStartElement(PropertiesXmlNodeName);
            Properties.SaveXml(writer);
            writer.WriteEndElement();
            SaveChildren(writer);
            writer.WriteEndElement();
        }

        protected virtual void LoadChildren(XPathNavigator node, MenuLanguage language, Func<string, EffectInfoBase> objectFactory)
        {
            foreach (var children in childLists)
            {
                foreach (var child in LoadChildren<EffectInfoBase>(node, language, children.NodeName, Path, objectFactory))
                {
                    children.Add(child);
                }
            }
        }

        protected virtual void SaveChildren(XmlWriter writer)
        {
            foreach (var children in childLists)
            {
                SaveChildren(writer, children.NodeName, children.Items());
            }
        }

        /// <summary>
        /// The lists of children registered by derived types: each is saved under its own element,
        /// and synced, walked, searched and kept on this item's path.
        /// </summary>
        private readonly List<ChildList> childLists = new List<ChildList>();

        private sealed class ChildList
        {
            public string NodeName;
            public Func<IEnumerable<EffectInfoBase>> Items;
            public Action<EffectInfoBase> Add;
            public Action<EffectInfoBase> Remove;
        }

        /// <summary>
        /// Registers a list of children, saved under the named element.
        /// </summary>
        protected void RegisterChildren<T>(string nodeName, IList<T> children)
            where T : EffectInfoBase
        {
            childLists.Add(new ChildList
            {
                NodeName = nodeName,
                Items = () => children,
                Add = child => AddChild(children, (T)child),
                Remove = child => RemoveChild(children, (T)child),
            });
        }

        /// <summary>
        /// Adds a child below this item and raises ElementChanged.
        /// </summary>
        protected void AddChild<T>(IList<T> children, T child)
            where T : EffectInfoBase
        {
            children.Add(child);
            child.Path = Path.PushHead(child.TypeId, child.Id);
            RaiseElementChanged();
        }

        /// <summary>
        /// Removes a child and raises ElementChanged; false when it was not there.
        /// </summary>
        protected bool RemoveChild<T>(IList<T> children, T child)
            where T : EffectInfoBase
        {
            bool removed = children.Remove(child);
            RaiseElementChanged();
            return removed;
        }

        /// <summary>
        /// Writes the item, with its children, as a blob that ReadBlob reads back.
        /// </summary>
        protected void WriteBlob(BinaryWriter writer)
        {
            var text = new StringWriter();
            using (var xml = XmlWriter.Create(text))
            {
                Save(xml);
            }
            writer.Write(text.ToString());
        }

        /// <summary>
        /// Reads an item that WriteBlob wrote, as the kind named by its element.
        /// </summary>
        protected static EffectInfoBase ReadBlob(BinaryReader reader)
        {
            var node = new XPathDocument(new StringReader(reader.ReadString())).CreateNavigator();
            node.MoveToFirstChild();
            var item = EffectInfoFactory.CreateInfoObject(node.Name);
            item.Load(node, new MenuLanguage(), EffectInfoFactory.CreateInfoObject);
            return item;
        }

        /// <summary>
        /// Reads the children held in the named collection element, each made by the factory from
        /// its element name, with its path below the parent's.
        /// </summary>
        protected IEnumerable<T> LoadChildren<T>(XPathNavigator node, MenuLanguage language, string collectionNodeName, EffectPath parentPath, Func<string, EffectInfoBase> objectFactory)
            where T : EffectInfoBase
        {
            var children = new List<T>();
            var collection = node.SelectSingleNode(collectionNodeName);
            if (collection == null)
            {
                return children;
            }

            foreach (XPathNavigator childNode in collection.SelectChildren(XPathNodeType.Element))
            {
                var child = (T)objectFactory(childNode.Name);
                child.Load(childNode, language, objectFactory);
                child.Path = parentPath.PushHead(child.TypeId, child.Id);
                children.Add(child);
            }
            return children;
        }

        protected void SaveChildren<T>(XmlWriter writer, string collectionNodeName, IEnumerable<T> children)
            where T : EffectInfoBase
        {
            writer.WriteStartElement(collectionNodeName);
            foreach (var child in children)
            {
                child.Save(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Calls the action on this item, then (in derived types) on each child's tree.
        /// </summary>
        public virtual void WalkTree(Action<EffectInfoBase> action)
        {
            action(this);
            foreach (var child in childLists.SelectMany(c => c.Items()).ToList())
            {
                child.WalkTree(action);
            }
        }

        /// <summary>
        /// The direct child of the given type and id, or null.
        /// </summary>
        protected virtual EffectInfoBase FindChild(string type, int id)
        {
            return FindChild(childLists.SelectMany(c => c.Items()), type, id);
        }

        protected static T FindChild<T>(IEnumerable<T> children, string type, int id)
            where T : EffectInfoBase
        {
            return children.FirstOrDefault(c => c.TypeId == type && c.Id == id);
        }

        /// <summary>
        /// Sets the children's paths below the given path of this item.
        /// </summary>
        protected virtual void UpdateChildPaths(EffectPath path)
        {
            foreach (var children in childLists)
            {
                UpdateChildPaths(children.Items(), path);
            }
        }

        protected static void UpdateChildPaths<T>(IEnumerable<T> children, EffectPath path)
            where T : EffectInfoBase
        {
            foreach (var child in children)
            {
                child.Path = path.PushHead(child.TypeId, child.Id);
            }
        }
    }
}
