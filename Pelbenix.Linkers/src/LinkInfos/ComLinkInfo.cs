/*
 * Holds the settings of a serial link: a name, the link and bind kinds, the COM port and the baud
 * rate. Parse builds one from configuration strings. ToString and ToShortString format it for
 * logs, each building its text once and reusing it.
 */
using System;
using System.Text;
using Pelbenix.Linkers.Atomic;

namespace Pelbenix.Linkers.LinkInfos
{
    internal class ComLinkInfo : ILinkInfo
    {
        private string _infoString;
        private string _shortInfoString;

        public ComLinkInfo(string linkerName, LinkerType linkerType, BindType bindType)
        {
            // An empty name is rejected too, with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(linkerName))
                throw new ArgumentNullException(nameof(linkerName), "linkerName은 null일 수 없습니다.");

            this.LinkerName = linkerName;
            LinkerType = linkerType;
            BindType = bindType;
        }

        public static ComLinkInfo Parse(string linkerName, string protocol, string comPort, string baudRate)
        {
            LinkerType linkerType;
            BindType bindType;

            // Only the exact lowercase "com" is accepted; any other protocol, including "COM",
            // throws LinkerParsingException.
            switch (protocol)
            {
                case "com":
                    linkerType = LinkerType.COM;
                    bindType = BindType.OPEN;
                    break;
                default:
                    throw new LinkerParsingException("Not supported Protocol", protocol);
            }

            // The object initializer runs after the constructor, so ComPort and BaudRate are set
            // on a fully built object; Convert.ToInt32 gives 0 for a null rate and throws
            // FormatException for text that is not a number.
            return new ComLinkInfo(linkerName, linkerType, bindType)
            {
                ComPort = comPort,
                BaudRate = Convert.ToInt32(baudRate)
            };
        }
        #region implement ILinkInfo members

        /// <inheritdoc />
        public string LinkerName { get; private set; }
        /// <inheritdoc />
        public LinkerType LinkerType { get; private set; }
        /// <inheritdoc />
        public BindType BindType { get; private set; }
        /// <inheritdoc />
        public bool IsAutoBind { get => false; set { } }

        /// <inheritdoc />
        public string ToShortString()
        {
            // The text is built on the first call and cached, so changing ComPort or BaudRate
            // afterwards does not change what is returned.
            if (_shortInfoString == null)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("[{0}] {1} {2} L:{3}:{4} ", LinkerName, LinkerType, BindType, ComPort, BaudRate);

                _shortInfoString = sb.ToString();
            }

            return _shortInfoString;
        }
        /// <inheritdoc />
        public string ShortBindInfo => ComPort;

        #endregion
        /// <summary>
        /// Gets or sets the Port. <b>수정 20160726</b>
        /// </summary>
        /// <value>The port.</value>
        public string ComPort { get; set; }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>The baud rate.</value>
        public int BaudRate { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Cached like ToShortString: later setter calls are not reflected in the text.
            if (_infoString == null)
            {
                var sb = new StringBuilder();
                sb.Append("App Name  : ").Append(LinkerName).AppendLine()
                    .Append("Link Type : ").Append(LinkerType).AppendLine()
                    .Append("Bind Type : ").Append(BindType).AppendLine();
                sb.AppendFormat("COM Port  : {0}", ComPort).AppendLine()
                    .AppendFormat("Baud Rate : {0}", BaudRate);

                _infoString = sb.ToString();
            }
            return _infoString;
        }
    }
}
