namespace EW
{
	// A control of the template: a folder, or a script made from the template file CtrlFile
	public class AGPControl
	{
		public string CtrlID { get; set; } = string.Empty;
		public string CtrlType { get; set; } = string.Empty;
		public string CtrlFile { get; set; } = string.Empty;
		public string CtrlOFolder { get; set; } = string.Empty;
		public string CtrlOFolderJson { get; set; } = string.Empty;
		public string CtrlTagExt { get; set; } = string.Empty;
		public string CtrlCond { get; set; } = string.Empty;
	}
}
