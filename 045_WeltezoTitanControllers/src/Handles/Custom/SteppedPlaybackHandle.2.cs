using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Info;
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles.Custom {
	/// <summary>
	/// A playback handle that manages the stepped (independent raise/lower) playback functions.
	/// </summary>
	public abstract class SteppedPlaybackHandle : PlaybackHandle {
		/// <summary>
		/// The type name is appended to the base path, so each subclass level adds one dotted
		/// segment; a chase handle's path ends ".SteppedPlayback.Chase".
		/// </summary>
		private const string handleName = "SteppedPlayback";

		#region Constructors
		/// <summary>
		/// Constructor used for loading.
		/// </summary>
		protected SteppedPlaybackHandle() { }

		/// <summary>
		/// Constructor for a new chase handle.
		/// </summary>
		/// <param name="group">Group in which this handle is contained.</param>
		/// <param name="page">Page in the group in which this handle is contained.</param>
		/// <param name="index">Position of the handle in the page.</param>
		/// <param name="cueId">The id of the cue that this handle should display.</param>
		public SteppedPlaybackHandle(string group, int page, int index, int cueId)
			: base(group, page, index, cueId) { }

		/// <summary>
		/// Constructor for a new chase handle.
		/// </summary>
		/// <param name="group">Group in which this handle is contained.</param>
		/// <param name="index">Position of the handle in the page.</param>
		/// <param name="cueId">The id of the cue that this handle should display.</param>
		public SteppedPlaybackHandle(HandleGroup group, int index, int cueId)
			: base (group, index, cueId) { }

		/// <summary>
		/// Constructor for loading from an XML node.
		/// </summary>
		/// <param name="handleController">The handle controller from which to get a programmer.</param>
		/// <param name="node">The parent node containing the selection data.</param>
		public SteppedPlaybackHandle(HandleController handleController, XmlNode node)
			: base(handleController, node) { }

		#endregion

		/// <summary>
		/// Gets an info object for the fader.
		/// </summary>
		public SteppedPlaybackStateInfo Info {
			// Yields null when the base info object is not a SteppedPlaybackStateInfo, so callers
			// must check for null before use.
			get { return base.Info as SteppedPlaybackStateInfo; }
		}

		/// <summary>
		/// Gets the human-readable name of the handle.
		/// </summary>
		/// As this property represents a handle type with no views there is no need to use a named constant
		public override string HandleName {
			get { return handleName; }
		}

		/// <summary>
		/// Creates the handle path.
		/// </summary>
		/// <returns>The (partial) path of this handle.</returns>
		protected override string BuildHandlePath() {
			// Keep this format in step with the subclasses, which append their own segment to the
			// string built here.
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}
	}


	/// <summary>
	/// A playback handle that manages the chase playback functions.
	/// </summary>
	public class ChaseHandle : SteppedPlaybackHandle {
		/// <summary>
		/// Hides the base constant of the same name; each class's HandleName and BuildHandlePath
		/// read their own copy.
		/// </summary>
		private const string handleName = "Chase";

		/// <summary>
		/// Element name used when a chase handle is saved, and reported through VirtualXmlNodeName
		/// so the loader can match the node.
		/// </summary>
		public const string XmlNodeName = "chaseHandle";


		#region Constructors
		/// <summary>
		/// Constructor used for loading.
		/// </summary>
		protected ChaseHandle() { }

		/// <summary>
		/// Constructor for a new chase handle.
		/// </summary>
		/// <param name="group">Group in which this handle is contained.</param>
		/// <param name="page">Page in the group in which this handle is contained.</param>
		/// <param name="index">Position of the handle in the page.</param>
		/// <param name="cueId">The id of the cue that this handle should display.</param>
		public ChaseHandle(string group, int page, int index, int cueId)
			: base(group, page, index, cueId) { }

		/// <summary>
		/// Constructor for a new chase handle.
		/// </summary>
		/// <param name="group">Group in which this handle is contained.</param>
		/// <param name="index">Position of the handle in the page.</param>
		/// <param name="cueId">The id of the cue that this handle should display.</param>
		public ChaseHandle(HandleGroup group, int index, int cueId)
			: base (group, index, cueId) { }

		/// <summary>
		/// Constructor for loading from an XML node.
		/// </summary>
		/// <param name="handleController">The handle controller from which to get a programmer.</param>
		/// <param name="node">The parent node containing the selection data.</param>
		public ChaseHandle(HandleController handleController, XmlNode node)
			: base(handleController, node) { }
		#endregion


		/// <summary>
		/// Creates a new playback handle matching this one in type, but not bound to the group.
		/// </summary>
		/// <param name="group">The new handle group.</param>
		/// <param name="page">The new page.</param>
		/// <param name="index">The new index.</param>
		/// <param name="id">The new id.</param>
		/// <returns>
		/// A playback handle of the same type as the current one, not bound to the group, and populated
		/// with the given parameters.
		/// </returns>
		public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId) {
			// Always creates a ChaseHandle, so copies keep the chase type rather than falling back
			// to a plain playback handle.
			return new ChaseHandle(group, page, index, cueId);
		}

		/// <summary>
		/// Gets an info object for the fader.
		/// </summary>
		public ChaseStateInfo Info {
			// Null if the base info is not a ChaseStateInfo; this property hides, not overrides,
			// the one in SteppedPlaybackHandle.
			get { return base.Info as ChaseStateInfo; }
		}

		/// <summary>
		/// Gets the human-readable name of the handle.
		/// </summary>
		/// As this property represents a handle type with no views there is no need to use a named constant
		public override string HandleName {
			get { return handleName; }
		}

		/// <summary>
		/// Creates the handle path.
		/// </summary>
		/// <returns>The (partial) path of this handle.</returns>
		protected override string BuildHandlePath() {
			// With the base segment this gives a path ending in ".SteppedPlayback.Chase".
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}


		public override string VirtualXmlNodeName {
			get { return XmlNodeName; }
		}
	}



	/// <summary>
	/// A specialisation of the <see cref="PlaybackUnfoldItem"/> type that handles unfold info
	/// specific to chases.
	/// </summary>
	public class ChaseUnfoldItem : SteppedPlaybackUnfoldItem {

		/// <summary>
		/// Default constructor. Just sets the specified playback id.
		/// </summary>
		/// <param name="id">The id of the chase to which this unfold refers.</param>
		public ChaseUnfoldItem(int id) : base(id) { }
	}
}
