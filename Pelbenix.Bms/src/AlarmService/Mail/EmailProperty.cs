/*
 * Holds SMTP settings for alarm e-mail, sends HTML mail through System.Net.Mail, and pairs
 * settings with a message for protobuf transport. EmailProperty keeps the host, port, SSL flag,
 * login, and sender and recipient addresses as protobuf members 1 to 8. SendEmailPack wraps one
 * EmailProperty with a message string. MailSender is built from a host and port, takes its login
 * and SSL setting through Credentials, and then sends one high-priority HTML message per SendMail
 * call.
 */
namespace Pelbenix.Bms.AlarmService.Mail
{
    using ProtoBuf;
    using System.Net;
    using System.Net.Mail;

    #region EmailService

    /// <summary>
    /// protobuf-net matches members by the numbers in ProtoMember, not by name, so changing or
    /// reusing a number breaks reading of data written before.
    /// </summary>
    [ProtoContract]
    public class EmailProperty
    {
        private bool _useEmail;
        private string _hostName;
        private int _port;
        private bool _useSslLogin;
        private string _userId;
        private string _password;
        private string _sendAddress;
        private string _recvAddress;


        [ProtoMember(1)]
        public bool UseEmail
        {
            get { return _useEmail; }
            set { _useEmail = value; }
        }
        [ProtoMember(2)]
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }
        [ProtoMember(3)]
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        [ProtoMember(4)]
        public bool UseSslLogin
        {
            get { return _useSslLogin; }
            set { _useSslLogin = value; }
        }
        [ProtoMember(5)]
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        [ProtoMember(6)]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        [ProtoMember(7)]
        public string SendAddress
        {
            get { return _sendAddress; }
            set { _sendAddress = value; }
        }
        [ProtoMember(8)]
        public string RecvAddress
        {
            get { return _recvAddress; }
            set { _recvAddress = value; }
        }

        /// <summary>
        /// Builds a new instance and copies every backing field, including UseSslLogin; the strings
        /// are shared, which is harmless because strings are immutable.
        /// </summary>
        public EmailProperty Clone()
        {
            return new EmailProperty
            {
                _useEmail = this._useEmail,
                _hostName = this._hostName,
                _port = this._port,
                _userId = this._userId,
                _password = this._password,
                _useSslLogin = this._useSslLogin,
                _sendAddress = this._sendAddress,
                _recvAddress = this._recvAddress
            };
        }
    }

    /// <summary>
    /// Wraps one SmtpClient fixed to a host and port; SendMail uses whatever credentials and SSL
    /// setting the last Credentials call left on it.
    /// </summary>
    public class MailSender
    {
        private SmtpClient _smtpClient;

        public MailSender(string host, int port)
        {
            _smtpClient = new SmtpClient(host, port);
        }


        public void Credentials(string userId, string password, bool enableSsl)
        {
            _smtpClient.Credentials = new NetworkCredential(userId, password);
            _smtpClient.EnableSsl = enableSsl;
        }

        /// <summary>
        /// The message is built per call and disposed by the using block after Send. A null
        /// recvAddressList throws in the foreach, and an empty one leaves no recipient, which
        /// SmtpClient.Send rejects.
        /// </summary>
        public void SendMail(string senderAddress, string[] recvAddressList,
                             string subject, string contents)
        {
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(senderAddress);
                foreach (var recvAddress in recvAddressList)
                {
                    message.To.Add(recvAddress);
                }
                message.Subject = subject;
                message.Body = contents;
                message.IsBodyHtml = true;
                message.Priority = MailPriority.High;

                _smtpClient.Send(message);
            }
        }
    }

    [ProtoContract]
    public class SendEmailPack
    {
        [ProtoMember(1)]
        public EmailProperty EmailProperty
        {
            get; set;
        }
        [ProtoMember(2)]
        public string Message
        {
            get; set;
        }
    }
    #endregion
}
