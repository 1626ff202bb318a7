// Stand-in for the PingBoss cloud client library's RcfgxResponseV2 (not served here): the
// configuration response object that PingBossServer.GetRcfgxResponseNew returns as-is.
namespace PingBoss.Mode
{
    public class RcfgxResponseV2
    {
    }
}
