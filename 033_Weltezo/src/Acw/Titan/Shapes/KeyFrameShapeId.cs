using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Shapes
{
	/// <summary>
	/// An id used to identify a key frame shape
	/// </summary>
	[DataContract]
	public struct KeyFrameShapeId : IExtensibleDataObject
	{
		/// <summary>
		/// Constructor that takes the shape Id to use
		/// </summary>
		/// <param title="keyFrameShapeId"></param>
		public KeyFrameShapeId(int keyFrameShapeId)
			: this()
		{
			// The : this() call zero-initializes the struct so the auto-property can be assigned
			// here.
			TitanId = keyFrameShapeId;
		}

		[DataMember]
		public int TitanId { get; set; }

		/// <summary>
		/// Empty has TitanId 0, the same id a default value holds. Callers get a copy of this
		/// struct, so changing it never alters Empty.
		/// </summary>
		private static KeyFrameShapeId empty = new KeyFrameShapeId(0);
		/// <summary>
		/// Returned when there is no key frame Id.
		/// </summary>
		public static KeyFrameShapeId Empty { get { return empty; } }

		
		public ExtensionDataObject ExtensionData
		{
			get;
			set;
		}
	}
}
