/*
 * Accepts only four-part IPv4 text that IPAddress.TryParse accepts and whose first part is not
 * "0".
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Brireria.Base.Utils.Helper;

public static class ValidHelper
{
    public static bool IsValidIPParam(string str)
    {
        if (str is null)
            return false;

        var parts = str.Split('.');
        if (IPAddress.TryParse(str, out var ip))
        {
            // The part count rejects shorthand such as "10.1", which TryParse accepts.
            if (parts.Count() != 4 || parts[0] == "0" || ip.AddressFamily != AddressFamily.InterNetwork)
                return false;
        }
        else
        {
            return false;
        }
        return true;
    }
}
