/*
 * An EventArgs subclass that carries one untyped value, set in the constructor and still writable
 * afterwards through Value.
 */
using System;

namespace Pelbenix.Bms
{
    /// <summary>
    /// イベント用の引数。ほとんどの場合、この定義を使用する
    /// </summary>
    public class SimpleEventArgs : EventArgs
    {
        public SimpleEventArgs(object value)
        {
            Value = value;
        }

        /// <summary>
        /// 引数に渡す値
        /// </summary>
        public object Value { get; set; }
    }
}
