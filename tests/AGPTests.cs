/*
 * Write a project file into a fresh temporary folder, open the window on it, then drive it by
 * reflection and check the files written under out. Opening runs the test run that fills the list;
 * Generate calls the click handler directly. AGPVars and the current directory are process-wide,
 * and each new AGP resets them, so a test reads only the window it opened last.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace EW.Tests
{
	// Each job run as the window runs it: the test run of the constructor, then the Generate button
	public class AGPTests
	{
		/// <summary>
		/// Table t with caption Orders and the single field id, for tests that need just one
		/// generating table.
		/// </summary>
		static readonly string Table = Tbl("t", "TblType='TABLE' TblGen='True' TblCaption='Orders'");
		/// <summary>
		/// Set by Open; Out builds its paths under this folder.
		/// </summary>
		string Dir;

		/// <summary>
		/// atts goes into the tag as written; pass string.Empty as inner for a table with no
		/// fields.
		/// </summary>
		static string Tbl(string name, string atts, string inner = "<Field FldName='id' />") {
			return "<Table TblName='" + name + "' " + atts + ">" + inner + "</Table>";
		}

		// Open a project written into a new temporary folder, beside the files it names
		AGP Open(string tables, string atts = "", string dbAtts = "", params string[] files) {
			// A new GUID folder per Open, so output folders and the p.log that WriteGenLog appends
			// to are never shared between tests.
			Dir = Path.Combine(Path.GetTempPath(), "agp" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			foreach (string f in files) {
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, f)));
				// Each file holds its own relative path as content, and its subfolders are made
				// first.
				File.WriteAllText(Path.Combine(Dir, f), f);
			}
			// Destination is relative; the constructor makes the project folder current, so it
			// resolves to Dir/out. atts are added to Project and dbAtts to Database.
			File.WriteAllText(Path.Combine(Dir, "p.xml"), "<Project ProjVar='p' Destination='out' AppRootFolder='out' UploadPath='~/up' " + atts +
				"><Database " + dbAtts + ">" + tables + "</Database></Project>");
			return new AGP(Path.Combine(Dir, "p.xml"));
		}

		/// <summary>
		/// Finds a private instance method by name; an exception thrown inside arrives wrapped in
		/// TargetInvocationException.
		/// </summary>
		static object Call(AGP agp, string name, params object[] args) {
			return typeof(AGP).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(agp, args);
		}

		static T Member<T>(AGP agp, string name) {
			return (T)typeof(AGP).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(agp);
		}

		// Press Generate; returns the log
		static string Generate(AGP agp) {
			// The log is never cleared, so the text returned holds every earlier run of this
			// window as well.
			Call(agp, "btnGenerate_Click", null, EventArgs.Empty);
			return Member<TextBox>(agp, "txtLog").Text;
		}

		string Out(string path) {
			return Path.Combine(Dir, "out", path);
		}

		[Fact]
		public void OpenListsWhatWillBeGenerated() {
			AGP agp = Open(Table, "CSS='a.css' HeaderLogo='logo.png' FavIcon='fav.ico' DefaultLanguageFile='english.xml'",
				"DBID='Main' DBType='SQLITE' DBPhyPath='a.db'", "a.db", "a.css", "logo.png", "fav.ico");
			Assert.Equal(new[] { "@main", "@config", "@cssfile", "@logo", "@favicon", "@lang_english.xml", "@locale_en", "index" },
				Member<AGPProject>(agp, "Project").ControlList.Items.Select(i => i.ItemID));
			Assert.Equal(8, Member<CheckedListBox>(agp, "lstItems").CheckedItems.Count);
		}

		[Fact]
		public void TableAndReportScripts() {
			AGP agp = Open(Table + Tbl("v", "TblType='VIEW' TblGen='True'") + Tbl("r", "TblType='REPORT' TblGen='True'") +
				Tbl("s", "TblType='TABLE' TblSysGenUnits='list'") + Tbl("e", "TblType='TABLE' TblGen='True'", string.Empty) +
				Tbl("d", "TblType='REPORT' TblReportType='dashboard' TblGen='True'") + Tbl("c", "TblType='CUSTOMVIEW' TblGen='True' TblCustomError='bad'"));
			// Controls are read live at Generate, so this condition set after Open is the one that
			// keeps v_list out.
			Member<AGPProject>(agp, "Project").Controls.Find(c => c.CtrlID == "list").CtrlCond = "table/TblType/ne/VIEW";
			Generate(agp);
			Assert.Contains("Orders: list of table t (TABLE)", File.ReadAllText(Out("t_list.php")));
			Assert.True(File.Exists(Out("r_report.php")) && File.Exists(Out("s_list.php")));
			// The table with no fields, the dashboard report and the custom view with
			// TblCustomError are all expected to produce nothing.
			foreach (string f in new[] { "t_report", "v_list", "e_list", "d_report", "c_list" })
				Assert.False(File.Exists(Out(f + ".php")), f);
		}

		[Fact]
		public void ChartAndFieldScripts() {
			// Names with spaces become underscores, so field 'a b' gives x_a_b and chart 'by a'
			// gives t_by_a_chart; table n, generated only through TblSysGenUnits, is expected to
			// get no field or chart script.
			AGP agp = Open(Tbl("t", "TblType='TABLE' TblGen='True'", "<Field FldName='a b' FldGenerate='True' /><Field FldName='c' /><Chart ChartName='by a' ShowChart='True' /><Chart ChartName='x' />") +
				Tbl("n", "TblType='TABLE' TblSysGenUnits='list'", "<Field FldName='a' FldGenerate='True' /><Chart ChartName='y' ShowChart='True' />"));
			Generate(agp);
			Assert.Contains("\"var\" => \"x_a_b\", \"table\" => \"t\"", File.ReadAllText(Out("t_a_b_field.php")));
			Assert.Contains("Chart by a of table t", File.ReadAllText(Out("t_by_a_chart.php")));
			foreach (string f in new[] { "t_c_field", "t_x_chart", "n_a_field", "n_y_chart" })
				Assert.False(File.Exists(Out(f + ".php")), f);
		}

		[Fact]
		public void OtherScriptIsLeftOutWhenUnticked() {
			AGP agp = Open(Table);
			Generate(agp);
			Assert.Contains("p: start page", File.ReadAllText(Out("index.php")));
			File.Delete(Out("index.php"));
			CheckedListBox lst = Member<CheckedListBox>(agp, "lstItems");
			// SetItemChecked raises ItemCheck, whose handler clears ItemGen, and GenScript then
			// skips index; t_list still appears because table scripts are never added to the list.
			lst.SetItemChecked(lst.Items.Cast<AGPControlListItem>().ToList().FindIndex(i => i.ItemID == "index"), false);
			Generate(agp);
			Assert.False(File.Exists(Out("index.php")));
			Assert.True(File.Exists(Out("t_list.php")));
		}

		[Fact]
		public void SourceFilesAreCopied() {
			Generate(Open(Table));
			Assert.True(File.Exists(Out("phpfn.php")));
			// The log sits beside p.xml and records each copied source file with its subfolder.
			Assert.Contains(Path.Combine("out", "js", "ew.js"), File.ReadAllText(Path.Combine(Dir, "p.log")));
		}

		[Fact]
		public void DatabasesAreCopiedUnlessUnticked() {
			// The string closes Database and reopens it, so the LinkDatabase nodes become children
			// of Project, where LoadList reads them; out/data is made beforehand through a file.
			AGP agp = Open(Table + "</Database><LinkDatabase DBID='L' DBType='SQLITE' DBPhyPath='l.db' DBPath='~/data' /><LinkDatabase DBID='U' DBType='ACCESS' DBPhyPath='u.mdb' /><Database>",
				string.Empty, "DBType='SQLITE' DBPhyPath='a.db'", "a.db", "l.db", "u.mdb", "out/data/keep");
			// Unticked on the item itself rather than through the list box.
			Member<AGPProject>(agp, "Project").ControlList.Item("@u").ItemGen = false;
			Generate(agp);
			Assert.True(File.Exists(Out("a.db")) && File.Exists(Out("data/l.db")));
			Assert.False(File.Exists(Out("u.mdb")));
		}

		[Fact]
		public void SqlExpressFileIsCopiedWithItsLog() {
			Generate(Open(Table + "</Database><LinkDatabase DBID='Y' DBConnstr='Server=.\\SQLExpress;AttachDbFilename=y.mdf' />" +
				"<LinkDatabase DBID='Z' DBConnstr='Server=db;AttachDbFilename=z.mdf' /><Database>",
				string.Empty, "DBConnstr='Server=.\\SQLExpress;AttachDbFilename=x.mdf;Integrated Security=True' DBPath='~/data/'",
				"x.mdf", "x_log.ldf", "y.mdf", "z.mdf", "out/data/keep"));
			// The SQL Express files land in DBPath with their _log.ldf; y.mdf has no DBPath and
			// goes to the root, while z.mdf, on another server, is expected not to be copied.
			Assert.True(File.Exists(Out("data/x.mdf")) && File.Exists(Out("data/x_log.ldf")) && File.Exists(Out("y.mdf")));
			Assert.False(File.Exists(Out("z.mdf")));
		}

		[Fact]
		public void ConfigFileHoldsUserLevels() {
			// rel.xml is written only after Open, and the test expects its ProjID as relatedid
			// after Generate.
			AGP agp = Open(Tbl("t", "TblType='TABLE' TblGen='True' TblAnonymous='3'"), "AppRelatedProject='rel.xml'", "SecDefault='1,\"Staff\",15'");
			File.WriteAllText(Path.Combine(Dir, "rel.xml"), "<Project ProjID='R' />");
			Generate(agp);
			XmlDocument Doc = new XmlDocument();
			Doc.Load(Out("p_security/p.xml"));
			XmlElement prj = (XmlElement)Doc.DocumentElement.FirstChild;
			// The anonymous level -2 is expected before the SecDefault levels; the table's own
			// entry carries TblAnonymous.
			Assert.Equal(new[] { "p", "-2,\"Anonymous\",0;1,\"Staff\",15", "R" }, new[] { prj.GetAttribute("id"), prj.GetAttribute("userlevel"), prj.GetAttribute("relatedid") });
			Assert.Equal("-2,\"Anonymous\",3;", ((XmlElement)prj.FirstChild).GetAttribute("userlevel"));
			// UploadPath ~/up is expected as the folder out/up.
			Assert.True(File.Exists(Out("p_security/index.php")) && Directory.Exists(Out("up")));
		}

		[Fact]
		public void CssLogoAndFaviconAreCopied() {
			Generate(Open(Table, "CSS='a.css' HeaderLogo='logo.png' FavIcon='fav.ico'", string.Empty, "a.css", "logo.png", "fav.ico"));
			Assert.True(File.Exists(Out("css/a.css")) && File.Exists(Out("images/logo.png")) && File.Exists(Out("fav.ico")));
		}

		[Fact]
		public void LanguageFilesAndLocales() {
			// Written into the shared language folder beside the test assembly, so it stays there
			// for later tests.
			File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language", "fr.xml"), "<ew-language id='fr' />");
			Generate(Open(Table, "MultiLanguage='True' LanguageFiles='english.xml,fr.xml' DefaultLanguageFile='none.xml'"));
			Assert.True(File.Exists(Out("lang/english.xml")) && File.Exists(Out("lang/fr.xml")) && File.Exists(Out("lang/locale/en.json")));
			// The missing default file none.xml is expected not to be copied, and fr gets no
			// locale file.
			Assert.False(File.Exists(Out("lang/none.xml")) || File.Exists(Out("lang/locale/fr.json")));
		}

		[Fact]
		public void VariableClashesAreSettled() {
			// Table 'o d' turns into o_d and clashes with table o_d; o_list clashes with o plus
			// its list script; field amount clashes with chart amount.
			AGP agp = Open(Tbl("o d", "TblType='TABLE' TblGen='True'", "<Field FldName='amount' /><Chart ChartName='amount' />") +
				Tbl("o_d", "TblType='TABLE' TblGen='True'") + Tbl("o", "TblType='TABLE' TblGen='True'") + Tbl("o_list", "TblType='TABLE' TblGen='True'"));
			Generate(agp);
			AGPDatabase DB = Member<AGPProject>(agp, "Project").DB;
			// The test expects a leading underscore on the later name of each clash, and x__amount
			// for the field.
			Assert.Equal(new[] { "o_d", "_o_d", "o", "_o_list" }, DB._Tables.Select(t => t.TblVar));
			Assert.Equal("x__amount", DB._Tables[0]._Fields[0].FldVar);
			Assert.True(File.Exists(Out("_o_d_list.php")) && File.Exists(Out("_o_list_list.php")));
		}

		[Fact]
		public void OutputFoldersAreMade() {
			AGP agp = Open(Table);
			// A folder control added after Open; CreateOutputFolders is called alone, without a
			// run.
			Member<AGPProject>(agp, "Project").Controls.Add(new AGPControl { CtrlID = "_api", CtrlType = "folder", CtrlOFolder = "api", CtrlOFolderJson = "{}" });
			Call(agp, "CreateOutputFolders");
			Assert.True(Directory.Exists(Out("css")) && Directory.Exists(Out("images")) && Directory.Exists(Out("lang")));
			Assert.False(Directory.Exists(Out("_security")) || Directory.Exists(Out("api")));
		}

		[Fact]
		public void ConditionsAreChecked() {
			AGP agp = Open(Table, string.Empty, "DBType='SQLITE'");
			AGPProject Project = Member<AGPProject>(agp, "Project");
			// Typed Int32, so gt compares 3 with 2 as numbers.
			Project.Properties.Add(new AGPProject.AGProperty { Id = "Level", Type = "Int32", Value = "3" });
			Project.CurrentCtrl = Project.Controls.Find(c => c.CtrlID == "list");
			Project.DB.SetTableSeq(1);
			Project.DB.CurrentTableItem.SetFieldSeq(1);
			// Each condition is scope/property/operator/value: | separates alternatives, a comma
			// joins conditions that must all hold, and quotes around the value are stripped; a
			// missing value or unknown scope is expected to pass.
			foreach (string cond in new[] { "proj/ProjVar/eq/p", "proj/ProjVar/eq/q|p", "proj/ProjVar/ne/q", "proj/Level/gt/2", "db/DBType/eq/SQLITE",
				"table/TblName/in/xtx|t", "table/TblName/ni/x", "field/FldName/eq/id", "ctrl/CtrlID/eq/'list'", "proj/ProjVar/eq", "proj/ProjVar/gt/x", "x/y/eq/z" })
				Assert.True((bool)Call(agp, "CheckCond", cond, null), cond);
			foreach (string cond in new[] { "proj/ProjVar/eq/p,proj/ProjVar/eq/q", "proj/ProjVar/eq/q|r", "proj/Level/gt/3", "table/TblName/ni/t", "ctrl/CtrlID/ne/list" })
				Assert.False((bool)Call(agp, "CheckCond", cond, null), cond);
		}

		[Fact]
		public void GenTableUnitFitsUnitsAndTypes() {
			// Units are listed comma-separated; with 'x, report' the space before report is
			// expected to keep the report unit from matching.
			AGP agp = Open(Table + Tbl("n", "TblType='TABLE' TblSysGenUnits='x,list'") + Tbl("s", "TblType='REPORT' TblSysGenUnits='x, report'"));
			AGPTable[] Tbls = Member<AGPProject>(agp, "Project").DB._Tables.ToArray();
			Assert.True((bool)Call(agp, "GenTableUnit", Tbls[1], "list", "table", string.Empty));
			Assert.False((bool)Call(agp, "GenTableUnit", Tbls[1], "report", "report", string.Empty));
			Assert.False((bool)Call(agp, "GenTableUnit", Tbls[2], "report", "report", string.Empty));
			Assert.False((bool)Call(agp, "GenTableUnit", Tbls[0], "report", "report", string.Empty));
			Assert.False((bool)Call(agp, "GenTableUnit", Tbls[0], "list", "table", "table/TblName/eq/n"));
		}

		[Fact]
		public void FailureOrCancelStopsTheRun() {
			AGP agp = Open(Table);
			// A template file that cannot be read sets ProjErr, and the expected missing index.php
			// shows that the run stops there.
			Member<AGPProject>(agp, "Project").Controls.Find(c => c.CtrlID == "list").CtrlFile = "missing.php";
			Assert.Contains("Failed to generate 't_list.php'. Error: ", Generate(agp));
			Assert.False(File.Exists(Out("index.php")));

			Member<AGPProject>(agp, "Project").Controls.Find(c => c.CtrlID == "list").CtrlFile = "list.php";
			Button btnCancel = agp.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Cancel");
			// BeginInvoke needs a window handle, which Show creates.
			agp.Show(); // Cancel is pressed while the run lets the window handle its events
			// The queued click runs at the first Application.DoEvents inside the run, after
			// btnGenerate_Click has cleared Cancelled.
			agp.BeginInvoke((Action)btnCancel.PerformClick);
			Assert.EndsWith("Cancelled.\r\n", Generate(agp));
			// The cancel is expected to land before t_list.php is written.
			Assert.False(File.Exists(Out("t_list.php")));
		}
	}
}
