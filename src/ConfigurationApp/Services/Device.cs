/*
 * Talks to a device through an IMctrl controller and a handle, turning each feature command into
 * typed .NET values. Each getter reads a raw byte array with GetFeatureArray and passes it to a
 * private static parser, which checks the exact length and decodes the array with a BinaryReader.
 * Each setter builds a byte array and sends it with SetFeatureArray. The firmware version and
 * current ANC check are two-step queries: a request block is written first, then the answer is
 * read back with the same command. Parsers throw ArgumentException on a wrong length, and that
 * exception passes through the MctrlException catch blocks to the caller.
 */
using ZenlaLio.Mctrl;
using System;
using System.Collections.Generic;
using System.IO;

namespace ConfigurationApp.Services;

/// <summary>
/// Holds the DID and SDID that the ANC data is bound to, plus the command list. SetSdiAncDidData
/// packs it into a 258-byte block, and GetSdiAncDidData rebuilds it from one.
/// </summary>
public record SdiAncDidData(
    byte TargetDID,
    byte TargetSDID,
    Models.AncData.UserDataWords UserDataWords
);

/// <summary>
/// Result of CheckSdiCurrentAnc: the DID and SDID echoed in the reply and the 16 bytes that follow
/// them, returned as read.
/// </summary>
public record SdiCurrentAncCheckData(
    byte TargetDID,
    byte TargetSDID,
    byte[] DataCount
);

public class Device : IDevice
{
    /// <summary>
    /// Mctrlデバイスハンドルのプロパティ
    /// </summary>
    public Handle Handle { get; }

    /// <summary>
    /// Mctrlコマンドコントローラーインスタンス
    /// </summary>
    private readonly IMctrl _mctrl;

    /// <summary>
    /// 機種名・シリアル番号取得コマンドのプロパティ
    /// </summary>
    private readonly CommandUsage _serialModelCommand = new(0xFF00, 0x0035);

    /// <summary>
    /// 使用時間取得コマンドのプロパティ
    /// </summary>
    private readonly CommandUsage _usageTimeCommand = new(0xFF00, 0x0037);

    /// <summary>
    /// ファームウェアバージョン取得コマンドのプロパティ
    /// </summary>
    private readonly CommandUsage _firmwareCommand = new(0xFF00, 0x00D8);

    /// <summary>
    /// 設定初期化コマンドのプロパティ
    /// </summary>
    private readonly CommandUsage _eachResetCommand = new(0xFF01, 0x00A1);

    /// <summary>
    /// SDI ANC DID/SDID制御取得/設定コマンドのプロパティ
    /// </summary>
    private readonly CommandUsage _sdiAncDidDataCommand = new(0xFF15, 0x0001);

    /// <summary>
    /// SDI ANCデータ重畳機能有効/無効コマンドのプロパティ
    /// </summary>
    private readonly CommandUsage _sdiAncDidEnableCommand = new(0xFF15, 0x0002);

    /// <summary>
    /// Used by CheckSdiCurrentAnc as a write-then-read pair on the same command: the 18-byte
    /// request goes out first, then the 18-byte reply is read.
    /// </summary>
    private readonly CommandUsage _sdiCurrentAncCheckCommand = new(0xFF15, 0x0003);
    /// <summary>
    /// Read and written as a single byte, where zero means off and any other value reads as on.
    /// </summary>
    private readonly CommandUsage _sdiInputEqualizerCommand = new(0xFF15, 0x0004);

    /// <summary>
    /// Deviceクラスのコンストラクタ
    /// </summary>
    /// <param name="handle"></param>Mctrlデバイスハンドル
    /// <param name="mctrl"></param>Mctrlコマンドコントローラーインスタンス
    public Device(Handle handle, IMctrl mctrl)
    {
        // Both dependencies are required here because every command call passes Handle to _mctrl,
        // so a null fails at construction rather than at the first command.
        Handle = handle ?? throw new ArgumentNullException(nameof(handle));
        _mctrl = mctrl ?? throw new ArgumentNullException(nameof(mctrl));
    }

    /// <summary>
    /// SDI ANC DID/SDID制御取得/設定コマンドのサポート状況を確認するメソッド
    /// </summary>
    /// <returns>取得/設定コマンドの対応/非対応</returns>
    public bool IsSupported()
    {
        try
        {
            // Probes the DID/SDID data command, and the result's Unsupported flag decides the
            // answer.
            var data = _mctrl.EmGetFixedData(Handle, _sdiAncDidDataCommand);

            return data.Unsupported == false;
        }
        catch (Exception)
        {
            // A failed probe of any exception type counts as not supported, so callers can use
            // this as a gate without handling exceptions.
            return false;
        }
    }

