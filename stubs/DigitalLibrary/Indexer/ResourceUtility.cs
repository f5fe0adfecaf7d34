// Stand-in for the desktop program (Sytato.DigitalLibrary.Utility): resource file helpers. Applying a patch needs
// the licence of the resource, which the stand-in's LicenseManager never holds, so every patch is refused.
using System;
using Sytato.Utility.Logging;

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// Helpers for resource files.
	/// </summary>
	public static partial class ResourceUtility
	{
		/// <summary>
		/// Applies the patch to the existing resource (null: none) and writes the result; false if it can't.
		/// </summary>
		public static bool PatchResource(LicenseManager licenseManager, string existingPath, string patchPath, string outputPath)
		{
			if (!licenseManager.HasResourceLicense(existingPath ?? patchPath))
			{
				Log.Warn("No licence to patch '{0}'.", existingPath ?? patchPath);
				return false;
			}
			throw new NotSupportedException("The stand-in applies no patches.");
		}

		static readonly Logger Log = LogManager.GetLogger("ResourceUtility");
	}
}
