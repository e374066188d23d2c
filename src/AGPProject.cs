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
		public List<AGPLinkDatabase> LinkDBs = new List<AGPLinkDatabase>();
		public List<AGProperty> Properties = new List<AGProperty>();
		public List<AGPControl> Controls = new List<AGPControl>();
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
				foreach (XmlNode node in TblNode.SelectNodes("Field")) {
					AGPField Fld = new AGPField();
					common.LoadNodeAtts(Fld, node);
					Tbl._Fields.Add(Fld);
				}
				foreach (XmlNode node in TblNode.SelectNodes("Chart")) {
					AGPChart Chart = new AGPChart();
					common.LoadNodeAtts(Chart, node);
					Tbl._Charts.Add(Chart);
				}
				DB._Tables.Add(Tbl);
			}
			foreach (XmlNode node in root.SelectNodes("LinkDatabase")) {
				AGPLinkDatabase linkDB = new AGPLinkDatabase();
				common.LoadNodeAtts(linkDB, node);
				LinkDBs.Add(linkDB);
			}
			foreach (XmlNode node in root.SelectNodes("Property")) {
				AGProperty ap = new AGProperty();
				common.LoadNodeAtts(ap, node);
				Properties.Add(ap);
			}

			// Controls of the template
			Doc.Load(Path.Combine(AGPVars.TemplateFolder, "control.xml"));
			foreach (XmlNode node in Doc.DocumentElement.SelectNodes("control")) {
				AGPControl Ctrl = new AGPControl();
				common.LoadNodeAtts(Ctrl, node);
				Controls.Add(Ctrl);
			}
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
