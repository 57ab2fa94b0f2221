using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using Pelbenix.Linkers;

namespace Pelbenix.Tests
{
    public class LinkersTests
    {
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string ReadText(ILinker linker)
        {
            string text = null;
            var done = new ManualResetEventSlim();
            linker.ReadCompleted += (l, m) => { text = Encoding.ASCII.GetString(m.MessageData, m.Offset, m.MsgSize); done.Set(); };
            linker.ReadMessage(new ReadMessage { MessageData = new byte[64] });
            return done.Wait(5000) ? text : null;
        }

        static IWriteMessage Text(string s) => new WriteMessage { MessageData = Encoding.ASCII.GetBytes(s) };

        [Test]
        public void ListenManagerAcceptsConnectionBothWaysAndSeesPeerClose()
        {
            var port = FreePort();
            var xml = Path.GetTempFileName();
            File.WriteAllText(xml, $"<LinkerConfig><Linkers><Linker name=\"Srv\" b=\"tcp://127.0.0.1:{port}\"/></Linkers></LinkerConfig>");
            var context = new LinkerContext();
            context.LoadConfiguration(xml);
            File.Delete(xml);
            context.RegistApp("Cli", $"c=tcp://127.0.0.1:{port}");

            var manager = context.GetListenManager("test");
            ILinker accepted = null;
            int completed = 0;
            var acceptedEvent = new ManualResetEventSlim();
            manager.LinkCompleted += l => { accepted = l; Interlocked.Increment(ref completed); acceptedEvent.Set(); };
            manager.AddLink(context.CreateLinker("Srv"));
            manager.StartLink();

            var client = context.CreateLinker("Cli");
            Assert.IsTrue(client.Link());
            Assert.IsTrue(acceptedEvent.Wait(5000));
            Assert.AreEqual(1, completed, "only the accepted connection, not the listener");
            Assert.IsFalse(accepted.IsListener);

            client.WriteMessage(Text("ping"));
            Assert.AreEqual("ping", ReadText(accepted));
            accepted.WriteMessage(Text("pong"));
            Assert.AreEqual("pong", ReadText(client));

            var closed = new ManualResetEventSlim();
            accepted.LinkClosed += l => closed.Set();
            accepted.ReadMessage(new ReadMessage { MessageData = new byte[64] });
            client.Release();
            Assert.IsTrue(closed.Wait(5000), "peer close seen");

            manager.Dispose();
            Assert.IsFalse(accepted.IsEnable, "accepted connection released with the manager");
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));
        }

        [Test]
        public void RegistryRefusesDuplicateAndUnknownNames()
        {
            var context = new LinkerContext();
            context.RegistApp("Dup", "b=tcp://127.0.0.1:1");
            Assert.Throws<LinkerRegistException>(() => context.RegistApp("Dup", "c=tcp://127.0.0.1:2"));
            Assert.Throws<LinkerRegistException>(() => context.RegistApp("Bad", "b=xyz://127.0.0.1:1"));
            Assert.Throws<LinkerException>(() => context.CreateLinker("Missing"));
        }
    }
}
