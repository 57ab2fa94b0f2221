namespace Pelbenix.Module.LinkService.Bqms.Proxy
{
    public sealed partial class BqmsProxy
    {
        /// <summary>
        /// True when the incoming values differ from the current ones: another length or any
        /// element changed. The values come rounded from CanConvert, so equal readings compare
        /// equal exactly.
        /// </summary>
        private static bool DiffArray(double[] current, double[] incoming)
        {
            if (current == null || incoming == null)
                return current != incoming;

            if (current.Length != incoming.Length)
                return true;

            for (var i = 0; i < current.Length; i++)
            {
                if (current[i] != incoming[i])
                    return true;
            }

            return false;
        }
    }
}
