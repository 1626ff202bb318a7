/*
 * Client terminal kinds, numbered from 1, so no member has the default value 0.
 */
namespace Brireria.Core.Device.Model.Upgrade
{
    public enum Terminal
    {
        MobileTerminal = 1, //移动终端
        ComputerTerminal = 2,//电脑终端
        TabletPCTerminal = 3,//平板PC终端,
        WebTerminal = 4// 门户网站终端
    }
}
