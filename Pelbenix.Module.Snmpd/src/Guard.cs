/*
 * Argument and file checks that throw standard .NET exceptions so that bad input fails before any
 * work starts.
 */
using System.IO;

namespace Pelbenix.Module.Snmpd
{
    public static class Guard
    {
        public static void ArgumentNotNull(object argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new System.ArgumentNullException(argumentName);
            }
        }
        /// <summary>
        /// Null gives ArgumentNullException and "" gives ArgumentException; whitespace-only strings
        /// such as " " pass.
        /// </summary>
        public static void ArgumentNotNullOrEmpty(string argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new System.ArgumentNullException(argumentName);
            }

            if (argumentValue.Length == 0)
            {
                throw new System.ArgumentException("Argument Must Not Be Empty", argumentName);
            }
        }

        /// <summary>
        /// File.Exists returns false for missing files and also for null, invalid or inaccessible
        /// paths, so all of these throw FileNotFoundException carrying the path.
        /// </summary>
        public static void ExistFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"File not found. - {path}", path);
            }
        }
    }
}
