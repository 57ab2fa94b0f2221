/*
 * Appends a formatted record of an exception to a per-day log file kept in a log folder under the
 * application path. Write collects the current time, a hex hash of the exception's Source, the
 * source itself, the failing method's name, the message and the stack trace. It then writes them
 * in a single append. The class has only static members and a private constructor, so it is never
 * instantiated.
 */
using System;
using System.IO;
using System.Text;

using Midarel.A2A.Utilities;

namespace Midarel.A2A.Common
{
	/// <summary>
	/// ログを書くクラスです。
	/// </summary>
	public sealed class Trace
	{
		private const string	LogDirectoryPath	= "log";

		/// <summary>
		/// 例外の情報をログファイルに保存します。
		/// </summary>
		/// <param name="ex">保存する例外。</param>
		public static void Write(Exception ex)
		{
			StringBuilder message = new StringBuilder();

			message.AppendFormat("[{0}]\n",           DateTime.Now);
			// Source and TargetSite are dereferenced directly, so the exception passed in must
			// have both set.
			message.AppendFormat("(HashCode)  0x{0:X}\n", ex.Source.GetHashCode());
			message.AppendFormat("(Source)    {0}\n", ex.Source);
			message.AppendFormat("(Name)      {0}\n", ex.TargetSite.Name);
			message.AppendFormat("(Exception) {0}\n", ex.Message);
			message.AppendFormat("(StackTrace)\n{0}\n", ex.StackTrace);

			// The format strings above use bare \n, and the stack trace may contain them too;
			// every one is turned into the platform line break here.
			message = message.Replace( "\n", Environment.NewLine );

			string appDirPath = ApplicationUtility.GetAppPath( LogDirectoryPath );

			// StreamWriter does not create missing folders, so the log folder has to exist before
			// the file is opened.
			if( Directory.Exists( appDirPath ) == false ) {
				Directory.CreateDirectory( appDirPath );
			}

			// Append mode, with the file named by application name and today's date, puts every
			// exception of one day into the same file, each record after the previous one.
			using( StreamWriter writer = new StreamWriter( Path.Combine( appDirPath, string.Format( "{0}-{1:yyyy-MM-dd}.log", ApplicationUtility.GetAppName(),  DateTime.Today ) ), true ) ) {
				writer.WriteLine( message.ToString() );
			}
		}

		/// <summary>
		/// Create an instance of <see cref="Trace"/>.
		/// </summary>
		private Trace()
		{
		}
	}
}
