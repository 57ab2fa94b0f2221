using System;
using System.IO;
using System.Reflection;
using System.Configuration;

namespace Midarel.A2A.Utilities
{
    /// <summary>
    /// Provides a set of <i>static</i> methods on application level.
    /// </summary>
    public static class ApplicationUtility
    {
        /// <summary>
        /// Gets the application path.
        /// </summary>
        /// <returns>Current application path.</returns>
		public static string GetAppPath()
		{
			// Element 0 of the command-line arguments is the program path, so this is the
			// executable's folder, independent of the working directory.
			return Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
		}

        /// <summary>
        /// Gets the application path.
        /// </summary>
        /// <param name="addPath">The add path.</param>
        /// <returns>The application path and add path.</returns>
		public static string GetAppPath(string addPath)
		{
			// If addPath is rooted, Path.Combine returns it unchanged and the application folder
			// is ignored.
			return Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), addPath);
		}

		/// <summary>
        /// Gets the application setting value.
        /// </summary>
        /// <param name="keyName">A string that contains the key whose value is to be retrieved.</param>
        /// <returns>A string that contains the value of the key.</returns>
        public static string GetAppSetting(string keyName)
        {
            // Returns null when the key is absent from the configuration.
            return ConfigurationManager.AppSettings[keyName];
        }

        /// <summary>
        /// Gets the application setting value.
        /// </summary>
        /// <param name="keyName">A string that contains the key whose value is to be retrieved.</param>
        /// <param name="args">An <see cref="object[]"/> that contains zero or more objects to format.</param>
        /// <returns>A string that contains the value of the key.</returns>
        public static string GetAppSetting(string keyName, params object[] args)
        {
            // A missing key passes null to string.Format, which throws ArgumentNullException.
            return string.Format(GetAppSetting(keyName), args);
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <returns>Current application's name</returns>
        public static string GetAppName()
        {
            // GetEntryAssembly is null when called from unmanaged hosts, which makes this throw.
            return Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
        }
    }
}
