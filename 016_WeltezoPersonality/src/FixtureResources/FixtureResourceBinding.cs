using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Weltezo.Personality.FixtureResources
{
    /// <summary>
    /// A reference by id from an element of a personality to an item of a resource library. An
    /// empty id binds to nothing. Changes to the bound item are raised as changes of the binding.
    /// </summary>
    [Serializable]
    public class FixtureResourceBinding<T> : INotifyPropertyChanged where T : FixtureResourceItem
    {
        [NonSerialized]
        private FixtureResourceLibrary<T> library;
        private string resourceId;
        [NonSerialized]
        private T resource;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used by the XmlSerializer that stores the library cache.
        /// </summary>
        public FixtureResourceBinding() : this(string.Empty) { }

        public FixtureResourceBinding(string resourceId) : this(null, resourceId) { }

        public FixtureResourceBinding(FixtureResourceLibrary<T> library) : this(library, string.Empty) { }

        public FixtureResourceBinding(FixtureResourceLibrary<T> library, string resourceId)
        {
            this.library = library;
            this.resourceId = resourceId ?? string.Empty;
            Bind();
        }

        /// <summary>
        /// Binds to the same id in another library, copying the source's resource into that
        /// library when it lacks it.
        /// </summary>
        public FixtureResourceBinding(FixtureResourceLibrary<T> library, FixtureResourceBinding<T> source)
            : this(library, source.ResourceId)
        {
            T sourceResource = source.Resource;
            if (library != null && sourceResource != null && library.GetResource(sourceResource.Id) == null)
            {
                library.Add(sourceResource);
            }
        }

        public string ResourceId
        {
            get { return resourceId; }
            set
            {
                value = value ?? string.Empty;
                if (value != resourceId)
                {
                    Unbind();
                    resourceId = value;
                    Bind();
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ResourceId"));
                }
            }
        }

        /// <summary>
        /// The bound item, or null while the library has no item with the id.
        /// </summary>
        [XmlIgnore]
        public T Resource
        {
            get
            {
                // An item added to the library after the binding was made is picked up here.
                Bind();
                return resource;
            }
        }

        /// <summary>
        /// Binds to the item with this id, adding an empty one to the library when it lacks it;
        /// its data comes later from the source the url names.
        /// </summary>
        public void CreateFromUrl(string id, Uri url)
        {
            if (library != null && library.GetResource(id) == null)
            {
                T item = (T)Activator.CreateInstance(typeof(T));
                item.Id = id;
                library.Add(item);
            }
            ResourceId = id;
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(resourceId);
        }

        public override string ToString()
        {
            return resourceId;
        }

        private void Bind()
        {
            if (resource == null && library != null)
            {
                resource = library.GetResource(resourceId);
                if (resource != null)
                {
                    resource.AddReference(1);
                    resource.PropertyChanged += Resource_PropertyChanged;
                }
            }
        }

        private void Unbind()
        {
            if (resource != null)
            {
                resource.AddReference(-1);
                resource.PropertyChanged -= Resource_PropertyChanged;
                resource = null;
            }
        }

        private void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Resource"));
        }
    }
}
