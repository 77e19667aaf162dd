using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.Controls
{
    /// <inheritdoc />
    /// <summary>
    /// This is a dynamically generated header handle
    /// it should not inherit from the base handle class
    /// </summary>
    class HandleGroupPageHandle : HandleReference
    {
        #region Public Fields

        public const string XmlNodeName = "handleGroupPage";

        #endregion

        #region Constructors and Destructors

        public string Label { get; set; }

        /// <summary>
        /// The index is always 0, because the header stands for a whole group page rather than one
        /// handle.
        /// </summary>
        public HandleGroupPageHandle(string group, int page, string label)
            : base(group, page, 0)
        {
            Label = label;
        }

        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// The label is returned whatever the value of shortLegend.
        /// </summary>
        public override string GetDescription(bool shortLegend)
        {
            return Label;
        }
        #endregion

        #region Overrides
        public override string VirtualXmlNodeName => XmlNodeName;
        #endregion

    }
}
