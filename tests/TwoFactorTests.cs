/*
 * Runs the two-factor functions end to end, each test in a freshly emptied folder. One test pairs
 * an authenticator-app device by shared secret, checks its status, listing and PIN checks, then
 * removes it. The other pairs a mobile number through an SMS one-time PIN and then checks the PIN
 * sent for login. SMS PINs are read back from the sms outbox after each send call.
 */
using System.IO;
using System.Text.RegularExpressions;
using Google.Authenticator;
using KHelperFunctions;
using Xunit;

public class TwoFactorTests
{
    /// <summary>
    /// Takes the six digits after "is " in the body of the newest sms message containing the
    /// marker; the value is empty when no match is found.
    /// </summary>
    static string SmsPin(string marker)
    {
        return Regex.Match((string)TestEnvironment.Delivered("sms", marker).Element("body"), "is (\\d{6})").Groups[1].Value;
    }

    [Fact]
    public void AppDeviceIsPairedValidatedListedAndRemoved()
    {
        string folder = TestEnvironment.NewFolder("tfa-app");
        string secret = TwoFactorFunctions.GenerateKey(), error;
        Assert.Equal("False", TwoFactorFunctions.fnCheckIfTheLoginIDHas2FAEnabled(folder, "ann@corp.com")[0]);
        // With no device paired yet, validation passes even for "000000".
        Assert.True(TwoFactorFunctions.fnValidDateOTP(folder, "000000", "ann@corp.com", out error));

        Assert.True(TwoFactorFunctions.fnPairDevice(folder, "ann@corp.com", "dev-1", "Ann's phone", secret, "Quatefen", out error));
        Assert.Equal("True", TwoFactorFunctions.fnCheckIfTheLoginIDHas2FAEnabled(folder, "ann@corp.com")[0]);
        Assert.True(TwoFactorFunctions.fnCheckIfTheDeviceIsPaired(folder, "ann@corp.com", "dev-1", out error));
        Assert.Equal("Ann's phone", Assert.Single(TwoFactorFunctions.fnGetDevicesRegisteredForTwoFA(folder, "ann@corp.com", out error)).deviceName);

        // Computes the PIN an authenticator app would show now for the same secret the device was
        // paired with.
        string pin = new TwoFactorAuthenticator().GetCurrentPIN(secret);
        Assert.True(TwoFactorFunctions.fnValidDateOTP(folder, pin, "ann@corp.com", out error));
        // Picks a wrong PIN that cannot equal the real one: "654321" when the real PIN is
        // "123456", otherwise "123456".
        Assert.False(TwoFactorFunctions.fnValidDateOTP(folder, pin == "123456" ? "654321" : "123456", "ann@corp.com", out error));

        Assert.True(TwoFactorFunctions.fnRemoveDevicefor2FA(folder, "ann@corp.com", "dev-1", out error));
        Assert.False(TwoFactorFunctions.fnCheckIfTheDeviceIsPaired(folder, "ann@corp.com", "dev-1", out error));
    }

    [Fact]
    public void SmsPairingOtpIsSentValidatedAndLoginOtpSent()
    {
        string folder = TestEnvironment.NewFolder("tfa-sms"), error, secret;
        Assert.True(TwoFactorFunctions.fnSendOTPfor2FAPairing(folder, "bob@corp.com", "+447700900123", out error));
        string pin = SmsPin("device pairing");
        Assert.False(TwoFactorFunctions.fnValidateOTPfor2FAPairing(folder, "bob@corp.com", pin == "123456" ? "654321" : "123456", out error, out secret));
        Assert.True(TwoFactorFunctions.fnValidateOTPfor2FAPairing(folder, "bob@corp.com", pin, out error, out secret));

        // The phone number serves as both device id and name, paired with the secret returned by
        // the OTP check.
        Assert.True(TwoFactorFunctions.fnPairDevice(folder, "bob@corp.com", "+447700900123", "+447700900123", secret, "Quatefen", out error, "SMS"));
        Assert.True(TwoFactorFunctions.fnCheckIfTheMobileIsAlreadyPaired(folder, "bob@corp.com", "+447700900123"));
        Assert.Equal("True", TwoFactorFunctions.fnCheckIfTheLoginIDHas2FAEnabled(folder, "bob@corp.com")[1]);

        Assert.True(TwoFactorFunctions.fnSendOTPforAuthenticationWhileLogin(folder, "bob@corp.com", out error));
        var sms = TestEnvironment.Delivered("sms", "Manager Login");
        // The delivered message lists the number without its leading plus sign.
        Assert.Equal("447700900123", (string)sms.Element("to"));
        Assert.True(TwoFactorFunctions.fnValidDateOTP(folder, SmsPin("Manager Login"), "bob@corp.com", out error));
    }
}
