/*
 * Holds the settings of a TCP or UDP link: name, link and bind kinds, local and remote address and
 * port, and whether it binds automatically. Parse turns configuration strings such as "*:7000"
 * into these values. It picks the bind kind from the protocol and from whether a remote endpoint
 * was given. The ToString forms are built once and cached, and what they show depends on the bind
 * kind.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Pelbenix.Linkers.Atomic;

namespace Pelbenix.Linkers.LinkInfos
{
    internal class NetLinkInfo : ILinkInfo
    {
        private string _infoString;
        private string _shortInfoString;

        private bool _isAutoBind;

        private IPAddress _localIpAddress;

        public NetLinkInfo(string linkerName, LinkerType linkerType, BindType bindType)
        {
            if (string.IsNullOrEmpty(linkerName))
                throw new ArgumentNullException(nameof(linkerName), "linkerName은 null일 수 없습니다.");

            this.LinkerName = linkerName;
            LinkerType = linkerType;
            BindType = bindType;
        }

        /// <summary>
        /// autoCon defaults to "false", so omitting it leaves IsAutoBind off.
        /// </summary>
        public static NetLinkInfo Parse(string linkerName, string protocol, string localIpPort, string remoteIpPort, string autoCon = "false")
        {
            LinkerType linkerType;
            BindType bindType = BindType.LISTEN;

            IPAddress localIP = null;
            IPAddress remoteIP = null;
            int localPort = 0;
            int remotePort = 0;

            // Both endpoints are optional: an empty or null string yields a null address and port
            // 0.
            GetIpPort(localIpPort, out localIP, out localPort);
            GetIpPort(remoteIpPort, out remoteIP, out remotePort);

            switch (protocol)
            {
                case "tcp":
                    linkerType = LinkerType.TCP;
                    // A TCP link with no remote endpoint listens; with one it connects.
                    bindType = (remoteIP == null) ? BindType.LISTEN : BindType.CONNECT;
                    break;
                case "udp":
                    linkerType = LinkerType.UDP;
                    // UDP is OPEN whatever endpoints were given.
                    bindType = BindType.OPEN;
                    break;
                default:
                    throw new LinkerParsingException("Not supported Protocol", protocol);
            }

            // IsAutoBind is assigned in the initializer after the constructor has set BindType, so
            // its setter can check the bind kind; Convert.ToBoolean accepts "true" or "false" in
            // any case and throws FormatException for other text.
            return new NetLinkInfo(linkerName, linkerType, bindType)
            {
                RemoteIpAddress = remoteIP,
                RemotePort = remotePort,
                LocalIpAddress = localIP,
                LocalPort = localPort,
                IsAutoBind = Convert.ToBoolean(autoCon)
            };
        }

        /// <summary>
        /// Splits on ':' into address and port, with "*" standing for IPAddress.Any, so "*:7000"
        /// gives Any and port 7000; IPAddress.Parse and Convert.ToInt32 throw on malformed parts,
        /// and text without a ':' throws when the port part is read.
        /// </summary>
        private static void GetIpPort(string ipPortSrc, out IPAddress ipAddress, out int port)
        {
            if (string.IsNullOrEmpty(ipPortSrc))
            {
                ipAddress = null;
                port = 0;
                return;
            }
            var ipPort = ipPortSrc.Split(':');
            ipAddress = (ipPort[0] == "*") ? IPAddress.Any : IPAddress.Parse(ipPort[0]);
            port = Convert.ToInt32(ipPort[1]);
        }


        #region implement ILinkInfo members

        /// <inheritdoc />
        public string LinkerName { get; private set; }
        /// <inheritdoc />
        public LinkerType LinkerType { get; private set;}
        /// <inheritdoc />
        public BindType BindType { get; private set; }
        /// <inheritdoc />
        public bool IsAutoBind
        {
            get => _isAutoBind;
            set
            {
                // Only CONNECT and OPEN links keep the value; for a LISTEN link the assignment is
                // ignored and IsAutoBind stays false.
                if (BindType == BindType.CONNECT || BindType == BindType.OPEN)
                    _isAutoBind = value;
            }
        }
        /// <inheritdoc />
        public string ToShortString()
        {
            if (_shortInfoString == null)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("[{0}] {1} {2} L:{3}:{4} ", LinkerName, LinkerType, BindType, LocalIpAddress, LocalPort);
                // Listening links show only the local endpoint; others add the remote one.
                if (BindType != BindType.LISTEN)
                    sb.AppendFormat("R:{0}:{1}", RemoteIpAddress, RemotePort);

                _shortInfoString = sb.ToString();
            }

            return _shortInfoString;
        }
        public string ShortBindInfo
        {
            get
            {
                // Names the remote address for links that connect or open, and the local one for
                // listeners.
                if (BindType != BindType.LISTEN)
                    return $"{RemoteIpAddress}";
                return $"{LocalIpAddress}";
            }
        }
        #endregion


        /// <summary>
        /// Local 바인드할 IP 
        /// </summary>
        public IPAddress LocalIpAddress
        {
            // An unset local address reads as IPAddress.Any, so callers get an address rather than
            // null.
            get => (_localIpAddress == null) ? IPAddress.Any : _localIpAddress;
            set => _localIpAddress = value;
        }

        /// <summary>
        /// Remote 통신을 수행할 원격지 IP 
        /// </summary>
        public IPAddress RemoteIpAddress { get; set; }

        /// <summary>
        /// 로컬 포트번호
        /// </summary>
        public int LocalPort { get; set; }

        /// <summary>
        /// 원격지 포트번호
        /// </summary>
        public int RemotePort { get; set; }

        /// <summary>
        /// TCP, UDP통신 시 Socket 생성에 사용되는 주소 패밀리를 구한다
        /// </summary>
        public AddressFamily AddressFamily
        {
            get
            {
                if (LocalIpAddress != null)
                    return LocalIpAddress.AddressFamily;

                if (RemoteIpAddress != null)
                    return RemoteIpAddress.AddressFamily;

                throw new LinkerException("Local 및 Remote IP 주소가 모두 설정되지 않았습니다.");
            }
        }


        /// <inheritdoc />
        public override string ToString()
        {
            if (_infoString == null)
            {
                var sb = new StringBuilder();
                sb.Append("App Name  : ").Append(LinkerName).AppendLine()
                    .Append("Link Type : ").Append(LinkerType).AppendLine()
                    .Append("Bind Type : ").Append(BindType).AppendLine();
                // Auto Bind is shown only for CONNECT links, although OPEN links can hold the flag
                // too.
                if (BindType == BindType.CONNECT)
                    sb.Append("Auto Bind : ").Append(IsAutoBind).AppendLine();

                if (BindType == BindType.LISTEN)
                    sb.AppendFormat("Listen IP  : {0}:{1}", LocalIpAddress, LocalPort).AppendLine();
                else
                    sb.AppendFormat("Local IP  : {0}:{1}", LocalIpAddress, LocalPort).AppendLine()
                        .AppendFormat("Remote IP : {0}:{1}", RemoteIpAddress, RemotePort);

                _infoString = sb.ToString();
            }
            return _infoString;
        }
    }
}
