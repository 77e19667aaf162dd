using System;
using System.Xml;

using Weltezo.Titan.Controllers.Console.HardwareRenderers;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Providers;

namespace Weltezo.Titan.Controllers.Console.LedView
{
	/// <summary>
	/// Simple class to represent the properties of a hardware rendering groups.
	/// <para>
	/// As with all properties controllers, its main purpose is to store internal settings for rendering,
	/// however also contains a reference to the underlying action and type string.
	/// </para>
	/// </summary>
	public class HardwareRendererDescription : IDisposable
    {
		public const string XmlNodeName = "groupRenderer";


		private string id;

        private string outputSocket;
        
		/// <summary>
		/// Empty, not null, until OutputSocketName is set.
		/// </summary>
		private string outputGroupId=string.Empty;

		private string outputSocketId = string.Empty;

		private int hardwareItemCount;

		private HardwareRendererDescriptionPageCollection rendererPage;

		private ActionProvider actionProvider;
		

		public HardwareRendererDescription(XmlNode node, ActionProvider provider, MenuLanguage language)
		{
			// Set first, because the page collection built at the end of LoadXml receives this
			// provider.
			Provider = provider;
			
			this.LoadXml(node, language);
		}

        /// <summary>
        /// Id for this renderer, used to reference it from other elements in xml property defs.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
		
		public string Type
		{
			get
			{
				// Reads through rendererPage, which is null before loading completes and after
				// Dispose.
				return rendererPage.CurrentRendererType;
			}
		}
		
		/// <summary>
		/// Getter returns the full socket name, setter modifies all three instance memebers.
		/// </summary>
		public string OutputSocketName
		{
			get
			{
				return outputSocket;
			}
			
			set
			{
				// "leds.main" gives group "leds" and socket "main". "leds.main.x" or "leds" throws
				// after clearing all three fields. "leds." is accepted with an empty socket id.
				string [] parts = value.Split('.');
				
				if(parts.Length == 2)
				{
					outputSocket = value;
					OutputGroupId = parts[0];
					OutputSocketId = parts[1];
				}
				else
				{
					outputSocket = string.Empty;
					OutputGroupId = string.Empty;
					outputSocketId = string.Empty;
					
					throw new ArgumentOutOfRangeException("value", "String for OutputSocketName of a hardware renderer did not consist of two parts.");
				}
			}
		}
		
        /// <summary>
        /// Identifier for the hardware group that this renderer wants to output to.
        /// </summary>
        public string OutputGroupId
        {
            get { return outputGroupId; }
            protected set { outputGroupId = value; }
        }

        /// <summary>
        /// Identifier for the input socket in the --above-- group that this renderer wants to output to.
        /// </summary>
        public string OutputSocketId
        {
            get { return outputSocketId; }
            protected set { outputSocketId = value; }
        }
		
		public int HardwareItemCount
		{
			get
			{
				return hardwareItemCount;
			}
			
			protected set
			{
				// Zero is allowed.
				if(value >= 0)
				{
					hardwareItemCount = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException("value", value, "Cannot set an item count to a negative number");
				}
			}
		}
		
		public ActionParameterDictionary Properties
		{
			get
			{
				// Same as Type: only valid while rendererPage is set.
				return rendererPage.CurrentRendererProperties;
			}
		}

		
		public ActionProvider Provider
		{
			get
			{
				return actionProvider;
			}
			
			set
			{
				actionProvider = value;
			}
		}
		
		public HardwareRendererDescriptionPageCollection RendererPage
		{
			get { return rendererPage; }
		}


		
		private void LoadXml(XmlNode node, MenuLanguage language)
		{
            if (node.Name != XmlNodeName)
			{
                throw new ObvolinExpertPanelException("Attempt to load a groupRenderer node from a " + node.Name + " node");
			}

			XmlNode idAttribute = node.SelectSingleNode("@id");

			if (idAttribute == null)
			{
                throw new ObvolinExpertPanelException("Attempt to define a groupRenderer without an id");
			}

			this.Id = idAttribute.Value;

			// output is required and must have the form group.socket. itemCount is optional and
			// stays 0 when absent.
			idAttribute = node.SelectSingleNode("@output");

			if (idAttribute == null)
			{
                throw new ObvolinExpertPanelException("Attempt to define a groupRenderer " + this.Id + " without an output");
			}

			this.OutputSocketName = idAttribute.Value;

			idAttribute = node.SelectSingleNode("@itemCount");

			if(idAttribute != null)
			{
				// int.Parse throws FormatException on non-numeric text, and a negative count
				// throws from the setter.
				HardwareItemCount = int.Parse(idAttribute.Value);
			}

			rendererPage = new HardwareRendererDescriptionPageCollection(node, language, Provider);
		}


        #region IDisposable Members

        public void Dispose()
        {
            // A second Dispose does nothing. The action provider is not disposed here.
            if (rendererPage != null)
            {
                rendererPage.Dispose();
                rendererPage = null;
            }
        }

        #endregion
    }
}
