namespace Microsoft.Practices.Prism
{
    /// <summary>
    /// Allows a class to listen when it becomes active
    /// or when its active state changes.
    /// </summary>
    public interface IActiveAware
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		bool IsActive { get; set; }

        /// <summary>
        /// Notifies that the value of the IsActive property has changed.
        /// </summary>
        event System.EventHandler  IsActiveChanged;
	}
}
