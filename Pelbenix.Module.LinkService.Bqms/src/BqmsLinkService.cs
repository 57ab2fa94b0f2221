/*
 * Keeps one read pending on each added linker, decodes the bytes that arrive into CAN frames and
 * hands them to the injected processor. It also exposes a BqmsLinkSender built on this service's
 * own serial encoder. Add registers the linker with the group and starts the first read. Each
 * completed read then decodes, dispatches, compacts the buffer and issues the next read on the
 * same message object, so reading goes on for as long as the linker keeps completing reads.
 */
using System.Collections.Generic;

using Pelbenix.Can;
using Autofac;

using Pelbenix.Linkers;
using NLog;

namespace Pelbenix.Module.LinkService.Bqms
{
    public class BqmsLinkService : IBqmsLinkService, ILinkService
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IComponentContext _container;
        private readonly ILinkerContext _context;
       
        private readonly IBqmsProcessor _recvProcessor;
        private readonly IBqmsSender _sender;

        #region private Fields

        private readonly LinkerGroup _linkerGroup = new LinkerGroup();
        private readonly ICanDecoder _decoder = new CanSerialDecoder();
        private readonly ICanEncoder _encoder = new CanSerialEncoder();

        #endregion
      

        public BqmsLinkService(IComponentContext container,IBqmsProcessor processor , string canEncoderName)
        {
            _container = container;
            _context = _container.Resolve<ILinkerContext>();
            // The handlers are attached in the constructor, before any Add, so the first read
            // completion of every linker is already handled.
            _linkerGroup.ReadCompeted += LinkerOnReadCompleted;
            _linkerGroup.WriteCompete += LinkerOnWriteCompleted;
            _linkerGroup.LinkClosed += LinkerGroupOnLinkClosed;
            _recvProcessor = processor;
            _sender = new BqmsLinkSender(_container, _context, _encoder);
       }

        public IBqmsSender Sender => _sender;

        #region Public Method

        public void Add(ILinker linker)
        {
            log.Trace("BqmsService 새로운 연결\n{0}",linker);
            _linkerGroup.Add(linker);
            // This 1024-byte message is the only read buffer for the linker, and it is reused on
            // every following read.
            var readMsg = new ReadMessage {MessageData = new byte[1024]};
            linker.ReadMessage(readMsg);
        }

        public void Remove(ILinker linker)
        {
            log.Trace("BqmsService 연결 제거\n{0}",linker);
            _linkerGroup.Remove(linker);          
        }
        #endregion

      
        #region LinkEvent

      
        private void LinkerGroupOnLinkClosed(LinkerGroup linkerGroup, ILinker linker)
        {
            log.Trace("Link({0}) close on service",linker.HandleKeyword);
            // Nop
        }

        private void LinkerOnReadCompleted(LinkerGroup linkergroup, ILinker linker, IReadMessage readMsg)
        {
            CanBuffer[] canBuffers = null;
            var offset = 0;

            // Decodes only the window from Offset to MsgSize. canBuffers is dispatched only when
            // decoding succeeds; the buffer reset below runs in either case.
            if (_decoder.TryDecode(readMsg.MessageData, readMsg.Offset, readMsg.MsgSize,
                out canBuffers, out offset))
            {
                _recvProcessor.DoProcess(linker,canBuffers);
            }

            // offset is the decoder's remain: the count of unconsumed bytes at the end, which the
            // reset keeps; zero clears the whole buffer.

            if (offset > 0) // Sync
                readMsg.Reset(offset);
            else
                readMsg.Reset();

            // Re-arms the read with the same message, so the bytes kept from the last reset are
            // followed by new data.
            linker.ReadMessage(readMsg);
        }

        private void LinkerOnWriteCompleted(LinkerGroup linkergroup, ILinker linker, IWriteMessage writeMsg)
        {
            // NOP
        }
        #endregion
    }
}
