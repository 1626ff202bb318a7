namespace Brireria.Core.Program.Publish
{
    /// <summary>
    /// Result codes the publish path reports through its request callback (0 is success, see
    /// ResultData.IsSuccess).
    /// </summary>
    public static class CodeData
    {
        public const int ERR = -1;
    }
}
