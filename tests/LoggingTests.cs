/*
 * Checks two logging paths. KHelper exceptions go as a formatted line to the log file under the
 * test root, and SysLogger entries go over UDP to the syslog server named in the appliance
 * configuration.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using KHelperFunctions;
using Xunit;

public class LoggingTests
{
    [Fact]
    public void HelperLogsGoToTheLogFileAndSyslogEntriesToTheSyslogServer()
    {
        Directory.CreateDirectory(TestEnvironment.Root);
        KHelper.fnCaptureExceptionToLogs("Module", "Application", "fnMethod", new IOException("disk full"));
        // The expected line is severity, module, application in brackets, method, then the
        // exception type and message.
        Assert.Contains("Error  Module [Application] fnMethod: System.IO.IOException: disk full", File.ReadAllText("/tmp/backend-tests/backend.log"));

        using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
            // Points syslog at the local UDP listener, whose port the system chose.
            TestEnvironment.WriteApplianceConfig("<syslog><syslogserver>127.0.0.1</syslogserver><syslogserverport>" + port + "</syslogserverport></syslog>");
            string url, token;
            // The appliance configuration is read through this call before logging, and the syslog
            // target written above must be in effect afterwards.
            PMManager.PM.fnReadOktaConfiguration(out url, out token);

            // If nothing arrives within five seconds, Receive throws and the test fails.
            listener.Client.ReceiveTimeout = 5000;
            SysLogger.fnLog("syslog line", (int)KSysLogSeverity.Warning);
            IPEndPoint from = null;
            string received = Encoding.UTF8.GetString(listener.Receive(ref from));
            // The datagram must carry the severity tag before the message text.
            Assert.Contains("WARN syslog line", received);
            Assert.Contains("Quatefen", received);
        }
    }
}
