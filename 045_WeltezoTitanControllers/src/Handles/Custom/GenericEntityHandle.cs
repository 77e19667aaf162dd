using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom {
	/// <summary>
	/// Handle used to control entities without a special Titan type or while migrating over to using actual types.
	/// </summary>
	public abstract class GenericEntityHandle : TitanItemHandle<GenericEntityHandle, GenericEntityStateInfo> {
		/// <summary>
		/// Internal use only for serialization
		/// </summary>
		protected GenericEntityHandle() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GenericEntityHandle" /> class.
		/// </summary>
		/// <param name="titanId">Provides the id of the handle</param>
		public GenericEntityHandle(int titanId) : base(titanId) {
			// A handle made from an id alone starts in the "Unassigned" group. The other
			// constructors leave the group to the base constructor.
			Group = "Unassigned";
		}

		/// <summary>
		/// The base constructor takes the id last, so the arguments are reordered here.
		/// </summary>
		public GenericEntityHandle(int titanId, string group, int page, int index) : base(group, page, index, titanId) {
		}

		public GenericEntityHandle(GenericEntityHandle handle) : base(handle) {
		}

		public GenericEntityHandle(global::Weltezo.Acw.Titan.Handles.AcwHandle handle, HandleController controller) : base(handle, controller) {
		}

		public GenericEntityHandle(HandleController controller, XmlNode node) : base(controller, node) {
		}
	}
}
