using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	/// <summary>
	///  Handle for a Keyframe Shape (KeyFrame Collection)
	/// </summary>
	[DebuggerDisplay("KeyFrameShapeHandle: {TitanId}")]
	public class KeyFrameShapeHandle : Handle, ITitanItemHandle, ITitanItemHandle<int>
	{
		#region Public Properties
		/// <summary>
		/// ShapeInformation for the Shape this handle refers to
		/// </summary>
		public new ShapeStateInfo Info { get { return base.Info as ShapeStateInfo; } }

		#endregion
		
		#region Constructors
		/// <summary>
		/// Public Constructor.
		/// </summary>
		/// <param name="shapeId">
		/// A <see cref="System.Int32"/>
		/// </param>
		public KeyFrameShapeHandle(int shapeId)
		{
			// The Titan ID comes from the caller and is not checked, so any int is accepted,
			// including zero or a negative one.
			TitanId = shapeId;
			// New handles start in the "Unassigned" group. The serialization constructor leaves
			// Group untouched.
			Group = "Unassigned";
		}
		
		/// <summary>
		/// Protected Parameterless constructor for serialization.
		/// </summary>
		protected KeyFrameShapeHandle()
		{
		}
		#endregion
		
		public override string HandleName
		{
			get { return "KeyFrameShape"; }
		}
		public const string XmlNodeName = "KeyFrameShapeHandle"; 

		/// <summary>
		/// XmlNodeName that should be assigned to this Handle
		/// </summary>
		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}

		/// <summary>
		/// The Handle Path for this Handle. Handle Paths uniquely identify the Handle.
		/// </summary>
		/// <returns></returns>
		protected override string BuildHandlePath()
		{
			// This appends "KeyFrameShape" to the base path, giving "<base>.KeyFrameShape".
			// Renaming HandleName changes every path built from it.
			return string.Format("{0}.{1}", base.BuildHandlePath(), HandleName);
		}

		#region ITitanItemHandle<int> Members

		/// <summary>
		/// Gets the Titan ID of the KeyFrame Shape this handle refers to
		/// </summary>
		public int TitanId { get; protected set; }

		/// <summary>
		/// Gets an ordered enumerable of all frame Ids for this KeyFrame Shape
		/// </summary>
		/// <returns></returns>
		public IEnumerable<int> GetKeyFrameIds()
		{
			// Info is null when the base holds no ShapeStateInfo. That case falls through to an
			// empty sequence instead of throwing.
			if (Info != null)
			{
				// Only keyframe shapes have frames. Any other editor shape type also yields an
				// empty result.
				var keyframeShape = Info.EffectEditorShapeInformation as KeyFrameShapeInfo;
				if (keyframeShape != null)
				{
					// The query is deferred, so it reads KeyFrames each time it is enumerated, not
					// when this method is called. Frames with equal StartTime keep their list
					// order, because LINQ orderby is a stable sort.
					var frames = from frame in keyframeShape.KeyFrames
					             orderby frame.StartTime
					             select frame.Id;
					return frames;
				}
			}
			return Enumerable.Empty<int>();
		}
		#endregion
	}
}