    /// <summary>
    /// シリアル番号と機種名を取得するメソッド
    /// </summary>
    /// <returns>シリアル番号と機種名</returns>
    /// <exception cref="MctrlException"></exception>
    public (string serial, string product) GetSerialAndProduct()
    {
        try
        {
            var data = _mctrl.GetFeatureArray(Handle, _serialModelCommand);

            return ParseSerialAndProduct(data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    /// <summary>
    /// 使用時間を取得するメソッド
    /// </summary>
    /// <returns>使用時間</returns>
    /// <exception cref="MctrlException"></exception>
    public TimeSpan GetUsageTime()
    {
        try
        {
            var data = _mctrl.GetFeatureArray(Handle, _usageTimeCommand);

            return ParseUsageTime(data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    /// <summary>
    /// ファームウェアバージョンを取得するメソッド
    /// </summary>
    /// <param name="deviceType"></param>
    /// <returns>ファームウェアバージョン</returns>
    /// <exception cref="MctrlException"></exception>
    public string GetFirmwareVersion(ushort deviceType = FirmwareVersionKind.Main)
    {
        byte[] data;

        try
        {
            data = new byte[18];
            // The kind is sent little-endian in the first two bytes of an 18-byte block, with the
            // rest left zero; e.g. 0x0102 becomes 02 01.
            data[0] = (byte)(deviceType & 0xFF);
            data[1] = (byte)(deviceType >> 8 & 0xFF);

            // The read follows the write on the same command, so the reply is requested only after
            // the kind has been sent.
            _mctrl.SetFeatureArray(Handle, _firmwareCommand, data);

            data = _mctrl.GetFeatureArray(Handle, _firmwareCommand);

            return ParseFirmwareVersion(data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    /// <summary>
    /// リセットを実施するメソッド
    /// </summary>
    /// <exception cref="MctrlException"></exception>
    public void FactoryReset()
    {
        byte[] data;

        try
        {
            // Two-byte payload for the reset command: the first byte is sent as given and the
            // second is zero.
            data = new byte[]
            {
                0x0B,
                0x00
            };

            _mctrl.SetFeatureArray(Handle, _eachResetCommand, data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    /// <summary>
    /// SDI ANC DID/SDID制御データを取得するメソッド
    /// </summary>
    /// <returns>SDI ANC DID/SDID制御取得</returns>
    /// <exception cref="MctrlException"></exception>
    public SdiAncDidData GetSdiAncDidData()
    {
        try
        {
            var data = _mctrl.GetFeatureArray(Handle, _sdiAncDidDataCommand);

            return ParseSdiAncDidData(data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    /// <summary>
    /// SDI ANC DID/SDID制御データを設定するメソッド
    /// </summary>
    /// <param name="data"></param>SDI ANC DID/SDID制御取得
    /// <exception cref="MctrlException"></exception>
    public void SetSdiAncDidData(SdiAncDidData data)
    {
        try
        {
            // Packing happens before any device call, so a user data payload too long for the
            // block throws before anything is sent.
            var array = SerializeSdiAncDidData(data);

            _mctrl.SetFeatureArray(Handle, _sdiAncDidDataCommand, array);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    /// <summary>
    /// SDI ANCデータ重畳機能有効/無効状態を取得するメソッド
    /// </summary>
    /// <returns>機能の有効/無効状態</returns>
    /// <exception cref="MctrlException"></exception>
    public bool GetSdiAncDidEnable()
    {
        try
        {
            var data = _mctrl.GetFeatureArray(Handle, _sdiAncDidEnableCommand);

            return ParseSdiAncDidEnable(data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    /// <summary>
    /// SDI ANCデータ重畳機能の有効/無効を設定するメソッド
    /// </summary>
    /// <param name="enable"></param>機能の有効/無効状態
    /// <exception cref="MctrlException"></exception>
    public void SetSdiAncDidEnable(bool enable)
    {
        try
        {
            // Encodes the flag as one byte, 1 for on and 0 for off, matching the one-byte length
            // that ParseSdiAncDidEnable expects on read.
            var data = new byte[] { (byte)(enable ? 0x01 : 0x00) };
            _mctrl.SetFeatureArray(Handle, _sdiAncDidEnableCommand, data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    public SdiCurrentAncCheckData CheckSdiCurrentAnc(byte TargetDID, byte TargetSDID)
    {
        try
        {
            // The query block is 18 bytes, with DID and SDID in the first two and the rest zero,
            // the same size as the reply ParseSdiCurrentAncCheckData expects.
            var data = new byte[18];
            data[0] = TargetDID;
            data[1] = TargetSDID;

            _mctrl.SetFeatureArray(Handle, _sdiCurrentAncCheckCommand, data);

            var result = _mctrl.GetFeatureArray(Handle, _sdiCurrentAncCheckCommand);

            // The returned DID and SDID come from the reply bytes, not from the arguments, so a
            // caller can compare them with what it asked for.
            return ParseSdiCurrentAncCheckData(result);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    public bool GetSdiInputEqualizer()
    {
        try
        {
            var data = _mctrl.GetFeatureArray(Handle, _sdiInputEqualizerCommand);

            return ParseSdiInputEqualizer(data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    public void SetSdiInputEqualizer(bool enabled)
    {
        try
        {
            // Same one-byte encoding as SetSdiAncDidEnable; ParseSdiInputEqualizer treats any
            // nonzero byte as on.
            var data = new byte[] { (byte)(enabled ? 0x01 : 0x00) };

            _mctrl.SetFeatureArray(Handle, _sdiInputEqualizerCommand, data);
        }
        catch (MctrlException)
        {
            throw;
        }
    }

    /// <summary>
    /// シリアル番号と機種名のデータをパースするメソッド
    /// </summary>
    /// <param name="data"></param>取得したデバイスデータ
    /// <returns>シリアル番号と機種名</returns>
    /// <exception cref="ArgumentException"></exception>指定したデータの長さが不一致
    private static (string serial, string product) ParseSerialAndProduct(byte[] data)
    {
        // The layout is 8 bytes of serial followed by 16 bytes of product name, both ASCII.
        const int expectedLength = 8 + 16;

        if (data.Length != expectedLength)
        {
            throw new ArgumentException(
                $"Data length must be exactly {expectedLength} bytes. Got {data.Length} bytes"
            );
        }

        var encoding = System.Text.Encoding.ASCII;

        using var memoryStream = new MemoryStream(data);
        using var reader = new BinaryReader(memoryStream);

        var serialBytes = reader.ReadBytes(8);
        // Fixed-width fields are padded, so trailing NULs and spaces are trimmed while inner
        // spaces are kept; e.g. the bytes "AB12" plus four NULs give "AB12".
        var serial = encoding.GetString(serialBytes)
                                .TrimEnd('\0', ' ');

        var productBytes = reader.ReadBytes(16);
        var product = encoding.GetString(productBytes)
                              .TrimEnd('\0', ' ');

        return (serial, product);
    }

    /// <summary>
    /// 使用時間のデータをパースするメソッド
    /// </summary>
    /// <param name="data"></param>取得したデバイスデータ
    /// <returns>使用時間</returns>
    /// <exception cref="ArgumentException"></exception>指定したデータの長さが不一致
    private static TimeSpan ParseUsageTime(byte[] data)
    {
        const int expectedLength = 3;

        if (data.Length != expectedLength)
        {
            throw new ArgumentException(
                $"Usage time data must be exactly {expectedLength} bytes. Got {data.Length} bytes"
            );
        }

        using var memoryStream = new MemoryStream(data);
        using var reader = new BinaryReader(memoryStream);

        // BinaryReader reads little-endian, so the first two bytes are whole hours and the third
        // is minutes; e.g. 10 00 1E gives 16 hours 30 minutes.
        var hours = reader.ReadUInt16();
        var minutes = (uint)reader.ReadByte();

        const uint maxMinutes = 59;

        // Minutes above 59 are clamped, not carried into hours; a raw 75 becomes 59, so the result
        // is at most the hours plus 59 minutes.
        if (minutes > maxMinutes)
        {
            minutes = maxMinutes;
        }

        return TimeSpan.FromHours(hours) + TimeSpan.FromMinutes(minutes);
    }

    /// <summary>
    /// ファームウェアバージョンのデータをパースするメソッド
    /// </summary>
    /// <param name="data"></param>取得したデバイスデータ
    /// <returns>ファームウェアバージョン</returns>
    /// <exception cref="ArgumentException"></exception>指定したデータの長さが不一致
    private static string ParseFirmwareVersion(byte[] data)
    {
        const int expectedLength = 2 + 16;

        if (data.Length != expectedLength)
        {
            throw new ArgumentException(
                $"Firmware version data must be exactly {expectedLength} bytes. Got {data.Length} bytes"
            );
        }

        var encoding = System.Text.Encoding.ASCII;

        using var memoryStream = new MemoryStream(data);
        using var reader = new BinaryReader(memoryStream);

        var deviceType = reader.ReadUInt16();

        // The version text is the 16 bytes after the two-byte kind field, in ASCII with trailing
        // NULs and spaces trimmed.
        var versionBytes = reader.ReadBytes(16);
        return encoding.GetString(versionBytes)
                       .TrimEnd('\0', ' ');
    }

    /// <summary>
    /// SDI ANC DID/SDID制御データをシリアライズするメソッド
    /// </summary>
    /// <param name="data"></param>SDI ANC DID/SDID制御データ
    /// <returns>シリアライズされたデータ</returns>
    private static byte[] SerializeSdiAncDidData(SdiAncDidData data)
    {
        // The 258 bytes are DID, SDID and a one-byte length, then room for 255 user data bytes,
        // the most that length byte can count; unused bytes stay zero.
        var buffer = new byte[258];

        buffer[0] = data.TargetDID;
        buffer[1] = data.TargetSDID;

        var userDataBytes = data.UserDataWords.GetBytes();

        // The length byte counts bytes of encoded user data, not commands. A payload over 255
        // bytes makes the Array.Copy below throw ArgumentException because it would overrun the
        // buffer.
        buffer[2] = (byte)userDataBytes.Length;

        Array.Copy(userDataBytes, 0, buffer, 3, userDataBytes.Length);

        return buffer;
    }

    /// <summary>
    /// SDI ANC DID/SDID制御データをパースするメソッド
    /// </summary>
    /// <param name="data"></param>SDI ANC DID/SDID制御データ
    /// <returns>SDI ANC DID/SDID制御取得</returns>
    /// <exception cref="ArgumentException"></exception>指定したデータの長さが不一致
    private static SdiAncDidData ParseSdiAncDidData(byte[] data)
    {
        const int expectedLength = 258;

        if (data.Length != expectedLength)
        {
            throw new ArgumentException(
                $"SDI ANC DID data must be exactly {expectedLength} bytes. Got {data.Length} bytes"
            );
        }

        using var memoryStream = new MemoryStream(data);
        using var reader = new BinaryReader(memoryStream);

        var targetDID = reader.ReadByte();
        var targetSDID = reader.ReadByte();

        // Counts the bytes of command entries that follow, matching what SerializeSdiAncDidData
        // writes; bytes past that count are padding and are ignored.
        var userDataWordLength = (int)reader.ReadByte();

        var commands = new List<Models.AncData.Command>();

        var currentPosition = memoryStream.Position;
        var endPosition = currentPosition + userDataWordLength;

        // Each entry is a code byte, an argument length byte, then that many argument bytes. E.g.
        // a count of 6 over 01 02 AA BB 03 00 yields command 01 with AA BB and command 03 with no
        // arguments. A count of 0 yields an empty list.
        while (memoryStream.Position < endPosition)
        {
            var code = reader.ReadByte();
            var argumentLength = reader.ReadByte();
            var arguments = reader.ReadBytes(argumentLength);

            var command = Models.AncData.Command.Parse(code, arguments);
            commands.Add(command);
        }

        var userDataWords = new Models.AncData.UserDataWords(commands);

        return new SdiAncDidData(targetDID, targetSDID, userDataWords);
    }

    /// <summary>
    /// SDI ANCデータ重畳機能有効/無効状態をパースするメソッド
    /// </summary>
    /// <param name="data"></param>SDI ANCデータ重畳機能有効/無効状態
    /// <returns>機能の有効/無効状態</returns>
    /// <exception cref="ArgumentException"></exception>指定したデータの長さが不一致
    private static bool ParseSdiAncDidEnable(byte[] data)
    {
        const int expectedLength = 1;

        if (data.Length != expectedLength)
        {
            throw new ArgumentException(
                $"SDI ANC DID enable data must be exactly {expectedLength} bytes. Got {data.Length} bytes"
            );
        }

        // Any nonzero byte reads as enabled, not only 1.
        return data[0] != 0;
    }

    private static SdiCurrentAncCheckData ParseSdiCurrentAncCheckData(byte[] data)
    {
        const int expectedLength = 18;

        if (data.Length != expectedLength)
        {
            throw new ArgumentException(
                $"SDI current ANC check data must be exactly {expectedLength} bytes. Got {data.Length} bytes"
            );
        }

        using var memoryStream = new MemoryStream(data);
        using var reader = new BinaryReader(memoryStream);

        var targetDID = reader.ReadByte();
        var targetSDID = reader.ReadByte();
        // The 16 bytes after DID and SDID are returned raw as DataCount, without interpretation.
        var dataCount = reader.ReadBytes(16);

        return new SdiCurrentAncCheckData(targetDID, targetSDID, dataCount);
    }

    private static bool ParseSdiInputEqualizer(byte[] data)
    {
        const int expectedLength = 1;

        if (data.Length != expectedLength)
        {
            throw new ArgumentException(
                $"SDI input equalizer data must be exactly {expectedLength} bytes. Got {data.Length} bytes"
            );
        }

        // As with the enable flag, any nonzero byte reads as on.
        return data[0] != 0;
    }
}
