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
	/// This contains the result from changing a fixture in the editor.
	/// </summary>
	[DataContract]
	public class SetLevelReturn : IExtensibleDataObject
	{
		private int fixtureId;
		private bool hasBeenZeroed;
		private bool isInProgrammer;
		private bool success;

		/// <summary>
		/// Gets or sets the fixture id.
		/// </summary>
		[DataMember]
		public int FixtureId
		{
			get { return this.fixtureId; }
			set { this.fixtureId = value; }
		}

		/// <summary>
		/// Gets or sets a value that denotes if the fixture has active lights.
		/// </summary>
		[DataMember]
		public bool HasBeenZeroed
		{
			get { return this.hasBeenZeroed; }
			set { this.hasBeenZeroed = value; }
		}

		/// <summary>
		/// Gets or sets a value that denotes if the fixture is in the programmer.
		/// </summary>
		[DataMember]
		public bool IsInProgrammer
		{
			get { return this.isInProgrammer; }
			set { this.isInProgrammer = value; }
		}

		/// <summary>
		/// Gets or sets a value for if the editor was successful.
		/// </summary>
		[DataMember]
		public bool Success
		{
			get { return this.success; }
			set { this.success = value; }
		}

		/// <summary>
		/// IExtensibleDataObject Members
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }
	} // public class SetLevelReturn
} // namespace Weltezo.Acw.Titan
