// Stand-in for the Google.Authenticator package (only the members 009 calls): a working TOTP
// (RFC 6238) over the UTF-8 bytes of the secret, 6 digits, 30-second steps, with ten steps of
// drift either way; the arithmetic is the Otp.NET package's.
using System.Text;
using OtpNet;

namespace Google.Authenticator
{
    public class TwoFactorAuthenticator
    {
        public string GetCurrentPIN(string strSecret)
        {
            return new Totp(Encoding.UTF8.GetBytes(strSecret)).ComputeTotp();
        }

        public bool ValidateTwoFactorPIN(string strSecret, string strPin)
        {
            long nStep;
            return new Totp(Encoding.UTF8.GetBytes(strSecret)).VerifyTotp(strPin, out nStep, new VerificationWindow(10, 10));
        }
    }
}
