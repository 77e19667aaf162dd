namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.DistributedProperties;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;


    /// <summary>
    /// Duplex proxy for the distributed properties service. Callbacks may run concurrently on WCF
    /// threads, because ConcurrencyMode is Multiple and UseSynchronizationContext is false, so
    /// event handlers must not assume they are on a UI thread or that calls arrive one at a time.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class DistributedPropertiesClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Titan.DistributedProperties.IDistributedProperties>, Weltezo.Acw.Titan.DistributedProperties.IDistributedProperties, IShowSections, IDistributedPropertiesNotificationsEvents, Weltezo.Acw.Titan.DistributedProperties.IDistributedPropertiesNotifications
    {
        /// <summary>
        /// Stores the binding and endpoint on the base class. Every call goes through Channel, so
        /// these must be set before the first operation.
        /// </summary>
        public DistributedPropertiesClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            ChannelBinding = binding;
            Endpoint = endpoint;
        }
        
        /// <summary>
        /// Leaves ChannelBinding and Endpoint unset, so the caller must assign them before using
        /// Channel.
        /// </summary>
        public DistributedPropertiesClient()
        {
        }
        
        /// <summary>
		/// The version of the Distributed Properties Library.
		/// </summary>
		public virtual System.Version DistributedPropertiesVersion
        {
            get
            {
                // Each read of this property is a round trip to the service, so cache the value if
                // it is used often.
                return Channel.DistributedPropertiesVersion;
            }
        }

        /// <summary>
        /// Raised from the OnDistributedPropertyChanged callback, on whatever thread WCF delivers
        /// it.
        /// </summary>
        public event System.EventHandler<DistributedPropertyChangedEventArgs> DistributedPropertyChanged;

        /// <summary>
		/// Registers the specified distributed property.
		/// </summary>
		/// <param name="token"> The transaction token used for this operation.</param>
		/// <param name="showSectionId"> The show section containing the property.</param>
		/// <param name="clientId"> The unique identifier of the client registering the property.</param>
		/// <param name="distributedProperty"> The distributed property to register.</param>
		public virtual void RegisterDistributedProperty(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty)
        {
            // This is a straight pass-through call, and any service fault reaches the caller
            // unchanged.
            Channel.RegisterDistributedProperty(token, showSectionId, clientId, distributedProperty);
        }
        
        /// <summary>
		/// Registers a distributed property to the store and sets its value.  This will raise the 
		/// <see cref="IDistributedPropertiesEvents.PropertyChanged"/> event.
		/// </summary>
		/// <param name="token"> The transaction token used for this operation.</param>
		/// <param name="showSectionId"> The show section id containing the property.</param>
		/// <param name="clientId"> The unique identifier of the client setting the value.</param>
		/// <param name="distributedProperty">The distributed property to register with a new value.</param>
		/// <returns> bool. </returns>
		public virtual bool RegisterAndSetDistributedPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty)
        {
            return Channel.RegisterAndSetDistributedPropertyValue(token, showSectionId, clientId, distributedProperty);
        }
        
        /// <summary>
		/// Tries to set the value of the distributed property.
		/// </summary>
		/// <param name="token"> The transaction token used for this operation. </param>
		/// <param name="showSectionId"> The show section containing the property.</param>
		/// <param name="clientId"> The unique identifier of the client setting the value.</param>
		/// <param name="distributedProperty">The new distributed property value to be set.</param>
		public virtual bool TrySetDistributedPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty)
        {
            return Channel.TrySetDistributedPropertyValue(token, showSectionId, clientId, distributedProperty);
        }
        
        /// <summary>
		/// Gets the value of a distributed property.
		/// </summary>
		/// <param name="showSectionId"> The show section containing the property.</param>
		/// <param name="distributedPropertyName"> The unique name of the distributed property to return.</param>
		public virtual AcwDistributedProperty GetDistributedPropertyValue(string showSectionId, string distributedPropertyName)
        {
            return Channel.GetDistributedPropertyValue(showSectionId, distributedPropertyName);
        }
        
        /// <summary>
		/// Gets a number of distributed property values from the same show section.
		/// </summary>
		/// <param name="showSectionId"> The show section containing the property.</param>
		/// <param name="distributedPropertyNames">List of property names.</param>		
		public virtual List<AcwDistributedProperty> GetDistributedPropertyValues(string showSectionId, List<string> distributedPropertyNames)
        {
            return Channel.GetDistributedPropertyValues(showSectionId, distributedPropertyNames);
        }
        
        /// <summary>
		/// Registers a list of provided distributed properties to the store and sets their values. 
		/// This will raise a single <see cref="IDistributedPropertiesEvents.PropertyCollectionChanged"/> event containing all of the changes.
		/// </summary>
		/// <param name="token">The transaction token used for this operation.</param>
		/// <param name="showSectionId">The show section containing the properties. </param>
		/// <param name="clientId">The unique identifier of the client setting the values.</param>
		/// <param name="distributedProperties">List of distributed properties to register.</param>
		public virtual List<AcwDistributedProperty> RegisterDistributedPropertyValues(AcwTransactionToken token, string showSectionId, AcwClientId clientId, List<AcwDistributedProperty> distributedProperties)
        {
            return Channel.RegisterDistributedPropertyValues(token, showSectionId, clientId, distributedProperties);
        }
        
        /// <summary>
		/// Gets the full list of distributed properties in a show section.
		/// </summary>
		/// <param name="showSectionId">The show section containing the properties. </param>
		public virtual List<AcwDistributedProperty> GetShowSectionDistributedProperties(string showSectionId)
        {
            return Channel.GetShowSectionDistributedProperties(showSectionId);
        }
        
        /// <summary>
		/// Gets the full list of distributed properties in a show section on the specified show.
		/// </summary>
		/// <param name="showName">The show file name.</param>
		/// <param name="showSectionId">The show section containing the properties.</param>
		/// <returns>Returns null if show does not contain the specified show section.</returns>
		public virtual List<AcwDistributedProperty> GetShowSectionDistributedPropertiesFromShow(string showName, string showSectionId)
        {
            return Channel.GetShowSectionDistributedPropertiesFromShow(showName, showSectionId);
        }
        
        /// <summary>
		/// Get the version of the distributed properties section.
		/// </summary>
		/// <param name="showSectionId"> The show section containing the properties.</param>
		/// <returns> Returns null if no version is stored.</returns>
		public virtual System.Version GetDistributedPropertiesSectionVersion(string showSectionId)
        {
            return Channel.GetDistributedPropertiesSectionVersion(showSectionId);
        }
        
        /// <summary>
		/// Sets an upgraded list of distributed properties to a show section. 
		/// This will raise a <see cref="IDistributedPropertiesEvents.ShowSectionUpgraded"/> event containing the new properties. 
		/// This will not serialise the section to the show file.
		/// </summary>
		/// <param name="token"> The transaction token used for this operation.</param>
		/// <param name="showSectionId"> The show section containing the properties.</param>
		/// <param name="clientId"> The unique identifier of the client.</param>
		/// <param name="properties"> List of distributed properties to register.</param>
		public virtual void SetUpgradedDistributedProperties(AcwTransactionToken token, string showSectionId, AcwClientId clientId, List<AcwDistributedProperty> properties)
        {
            Channel.SetUpgradedDistributedProperties(token, showSectionId, clientId, properties);
        }
        
        /// <summary>
		/// Locks a property for another client.
		/// </summary>
		/// <param name="showSectionId">The show section containing the property. </param>
		/// <param name="clientId">The client requesting the lock</param>
		/// <param name="propertyId"> The property to try and lock. </param>
		/// <param name="lockType"> The lock type </param>
		/// <param name="waitTime"> The amount of time in milliseconds to wait to acquire the lock. </param>
		/// <param name="holdTime"> The amount of time to hold the lock before giving it up.</param>
		public virtual System.Threading.Tasks.Task<AcwDistributedLockResults> LockPropertyAsync(string showSectionId, AcwClientId clientId, string propertyId, AcwLockState lockType, TimeSpan waitTime, TimeSpan holdTime)
        {
            // The task comes straight from the channel. Faults and timeouts appear when it is
            // awaited, not when this method is called.
            return Channel.LockPropertyAsync(showSectionId, clientId, propertyId, lockType, waitTime, holdTime);
        }
        
        /// <summary>
		/// Unlocks a properties
		/// </summary>
		/// <param name="showSectionId">The show section containing the property. </param>
		/// <param name="clientId">The client requesting the lock</param>
		/// <param name="propertyId"> The property to try and unlock. </param>
		public virtual AcwDistributedLockResults UnlockProperty(string showSectionId, AcwClientId clientId, string propertyId)
        {
            return Channel.UnlockProperty(showSectionId, clientId, propertyId);
        }

        /// <summary>
		/// Create a new show section if this does not already exist.
		/// </summary>
		/// <param name="token"> The transaction token used for this operation.</param>
		/// <param name="showSectionId"> The new show section to create.</param>
		/// <returns>true if the show section was created successfully, false if the show section does not exist already.</returns>
        public virtual bool CreateShowSection(AcwTransactionToken token, string showSectionId)
        {
            // The show section operations cast Channel to IShowSections. The cast only succeeds if
            // the channel contract type implements that interface as well, and otherwise it throws
            // InvalidCastException at the call.
            return ((IShowSections)(Channel)).CreateShowSection(token, showSectionId);
        }
        
        /// <summary>
		/// Copy one show section to another.
		/// </summary>
		/// <param name="token"> The transaction token used for this operation.</param>
		/// <param name="sourceShowSectionId"> The source show section.</param>
		/// <param name="newShowSectionId">The new show section.</param>
		/// <returns>true if the show section was copied successfully, false if the source show section does not exist or the new show section already exists.</returns>
        public virtual bool CopyShowSection(AcwTransactionToken token, string sourceShowSectionId, string newShowSectionId, AcwClientId clientId)
        {
            return ((IShowSections)(Channel)).CopyShowSection(token, sourceShowSectionId, newShowSectionId, clientId);
        }
        
        /// <summary>
		/// Check if show section exists.
		/// </summary>
		/// <param name="showSectionId"> The show section.</param>
		/// <returns>true if the show section exists, false if the show section does not exist.</returns>
        public virtual bool DoesShowSectionExist(string showSectionId)
        {
            return ((IShowSections)(Channel)).DoesShowSectionExist(showSectionId);
        }
        
        /// <summary>
		/// Subscribe to notifications for a show section
		/// </summary>
		/// <param name="showSectionId"> The show section ID.</param>
		/// <param name="clientId">The client subscribing.</param>
		/// <returns>true if the show section exists, false if the show section does not exist.</returns>
		/// <exception cref="System.Collections.Generic.KeyNotFoundException">The show section does not exist</exception>
		/// <exception cref="System.InvalidOperationException">The client is already subscribed to the show section</exception>
		public virtual bool SubscribeToShowSection(string showSectionId, AcwClientId clientId)
        {
            return ((IShowSections)(Channel)).SubscribeToShowSection(showSectionId, clientId);
        }
        
        /// <summary>
		/// Unsubscribe from notifications for a show section
		/// </summary>
		/// <param name="showSectionId"> The show section ID.</param>
		/// <param name="clientId">The client unsubscribing.</param>
		/// <exception cref="System.Collections.Generic.KeyNotFoundException">The show section does not exist</exception>
		/// <exception cref="System.InvalidOperationException">The client is not subscribed to the show section</exception>
		public virtual void UnsubscribeToShowSection(string showSectionId, AcwClientId clientId)
        {
            ((IShowSections)(Channel)).UnsubscribeToShowSection(showSectionId, clientId);
        }
        
        /// <summary>
		/// Gets a list of available Show Sections.
		/// </summary>
		public virtual List<string> GetShowSectionIds()
        {
            return ((IShowSections)(Channel)).GetShowSectionIds();
        }
        /// <summary>
        /// This callback is invoked by the service. Handler exceptions are caught and sent to
        /// RaiseUnhandledException, so a faulty subscriber cannot break the duplex channel.
        /// </summary>
        void Weltezo.Acw.Titan.DistributedProperties.IDistributedPropertiesNotifications.OnDistributedPropertyChanged(Weltezo.Acw.Titan.DistributedProperties.AcwDistributedProperty distributedProperty, string showSection, AcwClientId clientId)
        {
            // The event field is read once for the null check and again for the invoke. If the
            // last handler is removed between those two reads, the resulting
            // NullReferenceException is caught below.
            try
            {
                // The args object is only built when someone is listening, so with no subscribers
                // the callback does nothing.
                if ((this.DistributedPropertyChanged != null))
                {
                    DistributedPropertyChangedEventArgs e = new DistributedPropertyChangedEventArgs();
                    e.DistributedProperty = distributedProperty;
                    e.ShowSection = showSection;
                    e.ClientId = clientId;
                    this.DistributedPropertyChanged(this, e);
                }
            }
            catch (Exception Ex)
            {
                // This reports the exception instead of rethrowing it, so the service never sees
                // it.
                this.RaiseUnhandledException(Ex);
            }
        }
    }
}
