namespace Alnotor.Requirements.Problems
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Alnotor.Infrastructure;
	using Alnotor.Requirements.GUI.Model;

	/// <summary>
	/// Проверки машины, которые нужны программе.
	/// </summary>
	public static class ProblemsFactory
	{
		/// <summary>
		/// The folder that Log writes into (created as the fix) and the platform install dir from
		/// the registry (no automatic fix).
		/// </summary>
		public static List<ProblemWrapper> GetBaseAndCommonProblemsWrappers(string appId)
		{
			// Before Log is initialised, relative log names go under CommonApplicationData\Alnotor\Logs.
			string logFolder = Log.IsInitialized
				? Path.GetDirectoryName(Log.FilePath)
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alnotor", "Logs");
			return new List<ProblemWrapper>
			{
				new ProblemWrapper("Log folder " + (string.IsNullOrEmpty(appId) ? "" : appId + " ") + logFolder,
					() => Directory.Exists(logFolder), () => Directory.CreateDirectory(logFolder)),
				new ProblemWrapper("Platform install folder (registry InstallDir)",
					() => Directory.Exists(PlatformRegistry.GetPlatformInstallDir())),
			};
		}
	}
}
