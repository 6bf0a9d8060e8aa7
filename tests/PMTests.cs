using System.IO;
using PMManager;
using Xunit;

public class PMTests
{
    [Fact]
    public void StoredSecretIsReadBackWithTheSameKeyOnly()
    {
        TestEnvironment.WriteApplianceConfig("<gss><gssfolderpath>" + TestEnvironment.Folder("gss") + "</gssfolderpath></gss>");
        string error;
        Assert.True(PM.fnStore("alice@example.com", "s3cret", "user-key", "gp.txt", out error));

        string data;
        Assert.True(PM.fnGetData("alice@example.com", "user-key", "gp.txt", out data, out error));
        Assert.Equal("s3cret", data);
        Assert.NotEqual("s3cret", File.ReadAllText(Path.Combine(TestEnvironment.Folder("gss"), "pm", "alice@example.com", "gp.txt")));

        Assert.False(PM.fnGetData("alice@example.com", "user-key", "missing.txt", out data, out error));
        Assert.Equal("File not present!", error);
    }
}
