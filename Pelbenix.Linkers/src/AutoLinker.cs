/*
 * Keeps a wrapped linker connected: each time the linker closes, a background loop calls Link
 * until the link is up or either side is disabled. A compare-and-set flag lets only one loop run
 * at a time. Each failed attempt raises LinkFailed with the linker's last exception and a running
 * count, then waits 100 ms. Disposing stops further attempts and releases the linker.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Pelbenix.Linkers.Atomic;

namespace Pelbenix.Linkers
{

    public sealed class AutoLinker : IDisposable
    {

        public delegate void LinkCompleteHandler( ILinker linker );
        public delegate void LinkFailHandler( Exception ex, int tryCnt );

        /// <summary>
        /// True while a retry loop runs; both exit paths clear it so a later close can start a new
        /// loop.
        /// </summary>
        private readonly AtomicBoolean _connecting = new AtomicBoolean( false );

        private readonly ILinker _linker;

        /// <summary>
        /// Checked on every loop pass, so Dispose clearing it stops a running loop after its
        /// current attempt.
        /// </summary>
        private bool _isEnable;

        private bool _disposed;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();


        public event LinkCompleteHandler LinkCompleted;

        public event LinkFailHandler LinkFailed;


        public AutoLinker( ILinker linker )
        {
            _linker = linker;
            _linker.LinkCompleted += NotifyLinkCompete;
            _linker.LinkClosed += l =>
            {
                // Closing starts reconnection at once; the call returns early if a loop is already
                // running.
                TryLinkAsync();
                return;
            };
            _isEnable = true;
        }


        public void TryLinkAsync()
        {
            // Only the caller that flips false to true starts the loop, so concurrent closes don't
            // stack loops.
            if ( !_connecting.CompareAndSet( false, true ) )
            {
                return;
            }

            Task.Factory.StartNew( () =>
                                   {
                                       try
                                       {
                                           // Failure count passed to LinkFailed: 1 for the first
                                           // failed Link, then 2, and so on.
                                           var n = 1;
                                           while ( _isEnable && _linker.IsEnable && !_linker.IsLinked )
                                           {
                                               if ( !_linker.Link() )
                                               {
                                                   NotifyLinkFailed( n++ );
                                                   Thread.Sleep( 100 );
                                               }
                                           }

                                           _connecting.SetValue( false );
                                       }
                                       catch ( Exception ex )
                                       {
                                           log.Error(() => ex.ToString());
                                           // Clearing the flag after an exception keeps a later
                                           // close able to start a new loop.
                                           _connecting.SetValue( false );
                                       }
                                   } );
        }


        private void NotifyLinkCompete( ILinker linker )
        {
            // Copying the event to a local keeps an unsubscribe between the null check and the
            // call from causing a null call.
            var handler = LinkCompleted;
            if ( handler != null )
            {
                handler( linker );
            }
        }


        private void NotifyLinkFailed( int cnt )
        {
            var handler = LinkFailed;
            if ( handler != null )
            {
                handler( _linker.LastException, cnt );
            }
        }


        #region IDisposable Members

        public void Dispose() {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        private void Dispose( bool disposing ) {
            if ( _disposed )
                return;

            _isEnable = false;

            if ( disposing ) {
                // The finalizer passes false, so the linker is released only by an explicit
                // Dispose.
                _linker.Release();
            }

            _disposed = true;
        }

        ~AutoLinker() {
            Dispose( false );
        }

        #endregion
    }

}
