using System;
using System.Windows.Forms;

namespace EW
{
	static class Program
	{
		// Open the project file named on the command line, else the one the user picks
		[STAThread]
		static void Main(string[] args) {
			string file = string.Empty;
			if (args.Length > 0) {
				file = args[0];
			} else {
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = "Project files (*.xml)|*.xml|All files (*.*)|*.*";
				if (dlg.ShowDialog() != DialogResult.OK) return;
				file = dlg.FileName;
			}
			Application.EnableVisualStyles();
			Application.Run(new AGP(file));
		}
	}
}
