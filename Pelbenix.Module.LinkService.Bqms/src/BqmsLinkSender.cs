/*
 * Builds CAN request frames and writes them to linkers. Requests that carry no payload are encoded
 * once, in the constructor, and cached by CanID; SendByKey writes the cached message again on each
 * call. Requests that carry data get a CanBuffer from CanConvert, and Send encodes it on every
 * call. Both paths return false for a null linker or one whose CanSend is false. The handle-based
 * SendByKey overload first looks the linker up through the ILinkerContext and then delegates to
 * the ILinker overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Pelbenix.Can;
using Autofac;
using NLog;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Bqms.Model;


namespace Pelbenix.Module.LinkService.Bqms
{
    public sealed class BqmsLinkSender : IBqmsSender
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region private Fields
        private readonly IComponentContext _container;
        private readonly ILinkerContext _context;
        private readonly ICanEncoder _encoder;

        /// <summary>
        /// Holds the pre-encoded frames keyed by CanID and is filled only by CreateDefaultSendData.
        /// An id whose encoding failed is absent, so the ILinker overload of SendByKey, which
        /// indexes directly, must only get keys known to be present.
        /// </summary>
        private readonly Dictionary<int, IWriteMessage> _defaultSendDataDic = new Dictionary<int, IWriteMessage>();
        #endregion

        public BqmsLinkSender(IComponentContext container, ILinkerContext context, ICanEncoder encoder)
        {
            _container = container;
            _context = context;
            _encoder = encoder;
            // Must run here, because every SendByKey path reads the cache and nothing fills it
            // later.
            CreateDefaultSendData();

        }

        /// <summary>
        /// Builds 16 buffers that hold only a CanID and encodes each one into its own stream. The
        /// ids must be distinct, because Dictionary.Add throws ArgumentException on a repeated key,
        /// and that would abort the constructor. A failed encoding is only logged, and its id is
        /// left out of the cache.
        /// </summary>
        private void CreateDefaultSendData()
        {
            CanBuffer[] files = new[]
            {
                new CanBuffer() {CanID = BqmsSendId.SEND_STOP},
                new CanBuffer() {CanID = BqmsSendId.SEND_START},
                new CanBuffer() {CanID = BqmsSendId.REMOTE_RESET},                
                new CanBuffer() {CanID = BqmsSendId.GET_CHANNEL},
                new CanBuffer() {CanID = BqmsSendId.GET_STRING_GAIN},
                new CanBuffer() {CanID = BqmsSendId.MEASURE_RESISTANCE},
                new CanBuffer() {CanID = BqmsSendId.GET_RESIST_CORRECT},
                new CanBuffer() {CanID = BqmsSendId.GET_TEST_MODE_DATA},
                new CanBuffer() {CanID = BqmsSendId.VOLT_PHASE_ALL},
                new CanBuffer() {CanID = BqmsSendId.MODE_MODBUS_SET},
                new CanBuffer() {CanID = BqmsSendId.MODE_NORMAL_SET},
                new CanBuffer() {CanID = BqmsSendId.PERIOD_GETSET},
                new CanBuffer() {CanID = BqmsSendId.VERSION_GET},
                new CanBuffer() {CanID = BqmsSendId.MODE_DNP_SET},
                new CanBuffer() {CanID = BqmsSendId.MODE_RTU_SET},
                new CanBuffer() {CanID = BqmsSendId.Deadband}
            };

            #region To Add
            foreach (var file in files)
            {
                using (var stream = new MemoryStream())
                {
                    int msgSizeReturn = 0;
                    // The size the encoder reports is stored as MsgSize, next to the stream's
                    // bytes, so the linker is told how much of MessageData to write.
                    if (_encoder.TryEncode(file, stream, out msgSizeReturn))
                    {
                        var wemsg = new WriteMessage
                        {
                            MessageData = stream.ToArray(),
                            MsgSize = msgSizeReturn,
                            Tag = file
                        };

                        _defaultSendDataDic.Add(file.CanID, wemsg);
                    }
                    else
                        log.Error("Default Send Data File CanID({0:X8} : {1})", file.CanID, file.CanID);
                }
            }
            #endregion
            // The count is below 16 when some encodings failed.
            log.Trace("create numof ({0}) default BqmsProxy send datas", this._defaultSendDataDic.Count);
        }


        /// <summary>
        /// The key is checked before the handle, so an unknown type is reported even when the
        /// handle is also bad. Once both are found this returns true, without looking at the inner
        /// call's result. A linker whose CanSend is false therefore still yields true here.
        /// </summary>
        public bool SendByKey(int linkHandle, int type)
        {
            if (this._defaultSendDataDic.ContainsKey(type))
            {
                ILinker linker = null;
                if (_context.TryGetLinker(linkHandle, out linker))
                {
                    SendByKey(linker, type);
                }
                else
                {
                    log.Error("There are no linker by handle({0})", linkHandle);
                    return false;
                }
            }
            else
            {
                log.Error("There are no send data by {0}({1:X8})", type, type);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The same cached WriteMessage instance is handed to the linker on every call for that
        /// type.
        /// </summary>
        public bool SendByKey(ILinker linker, int type)
        {
            if (linker == null || !linker.CanSend)
                return false;

            linker.WriteMessage(_defaultSendDataDic[type]);

            return true;
        }

        /// <summary>
        /// Encodes the buffer on each call into a fresh stream. It returns false when the linker is
        /// missing or cannot send, and also when encoding fails, in which case nothing is written.
        /// Tag keeps the source CanBuffer with the encoded bytes.
        /// </summary>
        public bool Send(ILinker linker, CanBuffer buffer)
        {
            if (linker == null || !linker.CanSend)
                return false;

            using (MemoryStream ms = new MemoryStream())
            {
                int msgSize = 0;
                if (_encoder.TryEncode(buffer, ms, out msgSize))
                {
                    var msg = new WriteMessage() { MessageData = ms.ToArray(), MsgSize = msgSize, Tag = buffer };
                    linker.WriteMessage(msg);
                    return true;
                }
                else
                    log.Error("Encode fail CanID({0:X8} : {1})", buffer.CanID, buffer.CanID);
            }
            return false;
        }

        public bool RequestSetState(ILinker linker, bool isRun)
        {
            // true selects SEND_START and false selects SEND_STOP, and both are served from the
            // cache.
            return SendByKey(linker, isRun ? BqmsSendId.SEND_START : BqmsSendId.SEND_STOP);
        }

        public bool RequestReset(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.REMOTE_RESET);
        }

        public bool RequestIdInfo(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.GET_CHANNEL);
        }
        public bool RequestStringGain(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.GET_STRING_GAIN);
        }

        /// <summary>
        /// CanSend is checked before conversion, so no buffer is built for an unusable linker; Send
        /// would repeat the check anyway.
        /// </summary>
        public bool RequestSetStringGain(ILinker linker, ref StringGain data)
        {
            if (linker == null || !linker.CanSend)
                return false;

            CanBuffer buffer = CanConvert.GetBuffer(ref data);

            return Send(linker, buffer);
        }

        public bool RequestMeasuringResistance(ILinker linker, MeasuringOption option)
        {
            // Only MeasuringOption.ALL uses the pre-encoded frame; any other option is built per
            // call.
            if (option == MeasuringOption.ALL)
            {
                return SendByKey(linker, BqmsSendId.MEASURE_RESISTANCE);
            }
            else
            {
                var buffer = CanConvert.GetMeasuringResistanceBuffer(option);
                return Send(linker, buffer);
            }
        }

        public bool RequestAllCellVoltPhase(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.VOLT_PHASE_ALL); 
        }

        public bool RequestCellVoltPhase(ILinker linker, int moduleNo)
        {
            // Cocflag 0 makes this a read request on the request id 0x113000 + module; the setter
            // below passes caller data on the same id.
            var data = new BqmsCellVoltPhase {Cocflag = 0};
            var buffer = CanConvert.GetBuffer(moduleNo, ref data, true);


            return Send(linker, buffer);
        }

        public bool RequestSetCellVoltPhase(ILinker linker, int moduleNo, ref BqmsCellVoltPhase data)
        {
            var buffer = CanConvert.GetBuffer(moduleNo, ref data, true);
            return Send(linker, buffer);
        } 

        public bool RequestAllCellResistanceCorrections(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.GET_RESIST_CORRECT); 
        }

        public bool RequestSetCellResistanceCorrections(ILinker linker, int moduleNo,ref double[] corrections)
        {
            var buffer = CanConvert.GetResistanceCorrectionBuffer(moduleNo,  ref corrections);
            return Send(linker, buffer);
        }

        /// <summary>
        /// With ALL and module 0 the cached frame is used. With ALL and any other module, a
        /// payload-free frame is encoded on the id offset by the module, for example module 3 gives
        /// GET_TEST_MODE_DATA + 3. Options other than ALL ignore moduleNumber.
        /// </summary>
        public bool RequestMeasuringTestMode(ILinker linker, MeasuringOption option , int moduleNumber)
        {
            if (option == MeasuringOption.ALL)
            {
                if (moduleNumber == 0)
                    return SendByKey(linker, BqmsSendId.GET_TEST_MODE_DATA);
                else
                {
                    var buffer = new CanBuffer() {CanID = BqmsSendId.GET_TEST_MODE_DATA + moduleNumber};
                    return Send(linker,buffer);
                }
            }
            else
            {

                var buffer = CanConvert.GetMeasuringTestModeBuffer(option);
                return Send(linker, buffer);
            }
        }


        public bool RequestNormalModeSet(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.MODE_NORMAL_SET);
        }

        public bool RequestModbusModeSet(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.MODE_MODBUS_SET);
        }

        public bool RequestDNPModeSet(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.MODE_DNP_SET);
        }

        public bool RequestRTUModeSet(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.MODE_RTU_SET);
        }

        /// <summary>
        /// PERIOD_GETSET is also in the cache, but this path always rebuilds the frame so that
        /// Function and Period are included.
        /// </summary>
        public bool RequestSetPeriodGet(ILinker linker, int Function, int Period)
        {
            var buffer = CanConvert.SetPeriodBuffer(BqmsSendId.PERIOD_GETSET, Function, Period);
            return Send(linker, buffer);
        }

        public bool RequestVersionGet(ILinker linker)
        {
            return SendByKey(linker, BqmsSendId.VERSION_GET);
        }

        public bool RequestIRPeriodGetSet(ILinker linker, int Function, int Period)
        {
           // Same builder as the period request, but on the IRPERIOD_GETSET id, which is not
           // cached.
           var buffer = CanConvert.SetPeriodBuffer(BqmsSendId.IRPERIOD_GETSET, Function, Period);
           return Send(linker, buffer);
        }

        public bool RequestDischargeAlarmSetGet(ILinker linker, int Function, double DichargeRecogValue, double DischargeFreeValue)
        {
            var buffer = CanConvert.DischargeBuffer(Function, DichargeRecogValue, DischargeFreeValue);
            return Send(linker, buffer);
        }

        public bool RequestUnitMax(ILinker linker, int function, int unitMax)
        {
            var buffer = CanConvert.UnitMaxBuffer(function, unitMax);
            return Send(linker, buffer);
        }

        /// <summary>
        /// The six values are passed to the builder in the same order as declared here.
        /// </summary>
        public bool RequestDeadBand(ILinker linker, int function, double stringVoltage, double stringCurrent, double rippleCurrent, double temperature, double cellVoltage, double cellInternal)
        {
            var buffer = CanConvert.DeadBandBuffer(function, stringVoltage, stringCurrent, rippleCurrent, temperature, cellVoltage, cellInternal);
            return Send(linker, buffer);            
        }
    }

}
