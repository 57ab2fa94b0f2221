/*
 * Bundles a message, its pack type and an untyped value into one parameter passed to an action.
 */
using System;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// Action에 들어갈 파라미터입니다.
    /// </summary>
    public struct PackActionData
    {
        public PackMsg Msg { get; set; }
        public PackType Type { get; set; }
        public object Value { get; set; }
    }
}
