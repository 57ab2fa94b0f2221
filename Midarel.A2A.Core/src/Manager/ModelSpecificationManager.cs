/*
 * Loads and saves a ModelSpecificationCollection as XML through XmlSerializer. Read catches every
 * exception, logs it through Trace.Write and returns null, so callers must check the result for
 * null. Write has no catch, so its exceptions reach the caller.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Midarel.A2A.Common;
using Midarel.A2A.Models;

namespace Midarel.A2A.Manager
{
	/// <summary>
	/// ModelSpecificationの入出力管理クラス。
	/// </summary>
	public class ModelSpecificationManager
	{
		/// <summary>
		/// XMLからオブジェクトを読み込みます。
		/// </summary>
		/// <param name="filePath">ファイルパス。</param>
		/// <returns>読み込んだオブジェクト。</returns>
		public ModelSpecificationCollection Read(string filePath)
		{
			XmlSerializer	serializer = new XmlSerializer( typeof(ModelSpecificationCollection) );

			// A missing file, a bad path or XML that does not match the collection's shape all end
			// in the catch below rather than propagating.
			try {
				using( FileStream fileStream = new FileStream( filePath, FileMode.Open, FileAccess.Read ) ) {
					return serializer.Deserialize( fileStream ) as ModelSpecificationCollection;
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
		public void Write(ModelSpecificationCollection settings, string filePath)
		{
			XmlSerializer	serializer = new XmlSerializer( typeof(ModelSpecificationCollection) );

			// FileMode.Create truncates an existing file before the new XML is written.
			using( FileStream fileStream = new FileStream( filePath, FileMode.Create ) ) {
				serializer.Serialize( fileStream, settings );
			}
		}
	}
}
