using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EW
{
	// The main window: the list of what will be generated, Generate, Cancel, progress and log
	public partial class AGP : Form
	{
		private AGPProject Project;
		private string sDefaultExt = string.Empty;
		private string sDefaultPage = string.Empty;
		private CheckedListBox lstItems = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
		private ProgressBar prgGen = new ProgressBar { Dock = DockStyle.Bottom, Minimum = 0, Maximum = 100 };
		private TextBox txtLog = new TextBox { Dock = DockStyle.Bottom, Height = 150, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

		public AGP(string file) {
			Text = "AGP - " + Path.GetFileName(file);
			Size = new System.Drawing.Size(600, 500);
			FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35 };
			Button btnGenerate = new Button { Text = "Generate" };
			Button btnCancel = new Button { Text = "Cancel" };
			btnGenerate.Click += btnGenerate_Click;
			btnCancel.Click += (s, e) => AGPVars.STATUS.Cancelled = true;
			pnlButtons.Controls.AddRange(new Control[] { btnGenerate, btnCancel });
			Controls.AddRange(new Control[] { lstItems, pnlButtons, prgGen, txtLog });

			AGPVars.STATUS = new AGPStatus(txtLog);
			AGPVars.ProjectFileName = Path.GetFullPath(file);
			AGPVars.TemplateFolder = common.LoadRegDefault("TemplateFolder");
			// Paths in a project are relative to its folder
			Directory.SetCurrentDirectory(Path.GetDirectoryName(AGPVars.ProjectFileName));
			Project = new AGPProject(AGPVars.ProjectFileName);
			GenerateScript(true);

			foreach (AGPControlListItem item in Project.ControlList.Items)
				lstItems.Items.Add(item, item.ItemGen);
			lstItems.ItemCheck += (s, e) => ((AGPControlListItem)lstItems.Items[e.Index]).ItemGen = (e.NewValue == CheckState.Checked);
		}

		private void btnGenerate_Click(object sender, EventArgs e) {
			AGPVars.STATUS.Cancelled = false;
			Project.ProjErr = string.Empty;
			CheckTblVar(true);
			CreateOutputFolders();
			int cnt = GenerateScript(false);
			if (!string.IsNullOrEmpty(Project.ProjErr))
				AGPVars.STATUS.SendMessage(Project.ProjErr, true);
			else if (AGPVars.STATUS.StatusIsCancelled())
				AGPVars.STATUS.SendMessage("Cancelled.", true);
			else
				AGPVars.STATUS.SendMessage(cnt + " file(s) generated.", true);
		}

		// Use the project variable as project ID when there is none
		private void CheckProjectID() {
			if (string.IsNullOrEmpty(Project.ProjID)) Project.ProjID = Project.ProjVar;
		}

		// Fill the empty variable names of the table, its fields and charts
		private void LoadTableVariables(AGPTable Tbl) {
			if (Tbl.TblVar == string.Empty) Tbl.TblVar = VarName(Tbl.TblName);
			foreach (AGPField Fld in Tbl._Fields) {
				if (Fld.FldParm == string.Empty) Fld.FldParm = VarName(Fld.FldName);
				if (Fld.FldVar == string.Empty) Fld.FldVar = "x_" + Fld.FldParm;
			}
			foreach (AGPChart Chart in Tbl._Charts) {
				if (Chart.ChartVar == string.Empty) Chart.ChartVar = VarName(Chart.ChartName);
			}
		}

		// Variable name: characters that are not letters, digits or "_" become "_"
		private static string VarName(string name) {
			return Regex.Replace(name, @"[^\p{L}\p{Nd}_]", "_");
		}

		// Number of tables to generate
		private int GetGenCount() {
			return Project.DB._Tables.Count(t => t.TblGen);
		}

		private void ShowProgress(int value) {
			prgGen.Value = Math.Max(0, Math.Min(100, value));
			Application.DoEvents();
		}

		private void UpdateProgress() {
			AGPVars.gen_count++;
			ShowProgress(AGPVars.gen_count_all == 0 ? 0 : AGPVars.gen_count * 100 / AGPVars.gen_count_all);
		}

		// Output path of a file in a folder of the destination (the folder is made unless testrun)
		private string OutDSN(string folder, string file = "", bool testrun = false) {
			string path = common.ProperFolderName(Project.Destination) + common.ProperFolderName(folder);
			if (!testrun) common.ForceFolder(path);
			return path + file;
		}

		private void SaveDataToFile(string file, string data) {
			File.WriteAllText(file, data);
		}

		// Add a written file to the generation log beside the project file
		private void WriteGenLog(string file) {
			File.AppendAllText(Path.ChangeExtension(AGPVars.ProjectFileName, ".log"), file + Environment.NewLine);
		}

		// Copy the template's source files (only count them on a test run)
		private int CopySource(bool testrun, int total) {
			string srcFolder = Path.Combine(AGPVars.TemplateFolder, "source");
			if (!Directory.Exists(srcFolder)) return 0;
			string[] files = Directory.GetFiles(srcFolder, "*", SearchOption.AllDirectories);
			if (!testrun) {
				AGPVars.STATUS.SendMessage("Copying source files...", true);
				for (int i = 0; i < files.Length; i++) {
					string outfile = OutDSN(Path.GetDirectoryName(files[i]).Substring(srcFolder.Length).TrimStart(Path.DirectorySeparatorChar), Path.GetFileName(files[i]));
					try {
						File.Copy(files[i], outfile, true);
					} catch (Exception ex) {
						Project.ProjErr = "Failed to copy file '" + common.GetFileName(outfile) + "'. Error: " + ex.Message + ".";
						break;
					}
					WriteGenLog(outfile);
					ShowProgress((i + 1) * 100 / total);
				}
			}
			return files.Length;
		}

		private int GenTableScript(AGPTable Tbl, bool testrun) {
			return GenControlScripts("table,report", Tbl.TblVar + "_", testrun, false, Tbl);
		}

		private int GenChartScript(AGPChart Chart, bool testrun) {
			return GenControlScripts("chart", Project.DB.CurrentTableItem.TblVar + "_" + Chart.ChartVar + "_", testrun);
		}

		private int GenFieldScript(AGPField Fld, bool testrun) {
			return GenControlScripts("field", Project.DB.CurrentTableItem.TblVar + "_" + Fld.FldParm + "_", testrun);
		}

		private int GenOtherScript(bool testrun, string types, bool addToList) {
			return GenControlScripts(types, string.Empty, testrun, addToList);
		}

		// One script named prefix + control ID for each control of the types whose condition
		// holds (for a table, GenTableUnit decides)
		private int GenControlScripts(string types, string prefix, bool testrun, bool addToList = false, AGPTable Tbl = null) {
			int cnt = 0;
			string[] typeList = types.Split(',');
			foreach (AGPControl Ctrl in Project.Controls) {
				if (!typeList.Contains(Ctrl.CtrlType)) continue;
				Project.CurrentCtrl = Ctrl;
				if (Tbl != null ? GenTableUnit(Tbl, Ctrl.CtrlID, Ctrl.CtrlType, Ctrl.CtrlCond) : CheckCond(Ctrl.CtrlCond))
					cnt += GenScript(Ctrl, prefix + Ctrl.CtrlID, testrun, addToList);
				if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())) break;
			}
			return cnt;
		}

		// Write one script from the control's template file, each {{Name}} replaced by the property
		// of the current field, chart, table or project (only count it on a test run)
		private int GenScript(AGPControl Ctrl, string name, bool testrun, bool addToList) {
			string file = name + "." + sDefaultExt;
			if (testrun) {
				if (addToList) Project.ControlList.Add(name, file, true, "Generate script");
				return 1;
			}
			if (Project.ControlList.ItemExist(name) && !Project.ControlList.Item(name).ItemGen) return 0;
			try {
				string data = File.ReadAllText(Path.Combine(AGPVars.TemplateFolder, Ctrl.CtrlFile));
				AGPTable Tbl = Project.DB.CurrentTableItem;
				object[] objs = { Tbl?.CurrentFieldItem, Tbl?.CurrentChartItem, Tbl, Project };
				data = Regex.Replace(data, @"\{\{(\w+)\}\}", m => {
					foreach (object obj in objs) {
						PropertyInfo p = obj?.GetType().GetProperty(m.Groups[1].Value);
						if (p != null) return Convert.ToString(p.GetValue(obj, null));
					}
					return m.Value;
				});
				string outfile = OutDSN(Ctrl.CtrlOFolder, file);
				AGPVars.STATUS.SendMessage("Generating " + file + "...", true);
				SaveDataToFile(outfile, data);
				WriteGenLog(outfile);
				UpdateProgress();
			} catch (Exception ex) {
				Project.ProjErr = "Failed to generate '" + file + "'. Error: " + ex.Message + ".";
			}
			return 1;
		}

		// Copy a file into a folder of the destination (only list it on a test run)
		private bool CopyFileToDest(string id, string msg, string desc, string src, string dest, bool testrun, string name = "") {
			if (name == string.Empty) name = common.GetFileName(src);
			if (testrun) {
				Project.ControlList.Add(id, name, true, desc);
				Project.ControlList.Item(id).ItemHasHeaderFooter = false;
				return true;
			}
			if ((Project.ControlList.ItemExist(id) && !Project.ControlList.Item(id).ItemGen) || !File.Exists(src)) return false;
			AGPVars.STATUS.SendMessage(msg, true);
			string outfile = OutDSN(dest, name);
			File.Copy(src, outfile, true);
			WriteGenLog(outfile);
			UpdateProgress();
			return true;
		}

		// Write the language file src into the folder dest as name (multiLanguage and the last
		// option do not change the file this generator writes)
		private bool CreateLangFile(string id, string msg, string desc, string src, string dest, string name, bool testrun, bool multiLanguage, bool option) {
			return CopyFileToDest(id, msg, desc, src, dest, testrun, name);
		}

		// Copy the locale file of a language id
		private bool CopyLocaleFile(string lang, bool testrun) {
			string src = Path.Combine(AGPVars.LanguageFolder, "locale", lang + ".json");
			return File.Exists(src) && CopyFileToDest("@locale_" + lang, "Copying locale file " + lang + ".json...", "Copy locale file", src, GetFolder("_language", "locale"), testrun);
		}
	}
}
