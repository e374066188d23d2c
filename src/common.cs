using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;

namespace EW
{
	// Common functions
	public static class common
	{
		// Folder name ending in a separator ("" stays "")
		public static string ProperFolderName(string folder) {
			if (string.IsNullOrEmpty(folder) || folder.EndsWith(Path.DirectorySeparatorChar.ToString()) || folder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				return folder;
			return folder + Path.DirectorySeparatorChar;
		}

		// Create a folder and its parents
		public static void ForceFolder(string folder) {
			if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
		}

		public static string GetFileName(string path) {
			return Path.GetFileName(path);
		}

		// Convert a value to the System type named
		public static object cData(object value, string typeName) {
			return Convert.ChangeType(value, Type.GetType("System." + typeName));
		}

		// Type name without its namespace
		public static string getTypeName(string fullName) {
			return fullName.Substring(fullName.LastIndexOf('.') + 1);
		}

		// Strip enclosing quotes
		public static string NoQuote(string str) {
			if (str.Length >= 2 && (str[0] == '"' || str[0] == '\'') && str[str.Length - 1] == str[0])
				return str.Substring(1, str.Length - 2);
			return str;
		}

		public static string GetNodeAtt(XmlNode node, string name) {
			return node.Attributes?[name]?.Value ?? string.Empty;
		}

		public static string ZeroPad(int n, int width) {
			return n.ToString().PadLeft(width, '0');
		}

		// Setting from HKEY_CURRENT_USER\Software\EW\AGP, else the default folder beside the
		// program ("language" for LanguageFolder, "template" for TemplateFolder)
		public static string LoadRegDefault(string name) {
			string retval = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\EW\AGP", name, null));
			if (string.IsNullOrEmpty(retval))
				retval = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name.Replace("Folder", string.Empty).ToLowerInvariant());
			return retval;
		}

		// Set an object's properties from the node's attributes of the same names
		public static void LoadNodeAtts(object obj, XmlNode node) {
			foreach (XmlAttribute att in node.Attributes) {
				PropertyInfo p = obj.GetType().GetProperty(att.Name);
				if (p != null && p.CanWrite) p.SetValue(obj, cData(att.Value, getTypeName(p.PropertyType.FullName)), null);
			}
		}
	}
}
