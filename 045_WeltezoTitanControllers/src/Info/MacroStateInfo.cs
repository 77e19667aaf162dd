/*
 * Holds state info for a macro entity. Setting EntityInfo parses the entity's "MacroData" string
 * as XML and keeps the id attribute of the document's first child node as MacroId. TitanId and
 * Icon read straight from the entity.
 */
using Weltezo.Acw.Titan.Entities;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace Weltezo.Titan.Controllers.Info {
	public class MacroStateInfo : StateInfo {
		private AcwGenericEntity entityInfo = null;

		private string macroId = string.Empty;

		public MacroStateInfo() { }

		public MacroStateInfo(AcwGenericEntity entity) {
			EntityInfo = entity;
		}

		/// <summary>
		/// TitanId and Icon dereference EntityInfo, so an entity must be set first.
		/// </summary>
		public int TitanId {
			get { return EntityInfo.Id; }
		}

		public string MacroId {
			get { return macroId; }
		}

		public AcwGenericEntity EntityInfo {
			get { return entityInfo; }
			set {
				entityInfo = value;
				if (entityInfo != null) {
					string data = (string)entityInfo.Properties["MacroData"];
					using (StringReader reader = new StringReader(data)) {
						XmlReaderSettings settings = new XmlReaderSettings();
						settings.DtdProcessing = DtdProcessing.Ignore;
						settings.XmlResolver = null;
						using (XmlReader xmlReader = XmlReader.Create(reader, settings)) {
							XPathDocument doc = new XPathDocument(xmlReader);
							XPathNavigator docNav = doc.CreateNavigator();

							// If that node has no id attribute, macroId keeps its earlier value.
							docNav.MoveToFirstChild();
							XPathNavigator macroIdNav = docNav.SelectSingleNode("@id");
							if (macroIdNav != null) {
								macroId = macroIdNav.Value;
							}
						}
					}
				}
			}
		}

		public override int Icon {
			get { return EntityInfo.IconId; }
		}
	}
}
