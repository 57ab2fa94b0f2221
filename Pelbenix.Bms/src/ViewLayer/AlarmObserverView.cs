/*
 * Process-wide relay for alarm updates: producers call Update on the single Instance, which raises
 * UpdatedAlarmItem with the proxy id and the alarm item for each subscriber. Instance is created
 * on first access through Lazy<T>, which is thread-safe by default.
 */
using System;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.ViewLayer
{
    public class AlarmObserverView
    {
        #region [delegate] ---------------------------------------
        public delegate void AlarmItemHandler(AlarmObserverView observer, Guid proxyId, AlarmItem item);
        #endregion

        #region [event] ------------------------------------------
        public event AlarmItemHandler UpdatedAlarmItem;
        #endregion

        #region [public method] ----------------------------------
        public void Update(Guid proxyId, AlarmItem item)
        {
            // With no subscribers the update is dropped silently.
            if (UpdatedAlarmItem != null)
            {
                UpdatedAlarmItem(this, proxyId, item);
            }
        }
        #endregion

        #region [public static property] -------------------------
        public static AlarmObserverView Instance { get { return Lazy.Value; } }
        #endregion

        #region [private static field] ---------------------------
        private static readonly Lazy<AlarmObserverView> Lazy = new Lazy<AlarmObserverView>(() => new AlarmObserverView());
        #endregion

        #region [private constructor] ----------------------------
        private AlarmObserverView()
        {
        }
        #endregion
    }
}
