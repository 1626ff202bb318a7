/*
 * Carries one render failure report: a burst count, the HRESULT as an int and an error name, plus
 * a check for the render-thread failure code.
 */
namespace Config
{
    /// <summary>
    /// UCE 渲染失败事件载荷
    /// </summary>
    public sealed class UceRenderFailurePayload
    {
        public UceRenderFailurePayload(int burstCount, int hResult, string errorName)
        {
            BurstCount = burstCount;
            HResult = hResult;
            ErrorName = errorName;
        }

        public int BurstCount { get; }

        public int HResult { get; }

        public string ErrorName { get; }

        public bool IsRenderThreadFailure => HResult == UCEERR_RENDERTHREADFAILURE;

        private const int UCEERR_RENDERTHREADFAILURE = unchecked((int)0x88980406);
    }
}
