/*
 * Defines a fixed set of show property keys. Each key is a string constant paired with a
 * ShowProperties instance built once in the static constructor. Implicit operators convert between
 * ShowProperties and string through the PropertyId base, so code can pass a key either as a
 * constant string or as a ShowProperties value.
 */
using Weltezo.Acw.Titan.Show;
using System.IO.Ports;
using System.Runtime.Serialization;
using System;

namespace Weltezo.Acw.Titan.Show
{
	[DataContract]
	public class ShowProperties : PropertyId<ShowProperties>
	{
#pragma warning disable 1591

		public const string AutosaveEnabled = "AutosaveEnabled";
		private static ShowProperties autosaveEnabled;
		public const string AutosaveDuration = "AutosaveDuration";
		private static ShowProperties autosaveDuration;
		public const string AutosaveMaxCount = "AutosaveMaxCount";
		private static ShowProperties autosaveMaxCount;

		public const string LockShutdownFile = "LockShutdownFile";
		private static ShowProperties lockShutdownFile;

		public const string CurrentShowName = "CurrentShowName";
		private static ShowProperties currentShowName;
		public const string ShapeLTP = "ShapeLTP";
		private static ShowProperties shapeLTP;

		public const string BlockNewConnections = "BlockNewConnections";
		private static ShowProperties blockNewConnections;

		public const string TimecodeEnabled = "TimecodeEnabled";
		private static ShowProperties timecodeEnabled;
		public const string RunStartupPlaybacks = "RunStartupPlaybacks";
		private static ShowProperties runStartupPlaybacks;

		public const string DmxUserFrozen = "DmxUserFrozen";
		private static ShowProperties dmxUserFrozen;

		public const string RenderFrameRate = "RenderFrameRate";
		private static ShowProperties renderFrameRate;
		public const string DfeNodeState = "DfeNodeState";
		private static ShowProperties dfeNodeState;

#pragma warning restore 1591

		/// <summary>
		/// Runs once before the type is first used and builds one instance for each constant key,
		/// passing the constant's string to the base.
		/// </summary>
		static ShowProperties()
		{
			autosaveEnabled = new ShowProperties(AutosaveEnabled);
			autosaveDuration = new ShowProperties(AutosaveDuration);
			autosaveMaxCount = new ShowProperties(AutosaveMaxCount);
			lockShutdownFile = new ShowProperties(LockShutdownFile);
			currentShowName = new ShowProperties(CurrentShowName);
			shapeLTP = new ShowProperties(ShapeLTP);
			blockNewConnections = new ShowProperties(BlockNewConnections);
			timecodeEnabled = new ShowProperties(TimecodeEnabled);
			runStartupPlaybacks = new ShowProperties(RunStartupPlaybacks);
			dmxUserFrozen = new ShowProperties(DmxUserFrozen);
			renderFrameRate = new ShowProperties(RenderFrameRate);
			dfeNodeState = new ShowProperties(DfeNodeState);
		}

		/// <summary>
		/// Private, so code outside this class cannot create instances directly.
		/// </summary>
		private ShowProperties(String key) : base(key) { }

		/// <summary>
		/// Casting to the base type first makes the call use the base's string conversion instead
		/// of re-entering this operator, which would recurse.
		/// </summary>
		public static implicit operator String(ShowProperties a)
		{
			return (String)(PropertyId<ShowProperties>)a;
		}

		public static implicit operator ShowProperties(String a)
		{
			// Converts through the base's string conversion and then downcasts. The downcast
			// throws InvalidCastException if the base returns an object that is not a
			// ShowProperties.
			return (ShowProperties)(PropertyId<ShowProperties>)a;
		}
	}
}
