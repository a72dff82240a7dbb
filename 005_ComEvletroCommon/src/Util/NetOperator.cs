/*
 * Plain data holder for one operator entry; every string starts as empty rather than null.
 */
namespace Com.Evletro.Common.Util
{
    public class NetOperator{
        public string Name { get; set; } = string.Empty;
        public string Net { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
	}
}
