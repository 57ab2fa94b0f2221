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
    /// elements; a statement is found as "Type.id". Several maps may share a namespace. A
    /// statement may pull in a &lt;sql id&gt; fragment of its map with &lt;include refid&gt;.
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
                var fragments = new Dictionary<string, string>();
                foreach (XmlNode node in mapDoc.DocumentElement.SelectNodes("//*[local-name()='sql'][@id]"))
                {
                    fragments[((XmlElement)node).GetAttribute("id")] = node.InnerText;
                }
                foreach (XmlNode node in mapDoc.DocumentElement.SelectNodes("//*[@id]"))
                {
                    if (!StatementKinds.Contains(node.LocalName))
                    {
                        continue;
                    }
                    string id = ((XmlElement)node).GetAttribute("id");
                    string key = ns.Length == 0 ? id : ns + "." + id;
                    if (statements.ContainsKey(key))
                    {
                        throw new DataMapperException("The statement " + key + " is defined twice (" + resource + ").");
                    }
                    statements.Add(key, StatementText(node, fragments, resource).Trim());
                }
            }

            return new SqlMapper(dataSource.GetAttribute("connectionString"), statements);
        }

        private static readonly HashSet<string> StatementKinds =
            new HashSet<string> {"statement", "select", "insert", "update", "delete", "procedure"};

        /// <summary>
        /// The statement's text, with each &lt;include refid="x"/&gt; replaced by the text of the
        /// map's &lt;sql id="x"&gt; fragment.
        /// </summary>
        private static string StatementText(XmlNode statement, Dictionary<string, string> fragments, string resource)
        {
            var text = new System.Text.StringBuilder();
            foreach (XmlNode child in statement.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == "include")
                {
                    string refid = ((XmlElement)child).GetAttribute("refid");
                    string fragment;
                    if (!fragments.TryGetValue(refid, out fragment))
                    {
                        throw new DataMapperException("No sql fragment " + refid + " in " + resource + ".");
                    }
                    text.Append(' ').Append(fragment).Append(' ');
                }
                else if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                {
                    text.Append(child.Value);
                }
            }
            return text.ToString();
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
