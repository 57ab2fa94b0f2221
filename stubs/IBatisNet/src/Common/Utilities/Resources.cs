// Stand-in for the IBatisNet library (IBatisNet.Common.Utilities), written from this project's calls.
using System;
using System.IO;
using System.Xml;

namespace IBatisNet.Common.Utilities
{
    public static class Resources
    {
        /// <summary>
        /// Loads an XML file named relative to the application base directory. Windows-style
        /// separators in the name are accepted on every platform.
        /// </summary>
        public static XmlDocument GetConfigAsXmlDocument(string resource)
        {
            var doc = new XmlDocument();
            doc.Load(GetFullPath(resource));
            return doc;
        }

        internal static string GetFullPath(string resource)
        {
            string path = resource.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }
    }
}
