// Stand-in for the IBatisNet library (IBatisNet.DataMapper.Configuration), written from this project's calls.
using System.Collections.Generic;
using System.Xml;
using IBatisNet.Common.Utilities;

namespace IBatisNet.DataMapper.Configuration
{
    /// <summary>
    /// Builds an ISqlMapper from a SqlMap config:
    /// &lt;sqlMapConfig&gt;&lt;database&gt;&lt;dataSource connectionString="..."/&gt;&lt;/database&gt;
    /// &lt;sqlMaps&gt;&lt;sqlMap resource="conf/..."/&gt;&lt;/sqlMaps&gt;&lt;/sqlMapConfig&gt;.
    /// Each map is &lt;sqlMap namespace="Type"&gt; holding select/insert/update/delete/statement
    /// elements; a statement is found as "Type.id". Several maps may share a namespace.
    /// </summary>
    public class DomSqlMapBuilder
    {
        public ISqlMapper Configure(XmlDocument document)
        {
            XmlElement dataSource = First(document, "dataSource");
            if (dataSource == null || !dataSource.HasAttribute("connectionString"))
            {
                throw new DataMapperException("The SqlMap config has no dataSource with a connectionString.");
            }

            var statements = new Dictionary<string, string>();
            foreach (XmlElement map in Elements(document, "sqlMap"))
            {
                string resource = map.GetAttribute("resource");
                if (resource.Length == 0)
                {
                    continue;
                }
                XmlDocument mapDoc = Resources.GetConfigAsXmlDocument(resource);
                string ns = mapDoc.DocumentElement.GetAttribute("namespace");
                foreach (XmlNode node in mapDoc.DocumentElement.SelectNodes("//*[@id]"))
                {
                    string id = ((XmlElement)node).GetAttribute("id");
                    string key = ns.Length == 0 ? id : ns + "." + id;
                    if (statements.ContainsKey(key))
                    {
                        throw new DataMapperException("The statement " + key + " is defined twice (" + resource + ").");
                    }
                    statements.Add(key, node.InnerText.Trim());
                }
            }

            return new SqlMapper(dataSource.GetAttribute("connectionString"), statements);
        }

        private static IEnumerable<XmlElement> Elements(XmlDocument doc, string localName)
        {
            foreach (XmlNode node in doc.GetElementsByTagName("*"))
            {
                if (node.LocalName == localName)
                {
                    yield return (XmlElement)node;
                }
            }
        }

        private static XmlElement First(XmlDocument doc, string localName)
        {
            foreach (XmlElement element in Elements(doc, localName))
            {
                return element;
            }
            return null;
        }
    }
}
