using Brireria.Base.Utils.Helper;
using Brireria.Tests.Base;

namespace Brireria.Tests.UICommon;

/// <summary>
/// The rules below the device and common pages that touch no WPF type.
/// </summary>
public class UiJobTests
{
    static UiJobTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void SearchByIp_TakesOnlyAFourPartIpv4Address()
    {
        // SearchDeviceByIpViewModel searches only when this check passes.
        Assert.True(ValidHelper.IsValidIPParam("127.0.0.1"));
        Assert.All(new[] { "", "1.2.3", "0.1.2.3", "1.2.3.256", "::1" }, ip => Assert.False(ValidHelper.IsValidIPParam(ip)));
    }

    [Fact]
    public void ByteSizeText_StepsUpAt1024()
    {
        Assert.Equal(new[] { "1023 B", "1.50 KB", "1.00 MB", "2.00 GB" },
            new long[] { 1023, 1536, 1 << 20, 2L << 30 }.Select(ByteConverter.FormatBytes));
    }
}
