namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// 8비트 OnOff 상태
    /// </summary>
    public struct OnOffFlag8
    {
        /// <summary>
        /// Index 0 is bit 0; an index outside 0 to 7 throws.
        /// </summary>
        public static readonly byte[] OnMask = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };
        public static readonly byte[] OffMask = { 0xFE, 0xFD, 0xFB, 0xF7, 0xEF, 0xDF, 0xBF, 0x7F };

        /// <summary>
        /// 원시 값
        /// </summary>
        public byte Value { get; set; }

        /// <summary>
        /// 지정한 비트의 상태 값을 설정한다
        /// </summary>
        /// <param name="index">비트 정수형 인덱스</param>
        /// <param name="isOn">새로 갱신할 값</param>
        public void SetValue(int index, bool isOn)
        {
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
            // Tests only the bit at index; Value is not changed.
            return (Value & OnMask[index]) > 0;
        }

        /// <summary>
        /// 지정한 상태값을 갱신한다.
        /// 갱신된 경우 true, 변한 게 없다면 false
        /// </summary>
        /// <param name="value">갱신할 비트 값</param>
        /// <param name="diff">이전 상태와 다른 비트</param>
        /// <returns></returns>
        public bool SetRowData(byte value, out DiffFlag diff)
        {
            // The previous byte is captured before overwrite; returns true when any bit differs.
            diff = new DiffFlag() { Old = Value, New = value };
            diff.Update();
            Value = value;
            return diff.IsChanged;
        }
    }
}
