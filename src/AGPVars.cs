using System.Drawing;
using System.Windows.Forms;

namespace EW
{
	// Values shared by the whole generator
	public static class AGPVars
	{
		public static AGPStatus STATUS;
		public static int gen_count_all = 0;
		public static int gen_count = 0;
		public static string p_sOverwriteAll = string.Empty;
		public static string LanguageFolder = string.Empty;
		public static string TemplateFolder = string.Empty;
		public static string ProjectFileName = string.Empty;
		public static string ProductName = typeof(AGPVars).Assembly.GetName().Name;
		public static string ProductVersion = typeof(AGPVars).Assembly.GetName().Version.ToString();
		public static string ProjectType = "PHP";

		// Double each quote, and enclose the string in quotes when n is not 0
		public static string doublequote(string str, int n) {
			string retval = str.Replace("\"", "\"\"");
			return (n != 0) ? "\"" + retval + "\"" : retval;
		}
	}

	// The status of a generation: messages to the log, the cancel flag and questions to the user
	public class AGPStatus
	{
		private TextBox Log;
		public bool Cancelled = false;

		public AGPStatus(TextBox log) {
			Log = log;
		}

		public void SendMessage(string msg, bool newLine = false) {
			Log.AppendText(newLine ? msg + "\r\n" : msg);
		}

		public bool StatusIsCancelled() {
			return Cancelled;
		}

		// Modal dialog with one button per comma-separated caption; returns the index of the one pressed
		public int ShowStatus3(string title, string msg, string buttons) {
			int retval = -1;
			Form dlg = new Form { Text = title, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent };
			FlowLayoutPanel pnl = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(10) };
			pnl.Controls.Add(new Label { Text = msg, AutoSize = true, MaximumSize = new Size(400, 0) });
			string[] captions = buttons.Split(',');
			for (int i = 0; i < captions.Length; i++) {
				int idx = i;
				Button btn = new Button { Text = captions[i] };
				btn.Click += (s, e) => { retval = idx; dlg.Close(); };
				pnl.Controls.Add(btn);
			}
			dlg.Controls.Add(pnl);
			dlg.ShowDialog();
			return retval;
		}
	}
}
