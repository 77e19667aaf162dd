using System;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Event arguments for a saved section of data being loaded from a show file.
    /// </summary>
	public class AcwShowSectionEventArgs : EventArgs
	{
	    /// <summary>
	    /// Constructor.
	    /// </summary>
	    /// <param name="showSection">The raw binary or XML is the section.</param>
	    /// <param name="clientId">The client identifier.</param>
		public AcwShowSectionEventArgs( string showSection, AcwClientId clientId)
		{
			// Neither argument is checked. A null section or AcwClientId.Empty is stored as given,
			// and interpreting the section is left to the handler.
			ShowSection = showSection;
			Client = clientId;
		}

        /// <summary>
        /// Empty constructor, set the values after consutructing the object.
        /// </summary>
		public AcwShowSectionEventArgs()
		{
		}

        /// <summary>
        /// The show section either as raw binary or Xml formatted data. It is up to the client how to interpret it.
        /// </summary>
		public string ShowSection { get; set; }
		
		/// <summary>
		/// Owner of the saved section of data.
		/// </summary>
		public AcwClientId Client { get; set; }
	}
}
