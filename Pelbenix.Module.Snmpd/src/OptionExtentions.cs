/*
 * Loads and saves an Option from an XML file. LoadConfig applies each service element to the
 * Option in place and appends one Trap to its TrapList for every trap element with a parsable ip.
 * SaveConfig writes one service element and one trap element per TrapList entry with the same
 * attribute names and value formats, so a saved file reads back to the same settings.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Pelbenix.Module.Snmpd.Trap;

namespace Pelbenix.Module.Snmpd
{
    /// <summary>
    /// Extension methods that read and write the service and trap settings as XML under the
    /// pelbenix/snmp element.
    /// </summary>
    public static class OptionExtentions
    {
        /// <summary>
        /// 설정파일 불러오기
        /// </summary>
        /// <param name="option"></param>
        /// <param name="path">설정파일 경로</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public static Option LoadConfig(this Option option, string path)
        {
            Guard.ArgumentNotNull(option, nameof(option));
            Guard.ArgumentNotNull(path, nameof(path));

            Guard.ExistFile(path);

            XmlDocument doc = new XmlDocument();
            // A null resolver stops the load from fetching external DTDs or entities that the file
            // refers to.
            doc.XmlResolver = null;
            doc.Load(path);

            // Each matching service element is applied in turn, so with several the last one's
            // attributes win; any absent get, set, port or encoding attribute leaves the value
            // Option already held.
            var xmlNodes = doc.SelectNodes("/pelbenix/snmp/service");
            if (xmlNodes != null)
            {
                foreach (XmlNode node in xmlNodes)
                {
                    if (node.Attributes != null)
                    {
                        XmlAttribute xmlAttribute = node.Attributes["get"];
                        if (xmlAttribute != null)
                        {
                            option.GetCommunity = xmlAttribute.Value;
                        }

                        XmlAttribute setCommunity = node.Attributes["set"];
                        if (setCommunity != null)
                        {
                            option.SetCommunity = setCommunity.Value;
                        }

                        XmlAttribute port = node.Attributes["port"];
                        if (port != null)
                        {
                            // int.Parse throws FormatException on a non-numeric port, which ends
                            // the load with earlier attributes already written into option.
                            option.Port = int.Parse(port.Value);
                        }

                        XmlAttribute encoding = node.Attributes["encoding"];
                        if (encoding != null)
                        {
                            // GetEncoding accepts a name such as the WebName written by
                            // SaveConfig, and throws ArgumentException for an unknown name.
                            option.Encoding = Encoding.GetEncoding(encoding.Value);
                        }

                        XmlAttribute off = node.Attributes["off"];
                        if (off != null)
                        {
                            // bool.Parse accepts "True" or "False" in any letter case, which
                            // covers what SaveConfig writes through bool.ToString.
                            option.Off = bool.Parse(off.Value);
                        }
                        else
                        {
                            // A missing off attribute turns the service on, the counterpart of
                            // SaveConfig writing off only when it is true.
                            option.Off = false;
                        }
                    }
                }
            }

            // Traps are appended without clearing TrapList first, so loading twice into the same
            // Option lists each target twice.
            xmlNodes = doc.SelectNodes("/pelbenix/snmp/trap");
            if (xmlNodes != null)
            {
                foreach (XmlNode node in xmlNodes)
                {
                    // A fresh Trap starts off, with community "public" and the default encoding;
                    // it reaches TrapList only if its ip parses.
                    Trap.Trap trap = new Trap.Trap();
                    if (node.Attributes != null)
                    {
                        XmlAttribute ip = node.Attributes["ip"];
                        if (ip != null)
                        {
                            if (IPAddress.TryParse(ip.Value, out IPAddress ipAddress))
                            {
                                XmlAttribute port = node.Attributes["port"];
                                int trapPort = 162;
                                if (port != null)
                                {
                                    trapPort = int.Parse(port.Value);
                                }
                                trap.IpEndPoint = new IPEndPoint(ipAddress, trapPort);

                                XmlAttribute community = node.Attributes["community"];
                                if (community != null)
                                {
                                    trap.Community = community.Value;
                                }

                                XmlAttribute encoding = node.Attributes["encoding"];
                                if (encoding != null)
                                {
                                    trap.Encoding = Encoding.GetEncoding(encoding.Value);
                                }

                                XmlAttribute off = node.Attributes["off"];
                                if (off != null)
                                {
                                    trap.Off = bool.Parse(off.Value);
                                }
                                else
                                {
                                    // Setting false here overrides the Trap constructor's default
                                    // of true, so a listed target with no off attribute sends
                                    // traps.
                                    trap.Off = false;
                                }

                                option.TrapList.Add(trap);
                            }
                        }
                    }
                }
            }

            return option;
        }

        /// <summary>
        /// 설정 파일 저장
        /// </summary>
        /// <param name="option"></param>
        /// <param name="path"></param>
        public static void SaveConfig(this Option option, string path)
        {
            Guard.ArgumentNotNull(option, nameof(option));
            Guard.ArgumentNotNull(path, nameof(path));

            // File.Create replaces any existing file, so every setting is rewritten from option
            // rather than merged.
            using (FileStream fs = File.Create(path))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                // The writer is not in a using block; the Flush before the stream closes is what
                // pushes its buffered XML into the file.
                XmlWriter writer = XmlWriter.Create(fs, settings);

                writer.WriteStartElement("pelbenix");
                {
                    writer.WriteStartElement("snmp");
                    {
                        writer.WriteStartElement("service");
                        {
                            writer.WriteAttributeString("port", option.Port.ToString());
                            // Community values are written as plain attributes and read back
                            // unchanged by LoadConfig.
                            writer.WriteAttributeString("get", option.GetCommunity);
                            writer.WriteAttributeString("set", option.SetCommunity);
                            // WebName is written so LoadConfig can pass it back to
                            // Encoding.GetEncoding.
                            writer.WriteAttributeString("encoding", option.Encoding.WebName);

                            // off is written only when true; LoadConfig reads its absence as
                            // false, so both states survive a round trip.
                            if (option.Off)
                            {
                                writer.WriteAttributeString("off", option.Off.ToString());
                            }
                        }
                        writer.WriteEndElement();

                        if (option.TrapList.Count > 0)
                        {
                            foreach (var trap in option.TrapList)
                            {
                                writer.WriteStartElement("trap");
                                {
                                    // Each trap in TrapList needs a non-null IpEndPoint here; a
                                    // null one throws NullReferenceException partway through the
                                    // file.
                                    writer.WriteAttributeString("ip", trap.IpEndPoint.Address.ToString());
                                    writer.WriteAttributeString("port", trap.IpEndPoint.Port.ToString());
                                    writer.WriteAttributeString("community", trap.Community);
                                    // WebName, such as "utf-8", is the form LoadConfig passes to
                                    // Encoding.GetEncoding.
                                    writer.WriteAttributeString("encoding", trap.Encoding.WebName);

                                    if (trap.Off)
                                    {
                                        writer.WriteAttributeString("off", trap.Off.ToString());
                                    }
                                }
                                writer.WriteEndElement();
                            }
                        }
                    }

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.Flush();

            }
        }
    }
}
