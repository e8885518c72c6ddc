/*
 * Loads the root element of an XML file, and saves an element wrapped in a named root element.
 * Both add ".xml" when it is missing.
 */
using System.Xml.Linq;
using System;
using Galsavel.Framework;
using Galsavel.Framework.IO;

namespace Galsavel.Framework.Xml
{
	public static class XmlFile
	{
		public static XElement LoadFromFile( string fileName )
		{
			fileName = ValidateFileName(fileName);

			// Load file and get contents.
			XDocument doc = null;
			try
			{
				doc = XDocument.Load(fileName);
			}
			catch (Exception e)
			{
				// A failed load is logged as a warning through Dev and returns null, so callers
				// must check for null.
				Dev.WriteLine(LogType.Warning, "Exception while reading Xml configuration file '{0}': {1}", fileName, e.Message);
				return null;
			}
			return doc.Root;
		}

		public static void SaveToFile( string fileName, XElement xml, string rootName = null )
		{
			fileName = ValidateFileName(fileName);

			if( string.IsNullOrEmpty(rootName) )
				rootName = "XmlFile";

			XDocument doc = new XDocument(
				new XDeclaration("1.0", "UTF-8", "yes"),
				new XElement(rootName, xml));

			doc.Save(fileName);
		}

		private static string ValidateFileName( string fileName )
		{
			// The check is case-sensitive, so "a.XML" becomes "a.XML.xml".
			if (!fileName.EndsWith(".xml"))
				return fileName + ".xml";
			return fileName;
		}
	}
}
