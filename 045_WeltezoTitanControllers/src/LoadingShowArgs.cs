using System;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Show;


namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Event arguments to hold information used when loading a show.
	/// </summary>
	public class LoadingShowArgs : System.EventArgs
	{
		/// <summary>
		/// Stores both arguments as given, without null checks, so handlers must cope with a null
		/// document or show information.
		/// </summary>
		public LoadingShowArgs(XmlDocument document, NewShowInformation showInformation)
		{
			XmlDoc = document;
			NewShowInformation = showInformation;
		}
		
		/// <summary>
		/// Setters are public, so any event handler can replace the document seen by handlers after
		/// it.
		/// </summary>
		private XmlDocument xmlDoc;
		/// <summary>
		/// Gets or sets the XML document which holds the show data.
		/// </summary>
		public XmlDocument XmlDoc
		{
			get { return xmlDoc; }
			set { xmlDoc = value; }
		}
		
		private NewShowInformation newShowInformation;
		/// <summary>
		/// Gets or sets the information about the new show.
		/// </summary>
		public NewShowInformation NewShowInformation
		{
			get { return newShowInformation; }
			set { newShowInformation = value; }
		}
	}
}
