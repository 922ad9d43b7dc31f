/*
 * Declares part of a form with a nested path wrapper, a parameterless delegate type and an enum of
 * device kinds.
 */
using System.IO;
using System.Xml.Serialization;
using System.Web.Services.Configuration;

namespace Alnotor.PocketSetup {
	/// <summary>
	/// Summary description for MainFormAdb.
	/// </summary>
	public partial class MainFormAdb : System.Windows.Forms.Form {
		private class PathElement {
			/// <summary>
			/// CheckRootAvaible starts false, as no value is assigned here.
			/// </summary>
			public PathElement(string path) {
				Path = path;
			}

			public string Path { get; set; }
			public bool CheckRootAvaible { get; set; }

			public override string ToString() {
				return Path;
			}

			/// <summary>
			/// Defers to the base hash, so hashing stays per instance rather than per Path.
			/// </summary>
			public override int GetHashCode() {
				return base.GetHashCode();
			}
		}

		private delegate void RemoteDeviceHandler();

		enum TSD_Type {
			None,
			Win,
			Android,
		}
	}
}
