// Stand-in for the remote web services: the data a service starts with, read from a seed file.
using System;
using System.IO;
using Sytato.Utility.Json;

namespace Services
{
	/// <summary>
	/// Reads the seed files of the services that have data no route creates (templates, documents...).
	/// </summary>
	public static class ServiceSeed
	{
		/// <summary>
		/// The environment variable that names the folder of the seed files.
		/// </summary>
		public const string FolderVariable = "SERVICES_SEED";

		/// <summary>
		/// Reads PREFIX.json (slashes in the prefix read as '-') from the folder named by SERVICES_SEED; null if the
		/// variable is unset or the file is missing.
		/// </summary>
		public static T Load<T>(string prefix) where T : class
		{
			string folder = Environment.GetEnvironmentVariable(FolderVariable);
			if (string.IsNullOrEmpty(folder))
				return null;
			string path = Path.Combine(folder, prefix.Replace('/', '-') + ".json");
			return File.Exists(path) ? JsonUtility.FromJson<T>(File.ReadAllText(path)) : null;
		}
	}
}
