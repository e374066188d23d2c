using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace EW
{
	// A project: its settings, database, linked databases and properties, read from the project
	// file, and the controls of the template
	public class AGPProject
	{
		// A project property that "proj/..." conditions may read
		public class AGProperty
		{
			public string Id { get; set; } = string.Empty;
			public string Type { get; set; } = "String";
			public string Value { get; set; } = string.Empty;
		}

		public string ProjID { get; set; } = string.Empty;
		public string ProjVar { get; set; } = string.Empty;
		public string ProjErr { get; set; } = string.Empty;
		public string Destination { get; set; } = string.Empty;
		public string AppRootFolder { get; set; } = string.Empty;
		public string AppRelatedProject { get; set; } = string.Empty;
		public string UploadPath { get; set; } = string.Empty;
		public string CSS { get; set; } = string.Empty;
		public string HeaderLogo { get; set; } = string.Empty;
		public string FavIcon { get; set; } = string.Empty;
		public bool MultiLanguage { get; set; }
		public string LanguageFiles { get; set; } = string.Empty;
		public string DefaultLanguageFile { get; set; } = string.Empty;

		public AGPDatabase DB = new AGPDatabase();
		public List<AGPLinkDatabase> LinkDBs;
		public List<AGProperty> Properties;
		public List<AGPControl> Controls;
		public AGPControlList ControlList = new AGPControlList();
		public AGPLanguage Language = new AGPLanguage();
		public AGPControl CurrentCtrl;

		public AGPProject(string file) {
			XmlDocument Doc = new XmlDocument();
			Doc.Load(file);
			XmlElement root = Doc.DocumentElement;
			common.LoadNodeAtts(this, root);
			common.LoadNodeAtts(DB, root.SelectSingleNode("Database"));
			foreach (XmlNode TblNode in root.SelectNodes("Database/Table")) {
				AGPTable Tbl = new AGPTable();
				common.LoadNodeAtts(Tbl, TblNode);
				Tbl._Fields = LoadList<AGPField>(TblNode, "Field");
				Tbl._Charts = LoadList<AGPChart>(TblNode, "Chart");
				DB._Tables.Add(Tbl);
			}
			LinkDBs = LoadList<AGPLinkDatabase>(root, "LinkDatabase");
			Properties = LoadList<AGProperty>(root, "Property");

			// Controls of the template
			Doc.Load(Path.Combine(AGPVars.TemplateFolder, "control.xml"));
			Controls = LoadList<AGPControl>(Doc.DocumentElement, "control");
		}

		// One object loaded from each node of the path
		private static List<T> LoadList<T>(XmlNode parent, string path) where T : new() {
			List<T> list = new List<T>();
			foreach (XmlNode node in parent.SelectNodes(path)) {
				T obj = new T();
				common.LoadNodeAtts(obj, node);
				list.Add(obj);
			}
			return list;
		}

		public int ControlCount {
			get { return Controls.Count; }
		}

		// Control by position, from 1
		public AGPControl ControlItem(int i) {
			return Controls[i - 1];
		}

		// The control being generated
		public AGPControl CurrentControl() {
			return CurrentCtrl;
		}
	}

	// An item of the list of what a run generates; the user can untick it
	public class AGPControlListItem
	{
		public string ItemID { get; set; } = string.Empty;
		public string ItemName { get; set; } = string.Empty;
		public string ItemDesc { get; set; } = string.Empty;
		public bool ItemGen { get; set; }
		public bool ItemHasHeaderFooter { get; set; }

		public override string ToString() {
			return ItemName + " - " + ItemDesc;
		}
	}

	public class AGPControlList
	{
		public List<AGPControlListItem> Items = new List<AGPControlListItem>();

		// Add an item, replacing one of the same id
		public void Add(string id, string name, bool gen, string desc) {
			Items.RemoveAll(x => x.ItemID == id);
			Items.Add(new AGPControlListItem { ItemID = id, ItemName = name, ItemGen = gen, ItemDesc = desc });
		}

		public AGPControlListItem Item(string id) {
			return Items.Find(x => x.ItemID == id);
		}

		public bool ItemExist(string id) {
			return Items.Exists(x => x.ItemID == id);
		}
	}

	// Language files of the language folder
	public class AGPLanguage
	{
		// Id of a language file (the id attribute of its root), "" when it cannot be read
		public string GetFileId(string file) {
			try {
				XmlDocument Doc = new XmlDocument();
				Doc.Load(Path.Combine(AGPVars.LanguageFolder, file));
				return common.GetNodeAtt(Doc.DocumentElement, "id");
			} catch {
				return string.Empty;
			}
		}
	}
}
