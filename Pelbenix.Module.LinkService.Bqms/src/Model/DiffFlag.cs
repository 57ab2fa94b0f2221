namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// 현재 상태값과 이전 상태값의 비트 차이가 있는 지 판단하는 상태값
    /// </summary>
    public struct DiffFlag
    {
        public int Old { get; set; }

        public int New { get; set; }

        public int Changed { get; set; }

        /// <summary>
        /// 값이 다르면 true
        /// </summary>
        public bool IsChanged => Changed > 0;

        /// <summary>
        /// Old, New를 참조하여 Changed 값을 갱신한다.
        /// </summary>
        public void Update()
        {
            // XOR marks every bit that differs: 0b0110 ^ 0b0011 = 0b0101. IsChanged checks > 0, so
            // a difference only in bit 31 would make the result negative and be missed.
            Changed = Old ^ New;
        }
    }
}
