// Stand-in for KitManagement.Core.KitManager, the toolset's kit manager: it lists the kits found
// in the folder that BREWMP_TOOLSET names.
namespace KitManagement.Core
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Knows which platform kits are installed.
    /// </summary>
    public static class KitManager
    {
        /// <summary>
        /// One Platform for each folder in %BREWMP_TOOLSET%\platforms, in ordinal order, the last
        /// being the default. Empty when the variable or the folder is missing.
        /// </summary>
        public static Platform[] GetPlatforms()
        {
            string toolset = Environment.GetEnvironmentVariable("BREWMP_TOOLSET");
            if (String.IsNullOrEmpty(toolset) == true)
            {
                return new Platform[0];
            }

            string platformsPath = Path.Combine(toolset, "platforms");
            if (Directory.Exists(platformsPath) == false)
            {
                return new Platform[0];
            }

            string[] names = Directory.GetDirectories(platformsPath)
                .Select(Path.GetFileName)
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToArray();
            return names.Select((name, i) => new Platform { Name = name, IsDefault = i == names.Length - 1 }).ToArray();
        }
    }
}
