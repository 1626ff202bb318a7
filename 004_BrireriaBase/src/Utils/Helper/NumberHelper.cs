/*
 * Draws four bytes from a cryptographic generator and folds them into the range from minValue up
 * to but not including maxValue. For example, 10 and 20 give a remainder whose magnitude is 0 to
 * 9, plus 10.
 */
using System.Security.Cryptography;
using static System.BitConverter;
using static System.Math;

namespace Brireria.Base.Utils.Helper;

public static class NumberHelper
{
    public static int GenerateSecureRandomNumber(int minValue, int maxValue)
    {
        using var rng = RandomNumberGenerator.Create();
        var randomNumberBytes = new byte[4]; // For int type
        rng.GetBytes(randomNumberBytes);

        // Abs()确保结果为正
        return Abs(ToInt32(randomNumberBytes, 0) % (maxValue - minValue)) + minValue;
    }
}
