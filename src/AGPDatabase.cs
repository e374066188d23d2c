/*
 * Model the database part of a project: a database and its tables, each with fields and charts,
 * filled by AGPProject from the attributes of XML nodes of the same names. The Current*Item
 * properties are cursors that the generator sets before writing a script, so that {{Name}}
 * placeholders read the table, field or chart in hand. Positions passed to the Seq methods count
 * from 1.
 */
using System.Collections.Generic;

namespace EW
{
	// A database whose file may be copied with the scripts
	public class AGPDatabase_base
	{
		public string DBID { get; set; } = string.Empty;
		public string DBType { get; set; } = string.Empty;
		public string DBPath { get; set; } = string.Empty;
		public string DBPhyPath { get; set; } = string.Empty;
		public string DBConnstr { get; set; } = string.Empty;
	}

	// The project's database and its tables
	public class AGPDatabase : AGPDatabase_base
	{
		public string SecDefault { get; set; } = string.Empty;
		/// <summary>
		/// Filled in project-file order by the AGPProject constructor, so TableSeq(1) is the first
		/// Table node.
		/// </summary>
		public List<AGPTable> _Tables = new List<AGPTable>();
		/// <summary>
		/// Null until SetTableItem or SetTableSeq runs; GenChartScript and GenFieldScript read its
		/// TblVar with no check, so it must be set first.
		/// </summary>
		public AGPTable CurrentTableItem { get; set; }

		public int TableCount {
			get { return _Tables.Count; }
		}

		// Table by position, from 1
		public AGPTable TableSeq(int i) {
			// Valid i runs from 1 to TableCount; 0 or anything past the count throws
			// ArgumentOutOfRangeException.
			return _Tables[i - 1];
		}

		public void SetTableItem(string name) {
			// Exact, case-sensitive match; an unknown name sets CurrentTableItem to null rather
			// than leaving it unchanged.
			CurrentTableItem = _Tables.Find(t => t.TblName == name);
		}

		public void SetTableSeq(int i) {
			CurrentTableItem = TableSeq(i);
		}
	}

	// A linked database
	public class AGPLinkDatabase : AGPDatabase_base
	{
	}

	/// <summary>
	/// Each property is set from the Table attribute of the same name, converted to the property's
	/// type, so TblAnonymous='3' becomes the int 3.
	/// </summary>
	public class AGPTable
	{
		public string TblName { get; set; } = string.Empty;
		public string TblVar { get; set; } = string.Empty;
		public string TblCaption { get; set; } = string.Empty;
		public string TblType { get; set; } = string.Empty;
		public string TblReportType { get; set; } = string.Empty;
		public string TblCustomSQL { get; set; } = string.Empty;
		public string TblCustomError { get; set; } = string.Empty;
		public string TblSysGenUnits { get; set; } = string.Empty;
		public string TblSecurity { get; set; } = string.Empty;
		public int TblAnonymous { get; set; }
		public bool TblUserLevelPriv { get; set; }
		public bool TblGen { get; set; }
		public bool TblLoaded { get; set; } = true;
		public int DashboardCount { get; set; }
		public List<AGPField> _Fields = new List<AGPField>();
		public List<AGPChart> _Charts = new List<AGPChart>();
		/// <summary>
		/// GenScript looks a placeholder up in the current field before the chart, table and
		/// project, so a field property hides a table property of the same name.
		/// </summary>
		public AGPField CurrentFieldItem { get; set; }
		public AGPChart CurrentChartItem { get; set; }

		public int FieldCount {
			get { return _Fields.Count; }
		}

		public int ChartCount {
			get { return _Charts.Count; }
		}

		// Field by position, from 1
		public AGPField FieldSeq(int i) {
			return _Fields[i - 1];
		}

		// Chart by position, from 1
		public AGPChart ChartSeq(int i) {
			return _Charts[i - 1];
		}

		public void SetFieldSeq(int i) {
			CurrentFieldItem = FieldSeq(i);
		}

		public void SetChartItem(string name) {
			CurrentChartItem = _Charts.Find(c => c.ChartName == name);
		}
	}

	public class AGPField
	{
		public string FldName { get; set; } = string.Empty;
		public string FldParm { get; set; } = string.Empty;
		public string FldVar { get; set; } = string.Empty;
		public bool FldGenerate { get; set; }
	}

	public class AGPChart
	{
		public string ChartName { get; set; } = string.Empty;
		public string ChartVar { get; set; } = string.Empty;
		public bool ShowChart { get; set; }
	}
}
