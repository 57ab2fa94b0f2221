/*
 * Turns an application's link settings, given as a comma-separated key=value string or as the
 * attributes of an XML element, into a key dictionary and hands it to ParseInfoDic. ParseInfoDic
 * finds the protocol from the bind or connect entry and strips the scheme from the address values.
 * It then dispatches by protocol to the network or serial link-info parser. A missing name,
 * missing arguments, a missing protocol or an unsupported scheme ends in a LinkerRegistException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using NLog;

namespace Pelbenix.Linkers
{
    internal sealed class AppInfo
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static ILinkInfo Parse(string appName, string strArgs)
        {
            if (string.IsNullOrEmpty(appName))
            {
                throw new LinkerRegistException("name is null");
            }
            if (string.IsNullOrEmpty(strArgs))
            {
                throw new LinkerRegistException("strArgs is null");
            }

            var infoDic = strArgs.ToLower().Split(',')
                .Select(info => info.Trim().Split('='))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0], pair => pair[1]);
            return ParseInfoDic(appName, infoDic);
        }

        public static ILinkInfo DeSerialize(XPathNavigator xpath)
        {
            string appName = xpath.GetAttribute("name", "");
            if (string.IsNullOrEmpty(appName))
            {
                throw new LinkerRegistException("name is null");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xpath.OuterXml);

            // Every attribute except name becomes an entry; unlike Parse, nothing is lowercased,
            // so attribute names and the protocol must already be in the lowercase forms that
            // ParseInfoDic looks up.
            var infoDic = doc.DocumentElement.Attributes.Cast<XmlAttribute>()
                .Where(attr => !"name".Equals(attr.Name))
                .ToDictionary(attr => attr.Name, attr => attr.Value);

            return ParseInfoDic(appName, infoDic);
        }

        internal static ILinkInfo ParseInfoDic(string appName, Dictionary<string, string> infoDic)
        {
            if (log.IsTraceEnabled)
            {
                log.Trace("{0} 개의 link info 요소 추출.", infoDic.Count);
                foreach (KeyValuePair<string, string> pair in infoDic)
                {
                    log.Trace("{0} : {1}", pair.Key, pair.Value);
                }
            }

            //(a) 프로토콜 추출
            string[] protocolKeys = new[] { "b", "bind", "c", "con" };
            // The protocol comes from whichever of the four keys the dictionary yields first; a
            // default pair (null key) means none of them is present.
            KeyValuePair<string, string> proPair = infoDic.FirstOrDefault(pair => protocolKeys.Contains(pair.Key));
            if (proPair.Equals(default(KeyValuePair<string, string>)))
            {
                log.Error("프로토콜 추출 실패");
                throw new LinkerRegistException(string.Format("couldn't find protocol. argument must have in ['b', 'bind', 'c', 'con'] argument"));
            }

            int index = 0;
            if ((index = proPair.Value.IndexOf("://", StringComparison.Ordinal)) < 0)
            {
                throw new LinkerRegistException(string.Format("protocol syntax must be [protocol]://[value] but input is {0}", proPair.Value));
            }

            //prdocol://ip:port
            string protocol = proPair.Value.Substring(0, index);
            string bindInfo = infoDic.ContainsKey("b") ? GetProtocolValue(infoDic["b"]) :
                                infoDic.ContainsKey("bind") ? GetProtocolValue(infoDic["bind"]) : null;
            string conInfo = infoDic.ContainsKey("c") ? GetProtocolValue(infoDic["c"]) :
                                infoDic.ContainsKey("con") ? GetProtocolValue(infoDic["con"]) : null;
            string boundrate = infoDic.ContainsKey("br") ? infoDic["br"] : infoDic.ContainsKey("boudrate") ? infoDic["boudrate"] : null;
            string isAutoCon = infoDic.ContainsKey("autocon") ? infoDic["autocon"] : null;

            switch (protocol)
            {
                case "tcp":
                case "udp":
                    return LinkInfos.NetLinkInfo.Parse(appName, protocol, bindInfo, conInfo, isAutoCon);
                case "com":
                    return LinkInfos.ComLinkInfo.Parse(appName, protocol, bindInfo, boundrate);
                default:
                    throw new LinkerRegistException(string.Format("Protocol \"{0}\" Not Supported.", protocol));
            }
        }


        private static string GetProtocolValue(string src)
        {
            int index = src.IndexOf("://", StringComparison.Ordinal);
            if (index < 0)
            {
                return src;
            }

            return src.Substring(index + 3);
        }
    }
}
