/*
 * Keeps string key/value settings in memory and persists them to an XML file named "settings"
 * under the application path. Constructing a Settings registers it as the static instance that Get
 * returns, then loads the file. Done saves and clears that instance, so Get returns null before
 * construction and after Done. The file has a Settings root holding Property elements: the Name
 * attribute is the key and the element text is the value.
 */
using System;
using System.Collections;
using System.Xml;

namespace solManager
{
	public class Settings
	{
		public static Settings Get(){
			return instance;
		}
		public static void Done(){
			instance.save ();
			instance = null;
		}
		public Settings(string appPath){
			// Set before load runs, so the most recently constructed Settings replaces any earlier
			// instance.
			instance = this;
			settingsFileName = getCfgFile(appPath);
			settings = new Hashtable();
			load ();
		}
		private string getCfgFile(string appPath){
			return sol.Util.ConvertToSystemPath (sol.Util.Combine (appPath, cfgName));

		}

		private XmlAttribute createAttribute (XmlDocument doc, XmlElement element, string key, bool val) {
			return createAttribute (doc, element, key, val ? "true" : "false");
		}
		private XmlAttribute createAttribute (XmlDocument doc, XmlElement element, string key, int val) {
			return createAttribute (doc, element, key, val.ToString ());
		}
		private XmlAttribute createAttribute (XmlDocument doc, XmlElement element, string key, string val) {
			XmlAttribute attr = doc.CreateAttribute (key);
			attr.Value = val;
			element.Attributes.Append (attr);
			return attr;
		}
		public bool isEmpty(){
			return settings.Count == 0;
		}

		public void setProperty(string key, string val){
			settings[key] = val;
		}

		/// <summary>
		/// When the key is absent, val is set to an empty string and false is returned, so callers
		/// need the result to tell a missing key from an empty value.
		/// </summary>
		public bool getProperty(string key, out string val){
			if(settings.ContainsKey(key)){
				val = (string) settings[key];
				return true;
			}
			val = "";
			return false;
		}

		private void load(){
			try{
				XmlTextReader reader = new XmlTextReader(settingsFileName);
				// With no resolver, external DTDs and entities are not fetched while parsing.
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				XmlDocument doc = new XmlDocument();
				try{
					reader.MoveToContent ();
					doc.Load (reader);
				}finally{
					reader.Close ();
				}
				// MoveToContent has already skipped the declaration and any leading comments, so
				// FirstChild is the root element.
				XmlElement settings_elem = doc.FirstChild as XmlElement;
				if(settings_elem == null || settings_elem.Name != "Settings"){
					throw new sol.Exception("Invalid settings format");
				}
				// GetElementsByTagName also matches nested Property elements, not only direct
				// children.
				XmlNodeList l = settings_elem.GetElementsByTagName ("Property");
				for (int i=0;i<l.Count;i++) {
					XmlElement elem = l.Item (i) as XmlElement;
					if(elem != null) {
						// If two elements share a Name, the later one overwrites the earlier
						// value.
						settings [elem.GetAttribute ("Name")] = elem.InnerText;
					}
				}
			}catch(System.SystemException){
				// problem during loading
			}
		}


		public void save(){
			try {
				XmlDocument doc = new XmlDocument();
				XmlElement settings_elem = doc.CreateElement("Settings");
				doc.AppendChild(settings_elem);
				IDictionaryEnumerator iter = settings.GetEnumerator();
				XmlElement elem;
				while(iter.MoveNext()){
					elem = doc.CreateElement("Property");
					createAttribute (doc, elem, "Name", (string) iter.Key);
					elem.InnerText = (string) iter.Value;
					settings_elem.AppendChild(elem);
				}
				// Opening the writer truncates the file, and the document is built completely
				// before this point, so an error while building it leaves the file untouched.
				XmlTextWriter writer = new XmlTextWriter(settingsFileName, System.Text.Encoding.Default);
				writer.Formatting = Formatting.Indented;
				try{
					// The true argument marks the document as standalone in the XML declaration.
					writer.WriteStartDocument (true);
					doc.WriteTo(writer);
					writer.WriteEndDocument ();
				}finally{
					writer.Close ();
				}
			} catch(SystemException){
				// whatever happened, we couldn't save setting file.
				// if it was in the middle of truncation, file content is probably lost :-/
				Utils.Log.Get().message("Unable to save settings to {0}", settingsFileName);
			}
		}

		private static Settings instance = null;
		private const string cfgName = "settings";
		private string settingsFileName;
		private Hashtable settings;

	}
}
