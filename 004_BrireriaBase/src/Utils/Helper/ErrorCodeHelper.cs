/*
 * Turns upgrade and playback error codes into localized display text looked up by resource key.
 * UpgradeCheckErrorCodeConversion matches the message string first against exact codes and
 * phrases, then against substrings, and only then falls back to the numeric request value.
 * UpgradeFCheckErrorCodeConversion maps a small set of codes and returns an empty string for
 * anything else. getCheckErrorOriginal maps negative playback codes and one positive code, with a
 * fixed text for unknown codes.
 */
namespace Brireria.Base.Utils.Helper;

public static class ErrorCodeHelper
{
    /// <summary>
    /// The int argument is consulted only when str matches no case and no substring; e.g. (-2, "x")
    /// gives the NotFtp text, (-1, "x") an empty string and (0, "x") returns "x" itself.
    /// </summary>
    public static string UpgradeCheckErrorCodeConversion(int request, string str = "")
    {
        switch (str)
        {
            case "1003":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip11");

            case "1004":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip10") + ":1004";

            // Several codes share one resource and differ only in the appended :code suffix, which
            // keeps the exact code visible; e.g. 1005 gives the TX_UpgradeTip8 text followed by
            // :1005.
            case "1005":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip8") + ":1005";

            // 1009 and 1018 both use TX_UpgradeTip5, but only 1018 appends its code.
            case "1009":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip5");

            case "1010":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip8") + ":1010";

            // 1011 is returned as the bare code with no resource lookup.
            case "1011":
                return "1011";

            case "1012":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip8") + ":1012";

            case "1013":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip13");

            case "1014":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip8") + ":1014";

            case "1015":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip8") + ":1015";

            case "1016":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip8") + ":1016";

            case "1017":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip8") + ":1017";

            case "1018":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip5") + ":1018";

            case "1019":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip12");

            case "1020":
                return ResourceDictionaryManager.GetResource("Error_NetWork");

            // 1022 gives the same text as 1003, both without a suffix.
            case "1022":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip11");

            // The short numeric codes share TX_UpgradeTip7 with the code appended, except 60,
            // which has its own text and no suffix; short codes not listed here fall to the
            // default branch.
            case "1":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":1";

            case "4":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":4";

            case "5":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":5";

            case "6":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":6";

            case "7":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":7";

            case "8":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":8";

            case "9":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":9";

            case "10":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":10";

            case "11":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":11";

            case "12":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":12";

            case "51":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":51";

            case "52":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":52";

            case "60":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip6");

            case "61":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip7") + ":61";

            // Text messages are matched exactly and case-sensitively; the two version-invalid
            // messages share UploadFail_Text4, the missing-description and missing-package
            // messages share UploadFail_Text1, and the FPGA and unsupported product or platform
            // messages share UploadFail_Text2.
            case "app version is invalid":
                return ResourceDictionaryManager.GetResource("UploadFail_Text4");

            case "os version is invalid":
                return ResourceDictionaryManager.GetResource("UploadFail_Text4");

            case "no description in package":
                return ResourceDictionaryManager.GetResource("UploadFail_Text1");

            case "only can be one FPGA package":
                return ResourceDictionaryManager.GetResource("UploadFail_Text2");
            case "not supported product":
                return ResourceDictionaryManager.GetResource("UploadFail_Text2");
            case "not supported platform":
                return ResourceDictionaryManager.GetResource("UploadFail_Text2");
            case "no package":
                return ResourceDictionaryManager.GetResource("UploadFail_Text1");
            default:
                // Substring checks run only after every exact case misses, so a message that
                // embeds version numbers can still map to UploadFail_Text3.
                if (str.Contains("is lower or same current"))
                {
                    return ResourceDictionaryManager.GetResource("UploadFail_Text3"); //输入版本过久，请检查
                }
                else if (str.Contains("not supported package type:"))
                {
                    return ResourceDictionaryManager.GetResource("UploadFail_Text2");  //不支持的升级包类型
                }
                else
                {
                    switch (request)
                    {
                        case -2:
                            return ResourceDictionaryManager.GetResource("NotFtp");     //升级服务器只允许FTP登录

                        case -1:
                            return "";

                        default:
                            return str;
                    }
                }
        }
    }

    /// <summary>
    /// Only the listed codes produce text and any other string yields an empty string; the same
    /// code can read differently from the method above, e.g. 1003 gives TX_UpgradeTip2 here but
    /// TX_UpgradeTip11 there.
    /// </summary>
    public static string UpgradeFCheckErrorCodeConversion(int re, string str = "")
    {
        switch (str)
        {
            case "1001":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip1");
            case "1002":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip1");

            case "1003":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip2");

            case "1006":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip1");

            case "1007":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip3");

            case "1008":
                return ResourceDictionaryManager.GetResource("TX_UpgradeTip4");
            default:

                return "";
        }
    }

    /// <summary>
    /// Each code from -1 to -16 and from -20 to -26 reads the resource PlayErrorInfo followed by
    /// the code's absolute value; -17 to -19 are not listed and get the fallback text.
    /// </summary>
    public static string getCheckErrorOriginal(int i)
    {
        string error;
        switch (i)
        {
            case -1:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo1");
                break;
            case -2:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo2");
                break;
            case -3:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo3");
                break;
            case -4:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo4");
                break;
            case -5:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo5");
                break;
            case -6:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo6");
                break;
            case -7:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo7");
                break;
            case -8:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo8");
                break;
            case -9:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo9");
                break;
            case -10:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo10");
                break;
            case -11:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo11");
                break;
            case -12:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo12");
                break;
            case -13:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo13");
                break;
            case -14:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo14");
                break;
            case -15:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo15");
                break;
            case -16:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo16");
                break;
            case -20:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo20");
                break;
            case -21:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo21");
                break;
            case -22:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo22");
                break;
            case -23:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo23");
                break;
            case -24:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo24");
                break;
            case -25:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo25");
                break;
            case -26:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo26");
                break;
            // 0x200 is 512 in decimal, matching the key suffix.
            case 0x200:
                error = ResourceDictionaryManager.GetResource("PlayErrorInfo512");
                break;
            default:
                // The fallback is a fixed string and does not go through the resource lookup, so
                // it is not localized.
                error = "无效的错误码";
                break;
        }

        return error;
    }
}
