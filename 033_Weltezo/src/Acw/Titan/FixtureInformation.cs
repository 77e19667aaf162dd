using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.General.Utilities;

#pragma warning disable 1591

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Class FixtureInformation that contains all the additional information available
	/// for a fixture instance. (Such as Position and Modelname)
	/// </summary>
	[DataContract]
	public class FixtureInformation : AcwTitanEntityInformation
	{
		private float intensity;
		private float presetLevel;
		private string notes;
		/// <summary>
		/// Keyed by overlay id, one location per overlay cell.
		/// </summary>
		private Dictionary<int, FixtureLocation> cells = new Dictionary<int, FixtureLocation>();
		private int superId;
		private bool panTiltSwapped;
		private bool parked;
		/// <summary>
		/// Both addresses start at DmxAssignment.Zero rather than null, though deserialization can
		/// still replace them.
		/// </summary>
		private DmxAssignment dmxAddress = DmxAssignment.Zero;
		private DmxAssignment backupDmxAddress = DmxAssignment.Zero;
		private bool isInContextProgrammer;

		/// <summary>
		/// The surface layer the fixture is placed on.
		/// </summary>
		[DataMember]
		public Weltezo.Acw.Ai.SurfaceLayerKey SurfaceLayerKey { get; set; }

		/// <summary>
		/// Returns the fixtures current intensity.
		/// </summary>
		[DataMember]
		public float Intensity
		{
			get { return this.intensity; }
			set { this.intensity = value; }
		}

		/// <summary>
		/// The current preset fader level for this fixture.
		/// </summary>
		[DataMember]
		public float PresetLevel
		{
			get { return this.presetLevel; }
			set { this.presetLevel = value; }
		}

		/// <summary>
		/// Any notes associated with this fixture.
		/// </summary>
		[DataMember]
		public string Notes
		{
			get { return this.notes; }
			set { this.notes = value; }
		}

		/// <summary>
		/// A per overlay cell dictionary of fixture instance locations.
		/// Using overlay ID's as keys. (Live and Preview)
		/// </summary>
		[DataMember]
		public Dictionary<int, FixtureLocation> Cells
		{
			get { return this.cells; }
			set { this.cells = value; }
		}

		/// <summary>
		/// Gets or sets the super fixtures id in the show.
		/// </summary>
		[DataMember]
		public int SuperId
		{
			get { return this.superId; }
			set { this.superId = value; }
		}

		/// <summary>
		/// Gets or sets a value to determine if this fixture has pan/tilt swapped.
		/// </summary>
		[DataMember]
		public bool PanTiltSwapped
		{
			get { return this.panTiltSwapped; }
			set { this.panTiltSwapped = value; }
		}

		/// <summary>
		/// Gets or sets a value to determine if the fixture is currently parked.
		/// </summary>
		[DataMember]
		public bool Parked
		{
			get { return this.parked; }
			set { this.parked = value; }
		}

		/// <summary>
		/// Gets or sets the DMX address.
		/// </summary>
		[DataMember]
		public DmxAssignment DmxAddress
		{
			get { return this.dmxAddress; }
			set { this.dmxAddress = value; }
		}

		/// <summary>
		/// Gets or sets the backup DMX address, if one has been set.
		/// </summary>
		[DataMember]
		public DmxAssignment BackupDmxAddress
		{
			get { return this.backupDmxAddress; }
			set { this.backupDmxAddress = value; }
		}

        /// <summary>
        /// Gets or sets programmer ids this fixture is in.
        /// </summary>
        [DataMember]
        public List<AcwProgrammerIdPair> Programmers
        {
            // Not initialized, so it stays null until set or received.
            get; set;
        }

		/// <summary>
		/// Gets or sets if this fixture is in the context programmer.
		/// </summary>
		[DataMember]
		public bool IsInContextProgrammer
		{
			get { return this.isInContextProgrammer; }
			set { this.isInContextProgrammer = value; }
		}

        /// <summary>
        /// Gets or sets this fixtures current model mode ids.
        /// </summary>
        [DataMember]
        public AcwModelIdPair FixtureModelModeId
        {
            get;
            set;
        }

        /// <summary>
        /// The id of the active fixture (of a visualiser or media server) this fixture stands for.
        /// </summary>
        [DataMember]
        public string ActiveFixtureId
        {
            get;
            set;
        }

        /// <summary>
        /// Extra dimmer channels patched to the fixture beside its own address.
        /// </summary>
        [DataMember]
        public List<DmxAssignment> AdditionalDimmers { get; set; }

        /// <summary>
        /// The master that sets the fixture's speed (a surface layer's speed source).
        /// </summary>
        [DataMember]
        public AcwMaster SpeedSource { get; set; }
	} // public class FixtureInformation : AcwTitanEntityInformation
} // namespace Weltezo.Acw.Titan
