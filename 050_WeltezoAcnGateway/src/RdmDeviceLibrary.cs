/*
 * Stores known RDM devices by their UId, each tagged with the endpoint it is reached through.
 * AddDevice rejects endpoints below 1, replaces any entry with the same id and raises Changed.
 * GetEndpointDevices filters the values by endpoint. Entries written through the inherited
 * Dictionary members bypass that check and the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acn.Rdm;

namespace Weltezo.Acn.Gateway
{
    public class RdmDeviceIdentity
    {
        public RdmDeviceIdentity(UId id)
        {
            Id = id;
        }

        UId id = UId.Empty;

        public UId Id
        {
            get { return id; }
            protected set { id = value;}
        }

        /// <summary>
        /// Defaults to 0, which AddDevice rejects, so it must be set before the identity is added.
        /// </summary>
        int endpointId;

        public int EndpointId
        {
            get { return endpointId; }
            set { endpointId = value; }
        }
    }

    public class RdmDeviceLibraryChangedEventArgs : EventArgs
    {
        public RdmDeviceIdentity Device { get; set; }
    }

    public class RdmDeviceLibrary : Dictionary<UId, RdmDeviceIdentity>
    {
        public event EventHandler<RdmDeviceLibraryChangedEventArgs> Changed;

        protected void RaiseChanged(RdmDeviceLibraryChangedEventArgs args)
        {
            if (Changed != null)
                Changed(this, args);
        }

        public void AddDevice(RdmDeviceIdentity device)
        {
            if (device.EndpointId <= 0)
                throw new ArgumentOutOfRangeException("device", "The endpoint id must be greater than zero.");

            // The indexer replaces an existing entry, so adding the same id with endpoint 3 and
            // then with endpoint 5 leaves one entry on endpoint 5 and raises Changed twice.
            this[device.Id] = device;

            RaiseChanged(new RdmDeviceLibraryChangedEventArgs { Device = device });
        }

        public IEnumerable<RdmDeviceIdentity> GetEndpointDevices(int endpointId)
        {
            // The filter is lazy, so later changes to the dictionary show up when the result is
            // enumerated.
            return Values.Where(item => item.EndpointId == endpointId);
        }
    }
}
