/*
 * Applies received command frames to a BqmsEmulator. Start and stop frames set SendOn, and a
 * remote reset frame raises the emulator's reset event. All other ids, GET_CHANNEL included, are
 * only logged at trace level. Frames are handled in array order, so a stop that follows a start in
 * the same batch leaves sending off.
 */
using NLog;
using Pelbenix.Module.LinkService.Bqms.Model;
using Pelbenix.Can;
using Pelbenix.Linkers;

namespace Pelbenix.Module.LinkService.Bqms.Emulator
{
    public class BqmsEmulateProcessor : IBqmsProcessor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly BqmsEmulator _emulator;

        public BqmsEmulateProcessor(BqmsEmulator emulator)
        {
            _emulator = emulator;
        }

        public void DoProcess(ILinker linker, CanBuffer[] canBuffers)
        {
            // canBuffers must not be null, since its Length is read before the loop.
            log.Debug("BqmsProxy : linker({0}), buffer({1}), TagId({2})", linker.HandleKeyword, canBuffers.Length, linker.TagId);
            foreach (var buffer in canBuffers)
            {
                log.Trace("Can ID : {0:X8}, DEC: {1}", buffer.CanID , BqmsCanId.ToString(buffer.CanID));
                switch (buffer.CanID)
                {
                    case BqmsSendId.GET_CHANNEL: // bqms Info
                        break;
                    case BqmsSendId.SEND_START: // Send 'ON'
                        this._emulator.SendOn = true;
                        break;
                    case BqmsSendId.SEND_STOP: // Send 'OFF'
                        this._emulator.SendOn = false;
                        break;
                    case BqmsSendId.REMOTE_RESET: // Reset
                        this._emulator.OnReset();
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
