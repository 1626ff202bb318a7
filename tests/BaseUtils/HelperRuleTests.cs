using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;

namespace Brireria.Tests.BaseUtils;

public class HelperRuleTests
{
    [Fact]
    public void XBitConverter_And_CheckSum_FollowThePacketByteRules()
    {
        var buffer = new byte[6];
        XBitConverter.IntToBytes(buffer, 1, 0x12345678);
        XBitConverter.ShortToBytes(buffer, 0, 0x0A0B); // overwrites byte 1 with 0x0A
        Assert.Equal(new byte[] { 0x0B, 0x0A, 0x56, 0x34, 0x12, 0x00 }, buffer);
        Assert.Equal("0b0a5634", XBitConverter.BytesToHexString(buffer, 0, 4));

        var bytes = new byte[] { 0x00, 0x7F, 0x80, 0xFF };
        var signed = XBitConverter.BytesToSBytes(bytes)!;
        Assert.Equal(new sbyte[] { 0, 127, -128, -1 }, signed);
        Assert.Equal(bytes, XBitConverter.SBytesToBytes(signed));
        Assert.Equal(new sbyte[] { -128, -1 }, XBitConverter.BytesToSBytes(bytes, 2));

        Assert.Equal(0x00010203, XBitConverter.JointArgument(1, 2, 3));
        Assert.Equal(1, MiscHelper.CheckSum(new byte[] { 0x10, 0xFF, 0x02 }, 1, 2));
        Assert.Equal("{\"A\":1}", XBitConverter.DataContractJsonSerialize(new { A = 1 }));
        Assert.Null(XBitConverter.DataContractJsonDeserialize<Dictionary<string, int>>("[1]"));
    }

    [Fact]
    public void FileManager_RoundTripsBase64Json_AndNamesFilesByContentMd5()
    {
        var dir = Path.Combine(Path.GetTempPath(), "brireria-fm-" + Guid.NewGuid().ToString("N"));
        var command = Path.Combine(dir, "sub", "command.json");

        Assert.True(FileManager.WriteToFileWithBase64(command, "{\"Name\":\"节目\",\"Count\":3}"));
        Assert.DoesNotContain("Name", File.ReadAllText(command));
        var read = FileManager.ObjectFromFileByBase64<Dictionary<string, object>>(command)!;
        Assert.Equal("节目", read["Name"]);
        Assert.Null(FileManager.ObjectFromFile<Dictionary<string, object>>(Path.Combine(dir, "missing.json")));

        var media = Path.Combine(dir, "a.bin");
        File.WriteAllText(media, "abc");
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FileManager.GetMD5WithFilePath(media));
        Assert.Equal(FileManager.GetMD5WithFilePath(media), FileManager.GetMD5WithString("abc"));
        Assert.Equal(3, FileManager.GetFileSizeByFilePath(media));
        Assert.Null(FileManager.GetMD5WithFilePath(Path.Combine(dir, "missing.bin")));
    }

    [Fact]
    public void TimeZoneTool_TellsDaylightSavingTimeOfTheZone()
    {
        Assert.True(TimeZoneTool.IsDaylightSavingTime(new DateTime(2024, 7, 1, 12, 0, 0), "Europe/Berlin"));
        Assert.False(TimeZoneTool.IsDaylightSavingTime(new DateTime(2024, 1, 15, 12, 0, 0), "Europe/Berlin"));
        Assert.False(TimeZoneTool.IsDaylightSavingTime(new DateTime(2024, 7, 1, 12, 0, 0), "Asia/Shanghai"));
        // 2024-07-01T00:00:00Z; New York is then on summer time, Sydney is not.
        Assert.True(TimeZoneTool.FromUnixTimeMilliseconds(1719792000000, "America/New_York"));
        Assert.False(TimeZoneTool.FromUnixTimeMilliseconds(1719792000000, "Australia/Sydney"));
        Assert.False(TimeZoneTool.GetNowIsDst("No/Such_Zone"));

        var zones = TimeZoneTool.GetTimeZoneList(TimeZoneTool.GetDeviceTimeZoneType("lora"));
        Assert.True(zones.Single(z => z.TimeZoneID == "Europe/Berlin").SupportDaylightTime);
        Assert.False(zones.Single(z => z.TimeZoneID == "Asia/Shanghai").SupportDaylightTime);
        Assert.Equal(TimeZoneTool.DeviceTimeZoneType.Lora, TimeZoneTool.GetDeviceTimeZoneType("LORA"));
    }

    [Fact]
    public void IsVersionGreater_ComparesTheFirstThreePartsAsNumbers()
    {
        Assert.True("1.2.10".IsVersionGreater("1.2.9"));
        Assert.False("1.2.9".IsVersionGreater("1.10.0"));
        Assert.False("1.2".IsVersionGreater("1.0.0"));
    }
}
