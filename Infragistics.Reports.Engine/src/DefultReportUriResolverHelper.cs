/*
 * Resolves a report URI to a stream through the WPF application resource APIs, with one method per
 * source: a resource in an assembly, a content file, or the site of origin. Each returns null when
 * nothing is found. A separate method loads the assembly named in a URI's ";component" segment.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using Infragistics.Reports.Licensing;

namespace Infragistics.Reports.Engine
{
    internal static class DefultReportUriResolverHelper
    {
        /// <summary>
        /// Gets the report from resource. This is used for when the path is embeded in a resource file but
        /// not specified as content. This will reject the uri if a parameter is specified as the base reportUri
        /// must be specified.
        /// </summary>
        /// <param name="reportUri">The report URI.</param>
        public static Stream GetReportFromResource(Uri reportUri)
        {
            // Only URIs naming an assembly through a ";component" segment are looked up here; any
            // other URI yields null.
            if (reportUri.ToString().IndexOf(";component", StringComparison.OrdinalIgnoreCase) == -1)
            {
                return null;
            }

            var resource = Application.GetResourceStream(reportUri);
            if (resource == null)
            {
                return null;
            }

            return resource.Stream;
        }

        public static Stream GetReportFromContent(Uri reportUri)
        {
            // Null is returned when no Application object exists, before GetContentStream is
            // called.
            if (Application.Current == null)
            {
                return null;
            }
            var resource = Application.GetContentStream(reportUri);
            if (resource == null)
            {
                return null;
            }
            return resource.Stream;
        }

        public static Stream GetReportFromSiteOfOrigin(Uri reportUri)
        {
            var resource = Application.GetRemoteStream(reportUri);
            if (resource == null)
            {
                return null;
            }
            return resource.Stream;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Need to catch all possible errors.")]
        public static Assembly LoadAssemblyFromUri(Uri reportUri)
        {
            if (reportUri == null)
            {
                return null;
            }
            // The original string is unescaped and split on '/', and the first segment containing
            // ";component" gives the assembly name before its ';'; e.g.
            // "/MyReports;component/Sales.igr" yields "MyReports".
            string unescaped = Uri.UnescapeDataString(reportUri.OriginalString);
            string[] segments = unescaped.Split('/');
            string assemblyName = null;
            foreach (string segment in segments)
            {
                if (segment.IndexOf(";component", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    assemblyName = segment.Split(';')[0];
                    break;
                }
            }

            Assembly asm;
            if (!string.IsNullOrEmpty(assemblyName))
            {
                try
                {
                    var currentAssembly = Assembly.GetExecutingAssembly();
                    // The assembly from GetAssemblyStoredUnderSameBasePath for the name plus
                    // ".dll" is used when non-null, otherwise Assembly.Load by name; an exception
                    // from either makes the result null.
                    Assembly sameDirectoryAssembly = currentAssembly.GetAssemblyStoredUnderSameBasePath(assemblyName + ".dll");
                    asm = sameDirectoryAssembly ?? Assembly.Load(assemblyName);
                }

                // Need to return null because we don't know what this
                // assembly is
                catch
                {
                    asm = null;
                }
            }
            else
            {
                // Without a ";component" segment there is no assembly name to load.
                return null;
            }

            return asm;
        }
    }
}
