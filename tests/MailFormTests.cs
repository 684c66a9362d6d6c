using System;
using System.Configuration;
using System.Diagnostics;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using niconicoSeigaGetter;
using Xunit;

namespace niconicoSeigaGetter.Tests
{
    public class MailFormTests
    {
        private const string Text = "2ページ目で保存が止まります";

        [Fact]
        public void SendsTheTextToTheConfiguredServerAndNothingWhenEmpty()
        {
            // Under Mono, System.Web (whose HttpUtility each save uses) puts in its own config system,
            // which under the test host reads nothing of the test's config file; the program's exe is
            // not affected. The client config system is put back for this test and for MailForm.
            Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { Activator.CreateInstance(client, true) });
            SmtpNetworkElement network = ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network;
            // Python's smtpd, on the server that the config file names, prints what it receives.
            ProcessStartInfo info = new ProcessStartInfo("python3", "-u -m smtpd -n -c DebuggingServer " + network.Host + ":" + network.Port);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            StringBuilder received = new StringBuilder();
            Process server = Process.Start(info);
            try
            {
                server.OutputDataReceived += (sender, e) =>
                {
                    lock (received)
                    {
                        received.AppendLine(e.Data);
                    }
                };
                server.BeginOutputReadLine();
                Ui.WaitFor(() => Listening(network.Host, network.Port), 10);

                Type messageBox = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
                bool stayedOpen = false;
                Ui.Run(form =>
                {
                    Ui.Answer(messageBox, box => box.Close(), box => box.Close());
                    Ui.Answer<MailForm>(dialog =>
                    {
                        Ui.Click(dialog, "buttonSend");
                        stayedOpen = dialog.Visible;
                        Ui.Find<TextBox>(dialog, "textBoxBody").Text = Text;
                        Ui.Click(dialog, "buttonSend");
                    });
                    Ui.Click(form, "buttonDemand");
                });
                Ui.WaitFor(() => received.ToString().Contains("END MESSAGE"), 10);

                Assert.True(stayedOpen);
                // The body arrives in base64, as one line for a short text.
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes(Text)), received.ToString());
                Assert.Single(Regex.Matches(received.ToString(), "MESSAGE FOLLOWS"));
            }
            finally
            {
                server.Kill();
            }
        }

        private static bool Listening(string host, int port)
        {
            try
            {
                new TcpClient(host, port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
