using System;

namespace Pelbenix.Bms.Remote
{
    public static class PackTypeCheck
    {
        /// <summary>
        /// target이 expected와 같은 값인지 비교한다. <br/>
        /// 값이 다르면, InvalidPackTypeException을 전송한다.
        /// </summary>
        public static void IsSame(PackType target, PackType expected)
        {
            // Compares with the enum's equality, so only an exact match passes.
            if (target != expected)
                throw new InvalidPackTypeException(
                    string.Format("요구에 부합되지 않는 PackType 입니다. 입력 Type = {0}, 요구 Type = {1}", target, expected));
        }
    }
}
