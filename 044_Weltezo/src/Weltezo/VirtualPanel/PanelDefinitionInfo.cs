/*
 * Records a panel definition file's path and a name taken from the file name without its
 * extension, and marks it valid when the file loads as XML with a root element.
 */
#region Using Directives

using System.Drawing;
using System.IO;
using System.Xml;

#endregion

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// Summary description for PanelDefinitionInfo.
	/// </summary>
	public class PanelDefinitionInfo
	{
		private bool valid;
		private string name;
		private string fileName;
		private Image thumbnail;

		public bool Valid
		{
			get { return valid; }
			protected set { valid = value; }
		}

		public string Name
		{
			get { return name; }
			protected set { name = value; }
		}

		public string FileName
		{
			get { return fileName; }
			protected set { fileName = value; }
		}

		public Image Thumbnail
		{
			get { return thumbnail; }
			protected set { thumbnail = value; }
		}

		public void LoadXml(string filename)
		{
			// FileName must be set first, because ReadDefinition reads the fileName field.
			FileName = filename;
			Name = Path.GetFileNameWithoutExtension(filename);
			Valid = ReadDefinition();
		}

		private bool ReadDefinition()
		{
			// A null, empty or missing path gives false without throwing.
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				return false;
			}

			try
			{
				XmlDocument document = new XmlDocument();
				// With no resolver, external resources referenced by the file are not fetched.
				document.XmlResolver = null;
				document.Load(fileName);
				// Only XML and IO exceptions map to false; any other exception reaches the caller.
				return document.DocumentElement != null;
			}
			catch (XmlException)
			{
				return false;
			}
			catch (IOException)
			{
				return false;
			}
		}

		public PanelDefinitionInfo()
		{
		}
	}
}
