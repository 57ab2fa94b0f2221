/*
 * Receives bank and cell state-change notifications, hands each one to the matching static alarm
 * processor, and sends the resulting alarm items out by SMS or email and through the
 * UpdatedAlarmItem event. The processors call back into Update with items produced by the shared
 * CellAlarmDb and BankAlarmDb, so the two alarm stores and the notification path live on one
 * observer object. Init routes previously stored items into those stores by category. Email
 * settings are read lazily from application settings and written back whenever the property is
 * assigned. SMS delivery goes through a database connection described by AlarmDb.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using NLog;
using Pelbenix.Bms.AlarmService.Processor;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.DataAccessLayer.Alarm;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.AlarmService.Mail;
using Pelbenix.Bms.Util;

namespace Pelbenix.Bms.AlarmService
{
    public class AlarmObserver
    {
        /// <summary>
        /// Signature for UpdatedAlarmItem subscribers; they receive the observer that raised the
        /// event and the item the processors just added or cleared.
        /// </summary>
        public delegate void AlarmItemHandler(AlarmObserver observer, AlarmItem item);
        /// <summary>
        /// Raised at the end of every Update call, after any SMS or email attempt. Failures inside
        /// ConnectionSMS and SendEmail are caught there, so subscribers still see the item when
        /// sending fails.
        /// </summary>
        public event AlarmItemHandler UpdatedAlarmItem;

        /// <summary>
        /// Cell-level alarm store; the cell processors add and clear items through the public
        /// getter, so they all share this one instance per observer.
        /// </summary>
        private readonly CellAlarmDb _cellAlarmDb = new CellAlarmDb();
        public CellAlarmDb CellAlarmDb => _cellAlarmDb;

        /// <summary>
        /// Bank-level alarm store, shared in the same way by the bank, ambient temperature,
        /// equalizing-charge and discharge processors.
        /// </summary>
        private readonly BankAlarmDb _bankAlarmDb = new BankAlarmDb();
        public BankAlarmDb BankAlarmDb => _bankAlarmDb;

        // =============================================================================================================
        // Singleton

        public AlarmObserver()
        {
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode builds a single observer the first time
        /// Instance is read. The public constructor still allows other, separate observers, each
        /// with its own alarm stores.
        /// </summary>
        private static readonly Lazy<AlarmObserver> Lazy = new Lazy<AlarmObserver>(() => new AlarmObserver());

        public static AlarmObserver Instance => Lazy.Value;

        /// <summary>
        /// Builds a mail sender for the configured host and port. Credentials are passed only when
        /// UseSslLogin is true; with it false, no user id or password reaches the sender.
        /// </summary>
        private MailSender CreateMailSender(EmailProperty p)
        {
            var sender = new MailSender(p.HostName, p.Port);
            if (p.UseSslLogin)
            {
                sender.Credentials(p.UserId, p.Password, true);
            }

            return sender;
        }

        /// <summary>
        /// Cached email settings; they stay null until the getter first loads them.
        /// </summary>
        private EmailProperty _emailProperty;

        public EmailProperty EmailProperty
        {
            get
            {
               // Settings are loaded only on the first read. Later reads return the cached object,
               // so changes made directly to the settings store after that are not picked up.
               return _emailProperty ?? (_emailProperty = LoadEmailProperty());
            }
            set
            {
                // Assigning caches the object and persists every field at once. Changing fields on
                // the returned object without reassigning it does not save them.
                _emailProperty = value;
                SaveEmailProperty(_emailProperty);
            }
        }

        /// <summary>
        /// Connection and recipient details for the SMS database used by ConnectionSMS and
        /// SMSsubstring. They must be set before an SMS is sent; if they are null, the resulting
        /// exception is caught and logged by those methods.
        /// </summary>
        public AlarmDb AlarmDb { set; get; }
        // =============================================================================================================
        /// <summary>
        /// 뱅크의 DC상태 변화 처리
        /// </summary>
        /// <param name="bankDb"></param>
        /// <param name="oldV"></param>
        /// <param name="newV"></param>
        public void OnChangeBankDcState(BankDb bankDb, BankDc oldV, BankDc newV)
        {
            // Every handler wraps its processor call so any exception is logged and swallowed. The
            // code that reports the state change never sees an alarm processing failure.
            try
            {
                BankDcAlarmProcessor.Process(this, bankDb.Bank, oldV, newV);
            }
            catch (Exception ex)
            {
                log.Error(() => ex.ToString());
            }
        }

        /// <summary>
        /// 뱅크의 외부온도 상태 변화 처리
        /// </summary>
        /// <param name="bankDb"></param>
        /// <param name="old"></param>
        /// <param name="newV"></param>
        public void OnChangeAmbientTempState(BankDb bankDb, AmbientTemp old, AmbientTemp newV)
        {
            try
            {
                AmbientTempAlarmProcessor.Process(this, bankDb.Bank, old, newV);
            }
            catch (Exception ex)
            {
                log.Error(() => ex.ToString());
            }
        }

        /// <summary>
        /// 뱅크의 균등충전필요 상태 변화 처리
        /// </summary>
        /// <param name="bankDb"></param>
        public void OnChangeNeedEqualizingChargeState(BankDb bankDb)
        {
            try
            {
                // No old or new value is passed here; the processor reads NeedEqualizingCharge
                // from the bank itself.
                NeedEqualizingChargeAlarmProcessor.Process(this, bankDb.Bank);
            }
            catch (Exception ex)
            {
                log.Error(() => ex.ToString());
            }
        }

        /// <summary>
        /// 셀 전압 상태 변화 처리
        /// </summary>
        /// <param name="bankDb"></param>
        /// <param name="cellNo"></param>
        /// <param name="oldV"></param>
        /// <param name="newV"></param>
        public void OnChangeCellVoltState(BankDb bankDb, int cellNo, Voltage oldV, Voltage newV)
        {
            // Logged at Info level on every cell voltage change, before processing starts.
            log.Info("셀전압 알람인식");
            try
            {
                CellVoltAlarmProcessor.Process(this, bankDb.Bank, cellNo, oldV, newV);
            }
            catch (Exception ex)
            {
                log.Error(() => ex.ToString());
            }
        }

        /// <summary>
        /// 셀 온도 상태 변화 처리
        /// </summary>
        /// <param name="bankDb"></param>
        /// <param name="cellNo"></param>
        /// <param name="oldV"></param>
        /// <param name="newV"></param>
        public void OnChangeCellTempState(BankDb bankDb, int cellNo, Temperature oldV, Temperature newV)
        {
            try
            {
                CellTempAlarmProcessor.Process(this, bankDb.Bank, cellNo, oldV, newV);
            }
            catch (Exception ex)
            {
                log.Error(() => ex.ToString());
            }
        }

        /// <summary>
        /// 셀 내부저항 상태 변화 처리
        /// </summary>
        /// <param name="bankDb"></param>
        /// <param name="cellNo"></param>
        /// <param name="oldv"></param>
        /// <param name="newV"></param>
        public void OnChangeCellResistState(BankDb bankDb, int cellNo, Resistance oldv, Resistance newV, bool isSimense)
        {
            try
            {
                // The isSimense flag goes unchanged to the processor and, from there, to the cell
                // store's add and clear calls.
                CellResistanceAlarmProcessor.Process(this, bankDb.Bank, cellNo, oldv, newV, isSimense);
            }
            catch (Exception ex)
            {
                log.Error(() => ex.ToString());
            }
        }

        /// <summary>
        /// 방전 시작 시의 알람 처리
        /// </summary>
        /// <param name="bankDb"></param>
        /// <param name="value"></param>
        public void OnDischargeStart(BankDb bankDb, BankDc value)
        {
            try
            {
                // Discharge start and stop share one processor; only the stop path can end without
                // an Update call.
                DischargeAlarmProcessor.DischargeStart(this, bankDb.Bank, value);
            }
            catch (Exception ex)
            {
                log.Error(() => ex.ToString());
            }
        }

        /// <summary>
        /// 방전 종료 시의 알람 처리
        /// </summary>
        /// <param name="bankDb"></param>
        /// <param name="value"></param>
        public void OnDischargeStop(BankDb bankDb, BankDc value)
        {
            try
            {
                DischargeAlarmProcessor.DischargeStop(this, bankDb.Bank, value);
            }
            catch (Exception ex)
            {
                log.Error(() => ex.ToString());
            }
        }

        // =============================================================================================================

        public void Update(AlarmItem item, string bankName)
        {
            // The trace shows whether any subscriber is attached at the moment of the update.
            log.Trace($"알람 업데이트 : {UpdatedAlarmItem!=null}");
            // The customer check is exclusive: for that customer every item is sent as an SMS, and
            // email is never attempted in this method.
            if (Definitions.Customer == Definitions.eCustomer.HDRenritec)
            {
                // Bank-category items use the DC alarm text and every other category uses the cell
                // text; the email branch follows the same rule.
                var msg = item.AlarmCategory == AlarmCategory.Bank ? AlarmString.GetSMSDcAlarmString(item, bankName) : AlarmString.GetSMSCellAlarmString(item, bankName);
                ConnectionSMS(msg);
            }
            else if (Definitions.ProgramType == default(Definitions.eProgramType) || (int)item.SubCategory != 3)
            {
                // Email is considered when ProgramType is its default value; otherwise only for
                // items whose SubCategory is not 3. For example, with a non-default ProgramType,
                // an item with SubCategory 3 reaches only the event. SendEmail checks UseEmail
                // again, so this check only avoids building an unused message.
                if (EmailProperty.UseEmail)
                {
                    var msg = item.AlarmCategory == AlarmCategory.Bank ? AlarmString.GetDcAlarmString(item, bankName) : AlarmString.GetCellAlarmString(item, bankName);
                    SendEmail(msg);
                }
            }
            UpdatedAlarmItem?.Invoke(this, item);
        }

        /// <summary>
        /// Routes each stored item to the bank or cell store by AlarmCategory. Items of any other
        /// category are skipped silently, and an empty list does nothing.
        /// </summary>
        public void Init(IList<AlarmItem> items)
        {
            foreach (var item in items)
            {
                switch (item.AlarmCategory)
                {
                    case AlarmCategory.Bank:
                        _bankAlarmDb.Init(item);
                        break;
                    case AlarmCategory.Cell:
                        _cellAlarmDb.Init(item);
                        break;
                }
            }
        }

        /// <summary>
        /// 설정파일로부터 저장된 이메일 정보를 읽어옵니다.
        /// </summary>
        /// <returns></returns>
        private EmailProperty LoadEmailProperty()
        {
            // Each email field is taken as stored in the application settings, with no validation
            // at this point.
            return new EmailProperty
            {
                UseEmail = Properties.Settings.Default.EmailUse,
                HostName = Properties.Settings.Default.EmailHost,
                Port = Properties.Settings.Default.EmailPort,
                UserId = Properties.Settings.Default.EmailId,
                Password = Properties.Settings.Default.EmailPassword,
                UseSslLogin = Properties.Settings.Default.EmailUseSsl,
                SendAddress = Properties.Settings.Default.EmailSendAddress,
                RecvAddress = Properties.Settings.Default.EmailRecvAddress,
            };
        }

        /// <summary>
        /// Email 설정을 컴포넌트 설정 파일에 저장합니다.
        /// </summary> 
        private void SaveEmailProperty(EmailProperty p)
        {
            Properties.Settings.Default.EmailUse = p.UseEmail;
            Properties.Settings.Default.EmailHost = p.HostName;
            Properties.Settings.Default.EmailPort = p.Port;
            Properties.Settings.Default.EmailId = p.UserId;
            Properties.Settings.Default.EmailPassword = p.Password;
            Properties.Settings.Default.EmailUseSsl = p.UseSslLogin;
            Properties.Settings.Default.EmailSendAddress = p.SendAddress;
            Properties.Settings.Default.EmailRecvAddress = p.RecvAddress;
            // Save persists the values assigned above; without it they would live only in memory
            // for this process.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Sms 알람 발송 함수
        /// </summary> 
        public void ConnectionSMS(string msg)
        {
            try
            {
                // The 3-second connection timeout limits how long an unreachable SMS database can
                // hold up the thread calling Update.
                string connetionStr = $@"Data Source={AlarmDb.IP},{AlarmDb.Port};Initial Catalog={AlarmDb.DBname};User ID={AlarmDb.Id};Password={AlarmDb.Password};Connection Timeout=3;";
                char[] splitDelimiter = { ';' };
                // AlarmDb.User holds recipients separated by ';'. Each piece, including an empty
                // one such as after a trailing ';', becomes its own procedure call, with no
                // trimming.
                string[] strSplitArray = AlarmDb.User.Split(splitDelimiter);

                using (SqlConnection conn = new SqlConnection(connetionStr))
                {
                    // One connection is opened and reused for all recipients. If opening fails,
                    // the outer catch logs it and no recipient is tried.
                    conn.Open();
                    if (strSplitArray.Length > 0)
                    {
                        foreach (string text in strSplitArray)
                        {
                            // Each recipient has its own try block, so one failed insert is logged
                            // and the remaining recipients are still processed.
                            try
                            {
                                // Recipient, sender and message are bound as parameters, with
                                // nulls passed as DBNull. The other procedure arguments are fixed
                                // literals.
                                using (SqlCommand cmd = new SqlCommand("EXEC erp_sms_emfo.sp_InsertMMSData_V2 '','BMS',@recv,@sender,'BMS_ALARM',@msg", conn))
                                {
                                    cmd.Parameters.AddWithValue("@recv", (object)text ?? DBNull.Value);
                                    cmd.Parameters.AddWithValue("@sender", (object)AlarmDb.Sender ?? DBNull.Value);
                                    cmd.Parameters.AddWithValue("@msg", (object)msg ?? DBNull.Value);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("Send SMS Failure : {0}", ex.ToString());
                            }
                        }
                    }
                    else
                    {
                        log.Error("Send SMS Failure " );
                    }

                }

            }
            catch (Exception ex)
            {
                log.Error("Send SMS Failure : {0}", ex.ToString());
            }

        }
        /// <summary>
        /// 이메일 발송 함수
        /// </summary> 
        public void SendEmail(string msg)
        {
            try
            {
                // Reads the cached settings, loading them on first use; sending stops here when
                // email is turned off.
                var p = EmailProperty;
                if (!p.UseEmail)
                {
                    return;
                }
                var sender = CreateMailSender(p);
                // Recipients are split on ';', blank pieces are dropped and the rest are trimmed.
                // For example, "a; ;b " yields "a" and "b".
                var strSplitArray = p.RecvAddress.Split(';');
                var recvAddressList = new List<string>();
                foreach (var s in strSplitArray)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                        recvAddressList.Add(s.Trim());
                }

                // The subject is a fixed string and the formatted alarm message is the body.
                sender.SendMail(p.SendAddress, recvAddressList.ToArray(), "LorraVan Alarm Message", msg);
                log.Debug("send email success!! : {0}", msg);
                // Blocks the calling thread for 100 ms after each successful send, which spaces
                // out a burst of alarm updates on that thread.
                Thread.Sleep(100);

            }
            catch (Exception ex)
            {
                // Any failure here, such as a bad host or a missing recipient string, is only
                // logged; Update carries on and still raises the event.
                log.Error("Send Email Failure : {0}", ex.ToString());
            }

        }

        /// <summary>
        /// Sms 알람 발송 함수
        /// </summary> 
        public List<string> SMSsubstring(string msg)
        {
            // Builds the recipient list from AlarmDb.User the way SendEmail does: split on ';',
            // drop blanks, trim the rest. It does not contact the database. It waits 100 ms before
            // returning, and on an exception it logs and returns whatever was collected, which may
            // be an empty list.
            List<string> recvSMSList = new List<string>();
            try
            {
                char[] splitDelimiter = { ';' };
                string[] strSplitArray = AlarmDb.User.Split(splitDelimiter);

                foreach (var s in strSplitArray)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                        recvSMSList.Add(s.Trim());
                }
                log.Debug("send SMS success!! : {0}", msg);
                Thread.Sleep(100);

            }
            catch (Exception ex)
            {
                log.Error("Send SMS Failure : {0}", ex.ToString());
            }
            return recvSMSList;
        }
        //=====================================================================
    }
}
