/*
 * Wraps a domain Site for display: Id and State read through to the Site, and setting Name writes
 * to the Site and then raises UpdateName. ProxyId and ProxyTag belong to the proxy client and are
 * stored on the view only, not on the Site.
 */
using System;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.ViewLayer
{
    public class SiteView
    {
        #region [delegate]-------------------------------------------------------
        public delegate void StringHandler(SiteView site, string value);
        #endregion

        #region [field] ---------------------------------
        private Site _site;
        #endregion

        #region [event] --------------------------------------------------------
        public event StringHandler UpdateName;
        #endregion

        #region [public property] --------------------------------
        public Site Site
        {
            get
            {
                return _site;
            }
        }
        public Guid Id
        {
            get
            {
                return _site.Id;
            }
        }
        public string Name
        {
            get
            {
                return _site.Name;
            }
            set
            {
                _site.Name = value;

                // Raised after the Site is updated, so handlers that read Name see the new value;
                // with no subscribers the change is stored silently.
                if (UpdateName != null)
                {
                    UpdateName(this, value);
                }
            }
        }
        public State State
        {
            get
            {
                return _site.State;
            }
        }
        #endregion

        #region [ViewProxy向け処理]
        /// <summary>
        /// プロキシのユーザ側で独自のIDをもたす
        /// </summary>
        public Guid ProxyId { get; set; }

        /// <summary>
        /// プロキシクライアント側で独自に使えるフィールド
        /// </summary>
        public object ProxyTag { get; set; }
        #endregion

        #region [public method] --------------------------------
        #region [コンストラクタ]
        /// <summary>
        /// The site is kept by reference; changes made to it elsewhere appear through the getters
        /// without raising UpdateName.
        /// </summary>
        public SiteView(Site site)
        {
            _site = site;
        }
        #endregion
        #endregion
    }
}
