using System;
using System.Collections.Concurrent;
using NLog;
using Pelbenix.Linkers.Delegates;

namespace Pelbenix.Linkers
{
    /// <summary>
    /// Links a set of listeners under one name and raises LinkCompleted for every connection they
    /// accept (not for the listeners themselves). Dispose releases the listeners and the
    /// connections they accepted.
    /// </summary>
    public class ListenManager : IDisposable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly string _name;

        private readonly ConcurrentDictionary<int, ILinker> _listeners = new ConcurrentDictionary<int, ILinker>();

        /// <summary>
        /// Accepted linkers still in use, keyed by handle; a linker released elsewhere leaves it.
        /// </summary>
        private readonly ConcurrentDictionary<int, ILinker> _linkers = new ConcurrentDictionary<int, ILinker>();

        private bool _disposed;

        public event LinkHandler LinkCompleted;

        public ListenManager(ILinkerContext context, string name)
        {
            _name = name;
        }

        public void AddLink(ILinker linker)
        {
            if (_listeners.TryAdd(linker.Handle, linker))
            {
                linker.LinkCompleted += OnLinkCompleted;
                linker.LinkReleasing += OnLinkReleasing;
                log.Debug("[{0}] add Linker({1})", _name, linker.Handle);
            }
        }

        public void StartLink()
        {
            foreach (var linker in _listeners.Values)
            {
                if (!linker.Link())
                {
                    log.Error("[{0}] Linker({1}) couldn't link : {2}", _name, linker.Handle, linker.LastException);
                }
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            // Listeners first, so nothing is accepted while the accepted linkers are released.
            foreach (var listener in _listeners.Values)
            {
                listener.Release();
            }
            _listeners.Clear();

            foreach (var linker in _linkers.Values)
            {
                linker.Release();
            }
            _linkers.Clear();

            LinkCompleted = null;
        }

        private void OnLinkCompleted(ILinker linker)
        {
            // A listener raises LinkCompleted for itself once it is bound.
            if (linker.IsListener)
            {
                return;
            }

            _linkers[linker.Handle] = linker;
            log.Debug("[{0}] accepted Linker({1}) {2}", _name, linker.Handle, linker.Keyword);
            LinkCompleted?.Invoke(linker);
        }

        private void OnLinkReleasing(ILinker linker)
        {
            if (!linker.IsListener)
            {
                _linkers.TryRemove(linker.Handle, out _);
            }
        }
    }
}
