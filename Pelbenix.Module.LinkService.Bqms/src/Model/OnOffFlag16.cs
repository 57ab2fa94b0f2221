namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// 16비트 OnOff 상태
    /// </summary>
    public struct OnOffFlag16
    {
        /// <summary>
        /// OnMask[i] is 1 &lt;&lt; i, so index 0 is the least significant bit; an index outside 0
        /// to 15 throws.
        /// </summary>
        public static readonly ushort[] OnMask = { 0x0001, 0x0002, 0x0004, 0x0008, 0x0010, 0x0020,
                                                   0x0040, 0x0080, 0x0100, 0x0200, 0x0400, 0x0800,
                                                   0x1000, 0x2000, 0x4000, 0x8000 };

        /// <summary>
        /// OffMask[i] is the complement of OnMask[i], so AND clears only that bit.
        /// </summary>
        public static readonly ushort[] OffMask = { 0xFFFE, 0xFFFD, 0xFFFB, 0xFFF7, 0xFFEF, 0xFFDF,
                                                   0xFFBF, 0xFF7F, 0xFEFF, 0xFDFF, 0xFBFF, 0xF7FF,
                                                   0xEFFF, 0xDFFF, 0xBFFF, 0x7FFF };

        /// <summary>
        /// 원시 값
        /// </summary>
        public ushort Value { get; set; }

        /// <summary>
        /// 지정한 비트의 상태 값을 설정한다
        /// </summary>
        /// <param name="index">비트 정수형 인덱스</param>
        /// <param name="isOn">새로 갱신할 값</param>
        public void SetValue(int index, bool isOn)
        {
            // This is a mutating struct method, so it only takes effect on a variable or field,
            // not on a copy returned from a property.
            if (isOn)
            {
                Value |= OnMask[index];
            }
            else
            {
                Value &= OffMask[index];
            }
        }

        /// <summary>
        /// 지정한 비트의 상태값이 On 이면 true, 아니면 false
        /// </summary>
        /// <param name="index">비트 정수형 인덱스</param>
        /// <returns></returns>
        public bool IsOn(int index)
        {
            return (Value & OnMask[index]) > 0;
        }

        /// <summary>
        /// 지정한 상태값을 갱신한다.
        /// 갱신된 경우 true, 변한 게 없다면 false
        /// </summary>
        /// <param name="value">갱신할 비트 값</param>
        /// <param name="diff">이전 상태와 다른 비트</param>
        /// <returns></returns>
        public bool SetRowData(ushort value, out DiffFlag diff)
        {
            // The diff has to be built before Value is replaced, because Old reads the current
            // value.
            diff = new DiffFlag() { Old = Value, New = value };
            diff.Update();
            Value = value;
            return diff.IsChanged;
        }
    }
}
