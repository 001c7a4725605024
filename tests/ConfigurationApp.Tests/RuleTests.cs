using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ConfigurationApp.Models;
using ConfigurationApp.Models.AncData;
using ConfigurationApp.Services;
using Xunit;
using ZenlaLio;
using ZenlaLio.Mctrl;

namespace ConfigurationApp.Tests;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
    [Theory]
    [InlineData("", "ID is required.")]
    [InlineData("ABCDEFGHIJKLMNOPQ", "ID must be 1-16 characters.")]
    [InlineData("CAM-01", "ID must be ASCII alphanumeric characters or underscores.")]
    [InlineData("CAM_01", null)]
    public void EditDataChecksTheId(string id, string? error)
    {
        var edit = new EditData { Id = id };
        edit.IsValid();

        Assert.Equal(error, edit.GetErrors(nameof(EditData.Id)).Select(e => e.ErrorMessage).SingleOrDefault());
    }

    [Theory]
    [InlineData("n", 21, "Name must not exceed 20 characters.")]
    [InlineData("e\u0301", 20, null)]
    [InlineData("e\u0301\u0301\u0301\u0301", 20, "Name must not exceed 80 bytes in UTF-8 encoding.")]
    public void EditDataCountsTheNameInTextElementsAndBytes(string element, int count, string? error)
    {
        var edit = new EditData { Name = string.Concat(Enumerable.Repeat(element, count)) };

        Assert.Equal(error, edit.GetErrors(nameof(EditData.Name)).Select(e => e.ErrorMessage).SingleOrDefault());
    }

    [Fact]
    public void EditDataNeedsDidAndSdidAndParsesThemAsHex()
    {
        var edit = new EditData { Id = "CAM_01" };
        Assert.False(edit.IsValid());

        edit.Did = " 5fh ";
        edit.Sdid = "FCH";
        Assert.True(edit.IsValid());
        Assert.Equal(((byte)0x5F, (byte)0xFC), (edit.GetDidByte(), edit.GetSdidByte()));

        edit.Did = "XYh";
        Assert.Throws<FormatException>(() => edit.GetDidByte());
        edit.Did = "100h";
        Assert.Throws<OverflowException>(() => edit.GetDidByte());
    }

    [Fact]
    public void CommandsEncodeAsIdLengthAndData()
    {
        Assert.Equal(Encoding.ASCII.GetBytes("\u0010\u0006CAM_01"), new DeviceIdCommand("CAM_01").GetBytes());
        Assert.Equal(
            Encoding.ASCII.GetBytes("\u0001\u0008E-AUXTAG\u0002\u00040001"),
            new UserDataWords(MagicWordCommand.Default, VersionCommand.Default).GetBytes());
        Assert.Empty(new UserDataWords().GetBytes());
    }

    [Fact]
    public void ParseKnowsEachCommandIdAndKeepsUnknownOnes()
    {
        Assert.Same(MagicWordCommand.Default, Command.Parse(1, new byte[8]));
        Assert.Equal(new DeviceNameCommand("Studio Ä"), Command.Parse(17, Encoding.UTF8.GetBytes("Studio Ä")));
        Assert.Equal("T0000001", Assert.IsType<SerialNumberCommand>(Command.Parse(4, Encoding.ASCII.GetBytes("T0000001"))).Serial);
        var unknown = Assert.IsType<UnknownCommand>(Command.Parse(0x20, [7, 9]));
        Assert.Equal(new byte[] { 0x20, 2, 7, 9 }, unknown.GetBytes());
    }

    [Theory]
    [InlineData(2, "1", 5)]
    [InlineData(3, "P", 17)]
    [InlineData(4, "1", 7)]
    [InlineData(16, "I", 17)]
    [InlineData(16, "\u0001", 1)]
    [InlineData(17, "\u3042", 27)]
    [InlineData(0x20, "x", 129)]
    public void ParseRejectsWhatTheCommandsDoNotAllow(byte id, string element, int count)
    {
        var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat(element, count)));

        Assert.Throws<ArgumentException>(() => Command.Parse(id, data));
    }

    [Fact]
    public void MctrlTurnsFailuresIntoExceptions()
    {
        Units.Attach(1);
        Assert.Equal(1, Mctrl.Default.FindEx(Units.Kind));

        var badIndex = Assert.Throws<MctrlException>(() => Mctrl.Default.RetrieveEx(Units.Kind, 1));
        Assert.Equal(("RetrieveEx", EmError.EM_ERROR_DEVICE_NOT_EXIST), (badIndex.Command, badIndex.Detail));

        var handle = Mctrl.Default.RetrieveEx(Units.Kind, 0);
        var missing = new CommandUsage(0xFF00, 0x0001);
        Assert.Equal(missing, Assert.Throws<UnsupportedCommandException>(() => Mctrl.Default.GetFeatureArray(handle, missing)).Usage);
        Assert.Throws<ArgumentException>(() => Mctrl.Default.SetFeatureArray(handle, new CommandUsage(0xFF15, 0x0002), new byte[2]));
        var refused = Assert.Throws<MctrlException>(() => Mctrl.Default.SetFeatureArray(handle, new CommandUsage(0xFF01, 0x00A1), new byte[2]));
        Assert.Equal(("SetFeatureArray", EmError.EM_ERROR_SYSTEM_ERROR), (refused.Command, refused.Detail));
    }

    [Fact]
    public void MctrlLogsEachCallToTheLoggerHandedIn()
    {
        Units.Attach(1);
        var lines = new LoggedLines();
        Mctrl.SetLogger(lines);
        try
        {
            Mctrl.Default.FindEx(Units.Kind);
            Assert.Throws<MctrlException>(() => Mctrl.Default.RetrieveEx(Units.Kind, 5));
        }
        finally
        {
            Mctrl.SetLogger(NullLogger.Instance);
        }

        Assert.Equal(["Func: FindEx", "Func: RetrieveEx, Error: EM_ERROR_DEVICE_NOT_EXIST"], lines);
    }

    [Fact]
    public void ConnectSkipsUnsupportedAndUnreadableUnits()
    {
        var serials = Units.Attach(3);
        var mctrl = new FaultyMctrl();
        mctrl.Faults.Add((serials[0], Units.AncDataUsage, nameof(IMctrl.EmGetFixedData)));
        mctrl.Faults.Add((serials[1], Units.SerialUsage, nameof(IMctrl.GetFeatureArray)));
        var service = new DeviceService(mctrl, (h, m) => new Device(h, m));

        Assert.Equal(serials[2], service.ConnectAndGetDeviceInfo()?.SerialNumber);

        mctrl.Faults.Add((serials[2], Units.SerialUsage, nameof(IMctrl.GetFeatureArray)));
        Assert.Null(service.ConnectAndGetDeviceInfo());
    }

    [Fact]
    public async Task ConnectFallsBackToTheSerialWhenTheAncillaryDataCannotBeRead()
    {
        var serial = Units.Attach(1)[0];
        var mctrl = new FaultyMctrl();
        var service = new DeviceService(mctrl, (h, m) => new Device(h, m));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.WriteAncDataAsync(0x52, 0xFC, "CAM_01", ""));
        service.ConnectAndGetDeviceInfo();
        await Assert.ThrowsAsync<ArgumentException>(() => service.WriteAncDataAsync(0x52, 0xFC, "", ""));
        await service.WriteAncDataAsync(0x52, 0xFC, "CAM_01", "Studio A");

        mctrl.Faults.Add((serial, Units.AncDataUsage, nameof(IMctrl.GetFeatureArray)));
        var info = service.ConnectAndGetDeviceInfo();

        Assert.Equal((serial, "", "5Fh", "FCh", true), (info?.DeviceId, info?.DeviceName, info?.Did, info?.Sdid, info?.IsConnected));
    }
}
