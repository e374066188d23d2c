/*
 * Generates a project's output scripts and copies their supporting files. It runs in two modes.
 * With testrun true, each step registers items in Project.ControlList and returns counts. With
 * testrun false, the database and miscellaneous copy steps here check each item's ItemGen before
 * writing anything. GenerateScript settles per-table flags, copies databases and source files,
 * then walks tables, charts and fields, and finally produces miscellaneous and "other" outputs.
 * Steps share state through Project's current table/field selection, Project.ProjErr and AGPVars
 * status, so a table must be made current before CheckCond or a generator reads it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Linq;

namespace EW
{
    public partial class AGP 
	{

        #region Generate script

		// Generate all scripts
		private int GenerateScript(bool testrun) {
			// Sums the counts returned by every step; on a test run a positive total is what ends
			// the table walk early.
			int cnt = 0;

			CheckProjectID(); // Check project id
			LoadProjectVariables(); // load variables

			// Check and settle custom queries
			AGPVars.gen_count_all = 0;

			// For each table, clears stale errors on dashboard/custom reports. It turns off
			// non-dashboard/custom tables with no fields and dashboards with no dashboard items.
			foreach (AGPTable Tbl in Project.DB._Tables) {
				// Dashboard and custom reports lose their error here, so the error check below can
				// never disable them.
				if ((Tbl.TblReportType == "dashboard" || Tbl.TblReportType == "custom") && Tbl.TblCustomError != string.Empty) Tbl.TblCustomError = string.Empty;
				if ((Tbl.TblReportType != "dashboard" &&
					Tbl.TblReportType != "custom" && 
					Tbl.FieldCount <= 0) ||
					(Tbl.TblReportType == "dashboard" && Tbl.DashboardCount <= 0)) 
					Tbl.TblGen = false;

				// A leftover custom error disables CUSTOMVIEW and REPORT tables. For other table
				// types the error and the custom SQL are both discarded and the table keeps its
				// flag.
				if (!string.IsNullOrEmpty(Tbl.TblCustomError)) 
				{
					if (Tbl.TblType == "CUSTOMVIEW" || Tbl.TblType == "REPORT") {
						Tbl.TblGen = false;
					} else {
						Tbl.TblCustomError = string.Empty;
						Tbl.TblCustomSQL = string.Empty;
					}
				}

				Project.DB.SetTableItem(Tbl.TblName);
				LoadTableVariables(Tbl);
			}

			// Computed only after the loop above has settled every TblGen flag.
			AGPVars.gen_count_all = GetGenCount();
			AGPVars.gen_count = 0;

			// b_dependents is set to true just above, so both dependent blocks always run.
			bool b_dependents = true;
			if (b_dependents) {

				// GenDB returns 1 only when a database file copy throws, after setting ProjErr;
				// otherwise it returns 0.
				cnt += GenDB(Project.DB, testrun);
				// Link databases
				foreach (AGPLinkDatabase linkDB in Project.LinkDBs) // Copy linked databases
					cnt += GenDB(linkDB, testrun);

				// On a real run, a test pass is made first to get the number of source files. That
				// number is then passed to the real copy as the base for its progress.
				if (testrun) {
					cnt += CopySource(testrun, 0); // Copy source files - testrun
				} else {
					int srcCount = CopySource(true, 0);
					cnt += CopySource(testrun, srcCount); // Copy source files
					ShowProgress(0);
				}
			
				// A test run clears ProjErr and carries on, but a cancelled status is not reset
				// here. A real run stops and returns the running count.
				if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) {
					if (testrun) 
						Project.ProjErr = string.Empty; // Ignore errors
					else
						return cnt;
				}
			}

			// Tables are visited by 1-based sequence number. A table switched off can still be
			// generated when it lists system gen units.
			for (int rdIndex = 1; rdIndex <= Project.DB.TableCount; rdIndex++) {
				AGPTable Tbl =  Project.DB.TableSeq(rdIndex);
				
				// generate for each table
				if (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)) 
				{
						
					Project.DB.SetTableSeq(rdIndex);
					LoadTableVariables(Tbl);

					// generate for each output
					cnt += GenTableScript(Tbl, testrun);

					// cnt already includes the database and source counts. If those are positive,
					// a test run stops after the first table it generates, and that table's charts
					// and fields are never visited.
					if (testrun && cnt > 0) {
						break; // No need to test more
					}

					if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())) 
						return cnt;
				}

				// Charts and fields are only visited for tables with TblGen set, not for tables
				// generated only through system gen units.
				if (Tbl.TblGen) {
					for (int i = 1; i <= Tbl.ChartCount; i++) {
						AGPChart Chart = Tbl.ChartSeq(i);
						bool b = false;
						// Only visible charts are generated, each with its table and chart made
						// current first.
						if (Chart.ShowChart) {
							Project.DB.SetTableItem(Tbl.TblName);
							Tbl.SetChartItem(Chart.ChartName);
							b = true;
						}

						if (b) {
							cnt += GenChartScript(Chart, testrun);

							if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())) 
								return cnt;
						}

					}
				}

				if (Tbl.TblGen) {
					for (int i = 1; i <= Tbl.FieldCount; i++) {
						AGPField Fld = Tbl.FieldSeq(i);
						if (Fld.FldGenerate)
						{
							// The chart loop above re-selects the table by name, so table and
							// field are selected again by sequence before each field is generated.
							Project.DB.SetTableSeq(rdIndex);
							Tbl.SetFieldSeq(i);

							cnt += GenFieldScript(Fld, testrun);

							if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())) 
								return cnt;
						}
					}
				}
			}

			if (b_dependents) {

				cnt += GenMisc(testrun);

				if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())) 
					return cnt;

				// Generate simple actions
				cnt += GenOtherScript(testrun, "other,simple,system", true);

				if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
					return cnt;
				
			}
			
			return cnt;
		}

		// Check table variables
		private void CheckTblVar(bool CheckCtrl = false) {
			// Makes every loaded table's TblVar unique by prefixing underscores. Optionally, it
			// also stops a table variable from equalling another table's variable plus "_" plus a
			// table/report control id. Then it makes chart and field variables unique within each
			// generated table. CurrentCulture comparison is case-sensitive, so "Orders" and
			// "orders" do not clash.
			List<string> rootlist = new List<string>();
			List<string> tlist = new List<string>();
			StringComparison cmptype = StringComparison.CurrentCulture;

			// OrderBy is stable and puts generated tables first, so they keep their names. If a
			// generated and a skipped table are both "orders", the skipped one becomes "_orders".
			List<AGPTable> Tbls = Project.DB._Tables.FindAll(x => x.TblLoaded).OrderBy(y => y.TblGen? 0 : 1).ToList();
			
			string TableVar = string.Empty;

			// Check table variable
			foreach (AGPTable Tbl in Tbls) {
				TableVar = Tbl.TblVar;
				// Prefixes repeat until free: "a" becomes "_a", then "__a", and so on.
				while (rootlist.Exists(v => v.Equals(TableVar, cmptype))) {
					TableVar = "_" + TableVar;
				}	
				if (TableVar != Tbl.TblVar) Tbl.TblVar = TableVar;
				rootlist.Add(TableVar);
			}

			if (CheckCtrl) {

				// Check whether Tbl variable is the same as control variable
				Tbls = Project.DB._Tables.FindAll(x => x.TblGen && x.TblVar.Contains("_"));
				// Collects ids of table and report controls with an empty CtrlTagExt; only
				// generated tables whose variable contains "_" are rechecked against them.
				List<string> ctrlIds = new List<string>();
				foreach (AGPControl Ctrl in Project.Controls) {
					if ((Ctrl.CtrlType == "table" || Ctrl.CtrlType == "report") && Ctrl.CtrlTagExt == "") ctrlIds.Add(Ctrl.CtrlID);
				}

				foreach (AGPTable Tbl in Tbls) {
					TableVar = Tbl.TblVar;
					string Found = rootlist.Find(v => v.Equals(TableVar, cmptype));
					// The table's own name is taken out of rootlist so it cannot match itself, and
					// it is re-added, possibly changed, at the end.
					if (!string.IsNullOrEmpty(Found)) rootlist.Remove(Found);

					bool exitloop = false;
					// Example: tables "a" and "a_list" with control id "list". "a_list" equals "a"
					// + "_" + "list", so it becomes "_a_list", and the scan repeats until no pair
					// matches.
					while (!exitloop) {
						bool checknext = false;
						foreach (string s in ctrlIds) {
							foreach (string t in rootlist) {
								if (TableVar.Equals(t + "_" + s, cmptype)) {
									TableVar = "_" + TableVar;
									checknext = true;
									break;
								}
							}
							if (checknext) {
								break;
							}
						}
						if (!checknext) exitloop = true;
					}
					if (TableVar != Tbl.TblVar) Tbl.TblVar = TableVar;
					rootlist.Add(TableVar);
				}
			} // End If
		
			// Check field variable
			foreach (AGPTable Tbl in Project.DB._Tables) {
				// Charts are added to tlist before fields, so a field name that equals a chart
				// variable is also prefixed.
				if (Tbl.TblLoaded && (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits))) {
					tlist.Clear();
					foreach (AGPChart Chart in Tbl._Charts) {
						string ivar = Chart.ChartVar;
						while (tlist.Exists(v => v.Equals(ivar, cmptype))) {
							ivar = "_" + ivar;
						}
						if (ivar != Chart.ChartVar) Chart.ChartVar = ivar; // catch changes
						tlist.Add(Chart.ChartVar);
					}

					foreach (AGPField Fld in Tbl._Fields) {
						string ivar = Fld.FldParm;
						while (tlist.Exists(v => v.Equals(ivar, cmptype))) {
							ivar = "_" + ivar;
						}
						// Only FldVar is rewritten to "x_" plus the prefixed name, and FldParm
						// keeps its value. The prefixed name is what goes into tlist, so a
						// later duplicate field is checked against it.
						if (ivar != Fld.FldParm) Fld.FldVar = "x_" + ivar;
						tlist.Add(ivar);
					}
				}	
			}


		}
				
		// Add system generate unit variables
		private string AddSysGenUnits(string units, string id) {
			// Convert.ToString turns a null units string into "", so null units yield just the id.
			// Examples: "a,,b" with "c" gives "a,b,c", and "a" with "a" stays "a".
			List<string> unit_list = Convert.ToString(units).Split(',').ToList();
			if (!unit_list.Contains(id)) unit_list.Add(id);
			unit_list = unit_list.Where(s => !String.IsNullOrEmpty(s)).Distinct().ToList(); // Clear blanks, distinct
			return string.Join(",", unit_list);
		}

		// Check table and gen unit
		private bool GenTableUnit(AGPTable Tbl, string sId, string sType, string sCond) {
		    // Starts from TblGen, and an exact, case-sensitive match of sId in the comma list
		    // TblSysGenUnits forces true. Then the unit type must fit the table type: "table"
		    // accepts TABLE, VIEW, CUSTOMVIEW and LINKTABLE, and "report" accepts only REPORT. Any
		    // other sType gives false.
		    bool gen = Tbl.TblGen;
			if (!string.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
				string[] units = Tbl.TblSysGenUnits.Split(',');
				foreach (string i in units) {
					if (i == sId) {
						gen = true;
						break;
					}
				}
			}
			if (gen) {
				if (sType == "table" && 
					(Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW" || Tbl.TblType == "LINKTABLE")) gen = true;
				else if (sType == "report" && Tbl.TblType == "REPORT") gen = true;
				else gen = false;
			}

			if (gen) {
				// CheckCond's "table" conditions read CurrentTableItem, so the table is made
				// current before the condition is evaluated.
				Project.DB.SetTableItem(Tbl.TblName);
				gen = CheckCond(sCond);
			}

			return gen;
		}


		// Copy database files
		private int GenDB(AGPDatabase_base DBObj, bool testrun) {
			// A null DBPath becomes empty, which later selects Project.Destination as the target
			// folder.
			string dbPath = string.IsNullOrEmpty(DBObj.DBPath)? string.Empty : DBObj.DBPath; // Relative path (optional)

			string srcPath = string.Empty;

			string uploadPath = string.IsNullOrEmpty(Project.UploadPath)? string.Empty : Project.UploadPath; // Upload path (optional)
			// A leading "~" and one following slash are stripped, so "~/uploads" becomes "uploads"
			// relative to the app root.
			if (uploadPath.Length >= 1 && uploadPath.Substring(0, 1) == "~") {
				uploadPath = uploadPath.Substring(1);
				if (uploadPath.Length >= 1 && (uploadPath.Substring(0, 1) == "/" || uploadPath.Substring(0, 1) == "\\")) uploadPath = uploadPath.Substring(1);
			}
			// The upload folder is only created for paths without "://" and without a "\\" UNC
			// prefix.
			if (!string.IsNullOrEmpty(uploadPath) && !uploadPath.Contains("://") && !uploadPath.StartsWith("\\\\")) {
				string destpath = Project.AppRootFolder.Trim();
				destpath = common.ProperFolderName(destpath) + uploadPath;
				common.ForceFolder(destpath);
			}

			string destFolder = Project.AppRootFolder.Trim();
			destFolder = common.ProperFolderName(destFolder);

			string dbDest = string.Empty;

			// Without a database path, files go to Project.Destination. A "~" path is reduced to a
			// path relative to the app root, the same way as the upload path.
			if (string.IsNullOrEmpty(dbPath)) {
				destFolder = Project.Destination;
				destFolder = common.ProperFolderName(destFolder);

			} else if (dbPath.Length >= 1 && dbPath.Substring(0, 1) == "~") {
				dbPath = dbPath.Substring(1);
				if (dbPath.Length >= 1 && (dbPath.Substring(0, 1) == "/" || dbPath.Substring(0, 1) == "\\")) dbPath = dbPath.Substring(1);
			}

			// A null DBType goes to the default branch. Access and SQLite use the physical file
			// path directly.
			switch (DBObj.DBType?.ToUpperInvariant()) {
			case "ACCESS":
				srcPath = DBObj.DBPhyPath;
				break;
			case "SQLITE":
				srcPath = DBObj.DBPhyPath;
				break;
			default:
				// Only connection strings with both AttachDbFilename and \SQLExpress yield a file.
				// The path runs from the first "=" after AttachDbFilename to the next ";" or the
				// end, e.g. "AttachDbFilename=C:\d\app.mdf;" gives "C:\d\app.mdf".
				if (!string.IsNullOrEmpty(DBObj.DBConnstr)) {
					int npos = DBObj.DBConnstr.IndexOf("AttachDbFilename", StringComparison.InvariantCultureIgnoreCase);
					int spos = DBObj.DBConnstr.IndexOf("\\SQLExpress", StringComparison.InvariantCultureIgnoreCase);
					if (npos >= 0 && spos >= 0) {
						spos = DBObj.DBConnstr.IndexOf("=", npos);
						int epos = DBObj.DBConnstr.IndexOf(";", npos);
						if (spos >= 0) {
							if (epos >= 0) {
								srcPath = DBObj.DBConnstr.Substring(spos + 1, epos - spos - 1);
							} else {
								srcPath = DBObj.DBConnstr.Substring(spos + 1);
							}
						}
					}
				}
				break;
			}

			// When no source path was found, srcPath stays empty, File.Exists is false, and the
			// method returns 0 without copying.
			string dbName = common.GetFileName(srcPath);

			if (!string.IsNullOrEmpty(dbPath)) // dbPath relative path
				destFolder = common.ProperFolderName(PathCombine(destFolder, dbPath));

			dbDest = destFolder + dbName;

			if (File.Exists(srcPath)) {

				// Copying is only attempted for relative database paths, i.e. with no UNC prefix
				// and no colon; an empty dbPath counts as relative.
				if (!(dbPath.StartsWith("\\\\") || dbPath.IndexOf(":") >= 0)) { // relative path

					bool db_path_not_created = false;

					if (!string.IsNullOrEmpty(destFolder) && !Directory.Exists(Path.GetFullPath(destFolder))) {

						int mb_res = AGPVars.STATUS.ShowStatus3("Folder does not exist",
							"Destination folder '" + destFolder + "' for database '" + dbName + "' does not exist.\r\n\r\nDo you want to create it?", 
							"Yes,No");

						// ShowStatus3 returns the index of the chosen button, so 0 is the first
						// one, "Yes".
						if (mb_res == 0) { // Yes
							common.ForceFolder(destFolder);
						} else {
							AGPVars.STATUS.SendMessage("Database Folder " + destFolder + " not created. Database will not be copied. Make sure you set up the correct database path for the " + AGPVars.ProjectType + " scripts to work correctly.", true);
							db_path_not_created = true;
						}

					}


					bool db_gen = false;
					if (!string.IsNullOrEmpty(destFolder) && Directory.Exists(Path.GetFullPath(destFolder))) {


						// Nothing is registered or copied when source and destination resolve to
						// the same file.
						if (Path.GetFullPath(srcPath) != Path.GetFullPath(dbDest)) {

							// The control-list key is "@" plus the lowercased DBID, or "@db" when
							// none. On a real run an unregistered key leaves db_gen false, so no
							// copy happens.
							string dbId = DBObj.DBID;
							if (string.IsNullOrEmpty(dbId)) dbId = "db";
							dbId = "@" + dbId.ToLowerInvariant();
							if (testrun) {
								Project.ControlList.Add(dbId, dbName, true, "Copy database");	
								Project.ControlList.Item(dbId).ItemHasHeaderFooter = false;
							} else {
								if (Project.ControlList.ItemExist(dbId)) db_gen = Project.ControlList.Item(dbId).ItemGen;
								if (db_gen) {		
									UpdateProgress();
								}
							}
						}

					}

					try { // File copy
						if (db_gen && !db_path_not_created && !testrun) { // File copy
						    System.IO.File.Copy(srcPath, dbDest, true);
							// For a case-sensitive ".mdf" name, a companion log file is copied too
							// when present: "app.mdf" gives "app_log.ldf".
							if (srcPath.EndsWith(".mdf")) {
								srcPath = srcPath.Substring(0, srcPath.Length-4) + "_log.ldf";
								dbDest = dbDest.Substring(0, dbDest.Length-4) + "_log.ldf";
								if (System.IO.File.Exists(srcPath)) System.IO.File.Copy(srcPath, dbDest, true);
							}

						}

					} catch (Exception ex) {
						// Sets ProjErr for GenerateScript's error check and returns 1 instead of
						// rethrowing.
						string name = common.GetFileName(dbDest);
						Project.ProjErr = "Failed to copy file '" + name + "'. Error: " + ex.Message + ".";
						return 1; // Error
					}

				}

			}

			return 0; // OK
		}

		// Path combine
		private string PathCombine(string BasePath, string RelPath) {
			// Path.Combine returns RelPath unchanged when it is rooted. GetFullPath then resolves
			// "." and ".." against BasePath, or against the current directory when BasePath is
			// relative.
			return Path.GetFullPath(Path.Combine(BasePath, RelPath));
		}

		// Load project variables
		private void LoadProjectVariables() {
			// Must run before any generator, since it clears the "overwrite all" choice and sets
			// the default extension and page.
			AGPVars.p_sOverwriteAll = string.Empty; // Reset overwrite all

			sDefaultExt = "php";
			
			sDefaultPage = "index.php";
		}

		// Check boolean condition
		private bool CheckCond(string str, XmlNode node = null) {

			// Items are comma-separated and must all hold. Each item is "type/prop/op/value", and
			// the value may list '|' alternatives, any one of which suffices. For example,
			// "table/TblType/eq/TABLE|VIEW" holds for either type. Empty input is true.
			try {

				if (string.IsNullOrEmpty(str)) return true;

				bool retval = true;

				string[] arrList = str.Split(',');
				foreach (string condItem in arrList) {

					string cond = condItem.Trim();

					bool is_function = false;
					// With the "function/" prefix, type names a public static parameterless method
					// of condition. Its result is converted with prop used as a type name. Length
					// > 9 requires text after the prefix.
					if (cond.Length > 9 && cond.Substring(0,9).ToLowerInvariant() == "function/") {
						cond = cond.Substring(9).Trim();
						is_function = true;
					}

					string[] arrCond = cond.Split('/');

					retval = false;
					// Items with fewer than four parts count as true.
					if (arrCond.Length >= 4) {

						string objType      = arrCond[0];
						string objProp      = arrCond[1];
						string objCond      = arrCond[2];
						string objVal       = arrCond[3];

						object objValue = null;
						string objPropType = "String";

						object conVal = null;

						string[] tVal = objVal.Split('|');

						retval = false;

						if (is_function) {
							Type t_func = typeof(condition);
							MethodInfo mtype_func = t_func.GetMethod(objType);
							// If the method is not found, objValue stays null and is compared as
							// an empty string.
							if (mtype_func != null) objValue = common.cData(mtype_func.Invoke(null, null), objProp); 
						} else {
					
							PropertyInfo pType = null;

							// An unknown type sets retval true, which skips the comparison, so the
							// item passes.
							switch (objType.ToLowerInvariant()) {
							case "ctrl": // current control
								pType = Project.CurrentControl().GetType().GetProperty(objProp);
								if (pType != null) {
									objValue = pType.GetValue(Project.CurrentControl(), null);
									objPropType = common.getTypeName(pType.PropertyType.FullName);
								}
								break; 

							case "proj": // project
								pType = Project.GetType().GetProperty(objProp);
								if (pType != null) {
									objValue = pType.GetValue(Project, null);
									objPropType = common.getTypeName(pType.PropertyType.FullName);
								} else {
									// When the project has no such property, the
									// Project.Properties list is searched by Id, and the value is
									// converted to its declared type.
									AGPProject.AGProperty ap = Project.Properties.Find(p => p.Id == objProp);
									if (ap != null) {
										objValue = ap.Value;
										objPropType = ap.Type;

										objValue = common.cData(objValue, objPropType);	
									}
								}
								break; 

							case "db": // database
								pType = Project.DB.GetType().GetProperty(objProp); 
								if (pType != null) {
									objValue = pType.GetValue(Project.DB, null);
									objPropType = common.getTypeName(pType.PropertyType.FullName);
								}
								break; 

							case "table": // table 
								// With an XML node, the attribute of that name is read as a string
								// instead of the current table's property.
								if (node != null) {
									objValue = common.GetNodeAtt(node, objProp);
									objPropType = "String";
								} else {
									pType = Project.DB.CurrentTableItem.GetType().GetProperty(objProp); 
									if (pType != null) {
										objValue = pType.GetValue(Project.DB.CurrentTableItem, null);
										objPropType = common.getTypeName(pType.PropertyType.FullName);
									}
								}
								break; 

							case "field": 
								// Reads the current field of the current table, so the caller must
								// select both first.
								pType = Project.DB.CurrentTableItem.CurrentFieldItem.GetType().GetProperty(objProp); 
								if (pType != null) {
									objValue = pType.GetValue(Project.DB.CurrentTableItem.CurrentFieldItem, null);
									objPropType = common.getTypeName(pType.PropertyType.FullName);
								}
								break; 

							default:
								retval = true;
								break; 

							}
						}

						if (!retval) {

							foreach (string val in tVal) {

								if (retval) break;

								if (is_function) {
									// Function values convert the literal with prop as its type.
									// Control values have their quotes removed only. All others
									// convert to the property's type.
									conVal = common.cData(val, objProp);
								} else if (objType.ToLowerInvariant() == "ctrl") {
									conVal = common.NoQuote(val);

								} else {
									conVal = common.cData(val, objPropType);
								}

								switch (objCond.ToLowerInvariant()) {
								case "eq": // equality
									if (Convert.ToString(objValue) == Convert.ToString(conVal)) retval = true;
									break; 

								case "ne": // inequality 
									if (Convert.ToString(objValue) != Convert.ToString(conVal)) retval = true;
									break; 

								case "gt": // greater then
									// Ordering operators convert both sides with Convert.ToInt32.
									// A non-numeric value throws, and the catch below then makes
									// the whole condition true.
									if (Convert.ToInt32(objValue) > Convert.ToInt32(conVal)) retval = true;
									break; 

								case "ge": // greater then or equal to 
									if (Convert.ToInt32(objValue) >= Convert.ToInt32(conVal)) retval = true;
									break; 

								case "lt": // less then
									if (Convert.ToInt32(objValue) < Convert.ToInt32(conVal)) retval = true;
									break; 

								case "le": // less then or equal to
									if (Convert.ToInt32(objValue) <= Convert.ToInt32(conVal)) retval = true;
									break;

								case "in":
									// "in" and "ni" test whether the literal occurs as a substring
									// of the value.
									if (Convert.ToString(objValue).IndexOf(Convert.ToString(conVal)) >= 0) retval = true;
									break;

								case "ni":
									if (Convert.ToString(objValue).IndexOf(Convert.ToString(conVal)) < 0) retval = true;
									break;

								default:
									// An unknown operator passes.
									retval = true;
									break;

								}
							}
						}
					} else {
						retval = true;
					}

					// The first failing item ends the scan and the method returns false.
					if (!retval) break;
				}

				return retval;


			} catch {
				// Any exception during parsing, reflection or conversion makes the condition true.
				return true;
			}

		}

		#endregion

		#region "Output"
		
		// Create output folders
		private void CreateOutputFolders() {
			// Control indices are 1-based. Every folder control with an output folder is passed to
			// OutDSN, except "_security" and those whose JSON contains "{".
			for (int i = 1; i <= Project.ControlCount; i++) {
				AGPControl Folder = Project.ControlItem(i);
				if (Folder.CtrlType.ToLowerInvariant() == "folder" && 
					!string.IsNullOrEmpty(Folder.CtrlOFolder) && 
					Folder.CtrlOFolder != "_security" &&
					!Folder.CtrlOFolderJson.Contains("{"))
					OutDSN(Folder.CtrlOFolder);
			}
		}

		// Get folder by ID (+ folder)
		private string GetFolder(string Id, string Folder) {
			// Example: ("_images", "icons") gives the _images output folder + "/icons". An unknown
			// id gives "/icons", and an empty Id returns Folder alone.
			string retval = string.Empty;
			if (!string.IsNullOrEmpty(Id)) {
				retval = GetFolderByID(Id);
				if (Folder != string.Empty) {
					if (!retval.EndsWith("\\") && !retval.EndsWith("/")) retval += "/";
					retval += Folder;
				}
			} else {
				retval = Folder;
			}
			return retval; 
		}

		// Get folder by ID
		private string GetFolderByID(string Id) {
			// Matches folder controls by id ignoring case and returns the first match's output
			// folder, or "" when none matches.
			for (int i = 1; i <= Project.ControlCount; i++) {
				AGPControl Folder = Project.ControlItem(i);
				if (Folder.CtrlType.ToLowerInvariant() == "folder" && Folder.CtrlID.ToLowerInvariant() == Id.ToLowerInvariant()) {
					return Folder.CtrlOFolder;
				}
			}
			return string.Empty;
		}

		// Generate miscellaneous files
		private int GenMisc(bool testrun) {

			// Handles the config file, CSS, logo, favicon and language files. A test run registers
			// each in ControlList and counts it. A real run treats an unregistered key as enabled.
			int cnt = 0;

			string src = string.Empty;
			string srcFile = Project.ProjID + ".xml";
			string logoFile;

			if (testrun) {
				Project.ControlList.Add("@config", srcFile, true, "Create project config file");
				Project.ControlList.Item("@config").ItemHasHeaderFooter = false;
				cnt++;
			} else {

				bool b = true;
				if (Project.ControlList.ItemExist("@config")) b = Project.ControlList.Item("@config").ItemGen;
				if (b) {

					// Create config file

					string outfolder = Project.AppRootFolder.Trim();

					// The config goes in the security folder under the project variable, with a
					// blank index.php written beside it.
					string securityFolder = Project.ProjVar + GetFolderByID("_security");

					outfolder = common.ProperFolderName(outfolder) + common.ProperFolderName(securityFolder);
					common.ForceFolder(outfolder);
					SaveDataToFile(outfolder + "index.php", "<?php // blank page ?>");


					AGPVars.STATUS.SendMessage("Creating project config file " + srcFile + "...\r\n");
					if (CreateConfigFile(outfolder + srcFile)) cnt = 1;
					WriteGenLog(outfolder + srcFile);

					UpdateProgress();

				}

			}

			// Copy css file
			if (!string.IsNullOrEmpty(Project.CSS)) {
				string cssName = common.GetFileName(Project.CSS);
				string cssFolder = GetFolderByID("_css");
				srcFile = OutDSN(cssFolder, cssName, testrun);
				// When the CSS already sits at its output location, nothing is registered or
				// copied.
				if (Project.CSS != srcFile) {
					if (testrun) {
						Project.ControlList.Add("@cssfile", srcFile, true, "Copy user CSS");
						Project.ControlList.Item("@cssfile").ItemHasHeaderFooter = false;	
						cnt++;
					} else {

						bool b = true;
						if (Project.ControlList.ItemExist("@cssfile")) b = Project.ControlList.Item("@cssfile").ItemGen;
						if (b && File.Exists(Project.CSS)) {
							AGPVars.STATUS.SendMessage("Copying css " + cssName + "...\r\n");
							// Copy
							File.Copy(Project.CSS, srcFile, true);
							WriteGenLog(srcFile);

							UpdateProgress();
						}

					}

				}
			}

			// Copy header logo
			src = Project.HeaderLogo;
			// The logo is only handled when its source file exists, on both runs.
			if (!string.IsNullOrEmpty(src) && File.Exists(src)) {
				srcFile = common.GetFileName(src);
				if (testrun) {
					Project.ControlList.Add("@logo", srcFile, true, "Copy logo");
					Project.ControlList.Item("@logo").ItemHasHeaderFooter = false;
					cnt++;
				} else {
					
					string imagesFolder = GetFolderByID("_images");
					logoFile = OutDSN(imagesFolder, srcFile, testrun);

					bool b = true;
					if (Project.ControlList.ItemExist("@logo")) b = Project.ControlList.Item("@logo").ItemGen;
					if (b) {
						AGPVars.STATUS.SendMessage("Copying logo...\r\n");
						System.IO.File.Copy(src, logoFile, true);
						UpdateProgress();
					}
				}
			}

			// Copy favicon
			src = Project.FavIcon;
			if (!string.IsNullOrEmpty(src)) {
				string dest = string.Empty;
				if (CopyFileToDest("@favicon", "Copying favicon...", "Copy favicon", src, dest, testrun)) cnt++;
			}

			// Language folder
			AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");

			string langFile = string.Empty;
			if (Project.MultiLanguage) langFile = Project.LanguageFiles; else langFile = Project.DefaultLanguageFile;
			if (!string.IsNullOrEmpty(langFile)) {

				// The same list is split twice: once for file names and once mapped to language
				// ids, kept index-aligned.
				string[] lang_file_array = langFile.Split(',');
				string lang_dir = GetFolderByID("_language");

				string[] lang_id_array = langFile.Split(',');
				for (int i = 0; i < lang_id_array.Length; i++) {
					lang_id_array[i] = Project.Language.GetFileId(lang_id_array[i]);
				}

				for (int rdIndex = 0; rdIndex < lang_file_array.Length; rdIndex++) {
					var sFile = lang_file_array[rdIndex];
					string sLang = lang_id_array[rdIndex];
					src = AGPVars.doublequote(sFile, 0);

					if (CreateLangFile("@lang_" + src, "Creating language file " + src + "...", "Create language file", 
						AGPVars.LanguageFolder + Path.DirectorySeparatorChar + src, lang_dir, src, testrun, Project.MultiLanguage, false)) cnt++;

					if (CopyLocaleFile(sLang, testrun)) cnt++;

				} // End For
				// The "en" locale is always copied when it is not among the project's languages.
				if (!lang_id_array.Contains("en")) {
					if (CopyLocaleFile("en", testrun)) cnt++;
				}
			} 
			
			return cnt;
		}

		// Create config file
		private bool CreateConfigFile(string outfile) {
			// An empty output path writes nothing and returns false.
			if (!string.IsNullOrEmpty(outfile)) {
				XmlDocument Doc = new XmlDocument();

				XmlDeclaration xmldecl = Doc.CreateXmlDeclaration("1.0", "UTF-8", null);
				// A new document has no root, so InsertBefore with a null reference just appends
				// the declaration.
				XmlElement root = Doc.DocumentElement;
				Doc.InsertBefore(xmldecl, root);

				XmlElement Conf = Doc.CreateElement(string.Empty, "configuration", string.Empty);
				Conf.SetAttribute("date", common.ZeroPad(DateTime.Now.Year, 4) + "/" + common.ZeroPad(DateTime.Now.Month, 2) + "/" + common.ZeroPad(DateTime.Now.Day, 2));
				Conf.SetAttribute("author", "Example Software Ltd.");
				Doc.AppendChild(Conf);

				string relprj = Project.AppRelatedProject;
				string relid = string.Empty;
				if (!string.IsNullOrEmpty(relprj)) {
					if (System.IO.File.Exists(relprj)) {
						XmlDocument relDoc = new XmlDocument();
						// With the resolver cleared, loading the related project does not fetch
						// external DTDs or entities.
						relDoc.XmlResolver = null;
						// A related project file that fails to load is ignored, and the relatedid
						// attribute is omitted.
						try {
							relDoc.Load(relprj);
							XmlElement relRoot = relDoc.DocumentElement;
							if (relRoot.Name?.ToLowerInvariant() == "project") relid = common.GetNodeAtt(relRoot, "ProjID");
						} catch (Exception) {
						}
					}
				}

				XmlElement prj = Doc.CreateElement(string.Empty, "project", string.Empty);
				prj.SetAttribute("id", Project.ProjID);
				prj.SetAttribute("file", AGPVars.ProjectFileName);
				prj.SetAttribute("name", Project.ProjVar);
				prj.SetAttribute("product", AGPVars.ProductName);
				prj.SetAttribute("version", AGPVars.ProductVersion);

				string datetimestr = common.ZeroPad(DateTime.Now.Year, 4) + "/" + common.ZeroPad(DateTime.Now.Month, 2) + "/" + common.ZeroPad(DateTime.Now.Day, 2) +
					" " + common.ZeroPad(DateTime.Now.Hour, 2) + ":" + common.ZeroPad(DateTime.Now.Minute, 2) + ":" + common.ZeroPad(DateTime.Now.Second, 2);
				prj.SetAttribute("datetime", datetimestr);
				prj.SetAttribute("languagefolder", GetFolderByID("_language"));

				string secdefaultdata = Project.DB.SecDefault;
				// A fixed -2 "Anonymous" entry with 0 is prepended to the project's default user
				// levels, separated by ";".
				secdefaultdata = "-2,\"Anonymous\",0;" + secdefaultdata;
				prj.SetAttribute("userlevel", secdefaultdata);
				
				if (!string.IsNullOrEmpty(relid)) prj.SetAttribute("relatedid", relid);
				Conf.AppendChild(prj);

				foreach (AGPTable Tbl in Project.DB._Tables) {
					// Only loaded tables are written, each with the -2 entry carrying that table's
					// TblAnonymous value.
					if (Tbl.TblLoaded) {
						XmlElement tbl = Doc.CreateElement(string.Empty, "table", string.Empty);
						tbl.SetAttribute("id", Tbl.TblVar);
						tbl.SetAttribute("name", Tbl.TblName);
						tbl.SetAttribute("caption", Tbl.TblCaption);
						secdefaultdata = Tbl.TblSecurity;
						secdefaultdata = "-2,\"Anonymous\"," + Convert.ToString(Tbl.TblAnonymous) + ";" + secdefaultdata;
						tbl.SetAttribute("userlevel", secdefaultdata);
						tbl.SetAttribute("priv", Tbl.TblUserLevelPriv? "1" : "0");
						prj.AppendChild(tbl);
					}	
				}

				Doc.Save(outfile);

				return true;
			} else {
				return false;
			}
		}
		#endregion

    }
}
