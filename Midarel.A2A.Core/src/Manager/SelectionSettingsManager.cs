/*
 * Reads and writes SelectionSettings as XML through XmlSerializer. A failed Read is logged through
 * Trace.Write and yields null instead of throwing, while Write lets any exception from opening or
 * serializing escape to the caller.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Midarel.A2A.Common;
using Midarel.A2A.Models;

namespace Midarel.A2A.Manager
{
	/// <summary>
	/// SelectionSettingsの入出力管理クラス。
	/// </summary>
	public class SelectionSettingsManager
	{
		/// <summary>
		/// XMLからオブジェクトを読み込みます。
		/// </summary>
		/// <param name="filePath">ファイルパス。</param>
		/// <returns>読み込んだオブジェクト。</returns>
		public SelectionSettings Read(string filePath)
		{
			XmlSerializer	serializer = new XmlSerializer( typeof(SelectionSettings) );

			// Any failure while opening or deserializing, including a missing file, is handled by
			// the catch below.
			try {
				using( FileStream fileStream = new FileStream( filePath, FileMode.Open, FileAccess.Read ) ) {
					return serializer.Deserialize( fileStream ) as SelectionSettings;
				}
			}
			catch( Exception ex ) {
				Trace.Write( ex );
				return null;
			}
		}

		/// <summary>
		/// オブジェクトをXMLファイルに書き込みます。
		/// </summary>
		/// <param name="settings">設定オブジェクト。</param>
		/// <param name="filePath">ファイルパス。</param>
		public void Write(SelectionSettings settings, string filePath)
		{
			XmlSerializer	serializer = new XmlSerializer( typeof(SelectionSettings) );

			// FileMode.Create overwrites an existing file of the same path from the start.
			using( FileStream fileStream = new FileStream( filePath, FileMode.Create ) ) {
				serializer.Serialize( fileStream, settings );
			}
		}
	}
}
