using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using JalraLia.WP.AdSDK;
using RSA;
using RSA.PaddingProviders;
using Xunit;

public class JalraLiaTests
{
    private static BigInteger Big(byte[] bytes) { return new BigInteger(bytes, true, true); }

    [Fact]
    public void IdMapIsXorCodedThenRsaEncryptedIn64ByteBlocks()
    {
        var request = new IMAdRequest();
        request.AddIDType(IMAdRequest.IMIDType.ID_LOGIN, "player-login");
        request.AddIDType(IMAdRequest.IMIDType.ID_SESSION, "session-4711");
        var map = new StringBuilder();
        int key;
        Helper.Build_UID_map(ref map, "ZGV2aWNlLWlk", "aid-42", request, out key);
        byte[] xor = Encoding.UTF8.GetBytes(key.ToString());
        var ids = Regex.Matches(map.ToString(), "(\\w+):\"([^\"]+)\"").Select(m => m.Groups[1].Value + "=" + Encoding.UTF8.GetString(
            Convert.FromBase64String(m.Groups[2].Value).Select((b, i) => (byte)(b ^ xor[i % xor.Length])).ToArray()));
        Assert.Equal(new[] { "LID=player-login", "SID=session-4711", "O1=ZGV2aWNlLWlk", "IX=aid-42" }, ids);
        Assert.Matches("^\\{.*\"\\}$", map.ToString());

        byte[] plain = Encoding.UTF8.GetBytes(map.ToString());
        Assert.Equal((plain.Length + 63) / 64 * 64, Convert.FromBase64String(Helper.Encrypt(map.ToString())).Length);

        using (var keys = System.Security.Cryptography.RSA.Create(512))
        {
            var priv = keys.ExportParameters(true);
            var crypto = new RSACrypto(512) { PaddingProvider = new NoPadding() };
            crypto.FromXmlString(keys.ToXmlString(false));
            for (int at = 0; at < plain.Length; at += 64)
            {
                byte[] block = plain.Skip(at).Take(64).ToArray(), cipher = crypto.Encrypt(block);
                Assert.Equal(64, cipher.Length);
                Assert.Equal(block, BigInteger.ModPow(Big(cipher), Big(priv.D), Big(priv.Modulus)).ToByteArray(true, true));
            }
        }
    }

    [Fact]
    public void LogLevelLetsThroughTheCategoriesAtOrAboveIt()
    {
        var log = new StringWriter();
        var listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            foreach (var level in new[] { LogLevels.IMLogLevelDebug, LogLevels.IMLogLevelMinimal, LogLevels.IMLogLevelError, LogLevels.IMLogLevelNone })
            {
                SDKUtility.LogLevel = level;
                SDKUtility.LogDebug("x");
                SDKUtility.LogInfo("x");
                SDKUtility.LogCritical("x");
                SDKUtility.LogError("x");
            }
        }
        finally
        {
            SDKUtility.LogLevel = LogLevels.IMLogLevelMinimal;
            Trace.Listeners.Remove(listener);
        }
        Assert.Equal("DEBUG INFO CRITICAL ERROR INFO CRITICAL ERROR ERROR",
            string.Join(" ", log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(' ')[5])));
    }
}
