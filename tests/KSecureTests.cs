/*
 * Checks round trips through SymmIOS and Symm. A wrong key or bad input must return false rather
 * than throw, and must reset the output. SymmIOS must be deterministic, and its output must use
 * only the Base64 alphabet.
 */
using KSecure;
using Xunit;

public class KSecureTests
{
    [Fact]
    public void SymmIOSRoundTripsDeterministicallyAndRefusesAWrongKey()
    {
        string cipher = SymmIOS.Encrypt("pässword <1>", "key one");
        // Equal input and key give equal ciphertext, which the exchange of encrypted values
        // between callers relies on.
        Assert.Equal(cipher, SymmIOS.Encrypt("pässword <1>", "key one"));
        Assert.Matches("^[A-Za-z0-9+/=]+$", cipher);

        string plain = "";
        Assert.True(SymmIOS.Decrypt(cipher, "key one", ref plain));
        Assert.Equal("pässword <1>", plain);

        Assert.False(SymmIOS.Decrypt(cipher, "key two", ref plain));
        // A failed decrypt clears the ref argument to an empty string rather than leaving the
        // earlier plain text.
        Assert.Equal("", plain);
        Assert.False(SymmIOS.Decrypt("not base64!", "key one", ref plain));

        byte[] bytes = null;
        // The byte overloads must keep zero and 255 values intact.
        Assert.True(SymmIOS.Decrypt(SymmIOS.Encrypt(new byte[] { 0, 1, 255 }, "k"), "k", ref bytes));
        Assert.Equal(new byte[] { 0, 1, 255 }, bytes);
    }

    [Fact]
    public void SymmRoundTripsAndRefusesAWrongPassword()
    {
        string cipher = Symm.Encrypt("private key", "password");
        string plain = "";
        Assert.True(Symm.Decrypt(cipher, "password", ref plain));
        Assert.Equal("private key", plain);
        Assert.False(Symm.Decrypt(cipher, "Password", ref plain));
        Assert.Equal("", plain);

        // The overload with explicit password, salt, algorithm and sizes returns the plain text
        // directly instead of through a ref argument.
        string fixedForm = Symm.Encrypt("secret", Constants.PASS, Constants.SALT, Constants.ALGO, 2, Constants.OTHER, 256);
        Assert.Equal("secret", Symm.Decrypt(fixedForm, Constants.PASS, Constants.SALT, Constants.ALGO, 2, Constants.OTHER, 256));
        // Two calls in a row must return the same dynamic password.
        Assert.Equal(Symm.fnGetDynamicPassword(), Symm.fnGetDynamicPassword());
    }
}
