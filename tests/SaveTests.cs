/*
 * Runs the app's save flow end to end against a local Python stub of the site, and checks the
 * folders, files, row states and log each search leaves behind. SiteStub is an xUnit class
 * fixture: it is built once for SaveTests, starts the stub, and points every WebRequest at it
 * through the default proxy. Each test sets the shared DataManager values first, then drives a
 * SearchForm through Ui, and checks the files on disk only after the form has closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using niconicoSeigaGetter;
using Xunit;

namespace niconicoSeigaGetter.Tests
{
    // Starts the site's stand-in (stubs/seiga_stub.py) and sends every request through it.
    public sealed class SiteStub : IDisposable
    {
        /// <summary>
        /// Goes four directories up from the test output folder and then into stubs; the script and
        /// the expected images are both read from here.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        private readonly Process process;

        public SiteStub()
        {
            // int.Parse below throws if SEIGA_STUB_PORT is set to something that is not a number.
            string port = Environment.GetEnvironmentVariable("SEIGA_STUB_PORT") ?? "18080";
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + Path.Combine(Folder, "seiga_stub.py") + "\" " + port);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            // The stand-in prints one line once it listens.
            process.StandardOutput.ReadLine();
            // Uses the stub as a proxy rather than as a host, so requests keep their site URLs and
            // the code under test needs no change.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", int.Parse(port));
        }

        public void Dispose()
        {
            // A stand-in that was already running on the port makes this one exit at once.
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
    }

    public class SaveTests : IClassFixture<SiteStub>
    {
        private const string Mail = "user@example.com";
        private const string Password = "seiga-pass";

        /// <summary>
        /// xUnit builds a new SaveTests for each test, so each test gets its own empty folder under
        /// the temp directory.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "seiga-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Reads the bytes the stub serves for an image id, so saved files can be compared byte for
        /// byte.
        /// </summary>
        private static byte[] StubImage(string id)
        {
            return File.ReadAllBytes(Path.Combine(SiteStub.Folder, "images", id + ".jpg"));
        }

        private static void StartAndWait(SearchForm form)
        {
            Ui.Click(form, "buttonStartSearch");
            // The start button is disabled while a run is in progress, so the run is over once it
            // is enabled again; the wait fails after 120 seconds.
            Ui.WaitFor(() => Ui.Find<Button>(form, "buttonStartSearch").Enabled, 120);
        }

        [Fact]
        public void SavesEachSearchIntoTheFolderChosenWithTheAccountAsked()
        {
            DataManager data = DataManager.GetInstance();
            // Empty account values make the app ask for them, which is what brings up the
            // AccountForm dialogs answered below.
            data.MailAddress = "";
            data.Password = "";
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "debug.log");
            // Deleting the log first means the later Contains check only sees entries from this
            // run.
            File.Delete(log);
            string mailShownAgain = null;
            SearchWordInfo[] rows = null;

            Ui.Run(form =>
            {
                // The answer is set up before the click because the folder dialog is modal and
                // blocks the click until it closes.
                Ui.Answer<StoringFolderForm>(dialog =>
                {
                    dialog.FolderPath = folder;
                    Ui.Click(dialog, "buttonOK");
                });
                Ui.Click(form, "buttonSelectFolder");
                Ui.Add(form, "青い 海", SearchType.Keyword);
                Ui.Add(form, "桜", SearchType.Tag);
                Ui.Add(form, "2000001", SearchType.IllustratorList);
                Ui.Add(form, "存在しない", SearchType.Keyword);
                // This illustrator's name holds a path separator.
                Ui.Add(form, "2000004", SearchType.IllustratorList);

                // The account dialog comes back until both values are filled.
                Ui.Answer<AccountForm>(
                    dialog =>
                    {
                        dialog.MailAddress = Mail;
                        Ui.Click(dialog, "buttonOK");
                    },
                    dialog =>
                    {
                        mailShownAgain = dialog.MailAddress;
                        dialog.Password = Password;
                        Ui.Click(dialog, "buttonOK");
                    });
                StartAndWait(form);
                rows = Ui.Rows(form).ToArray();
            });

            Assert.Equal(Mail, mailShownAgain);
            // The empty entry is the keyword search with no results, which gets no folder and
            // stays at progress 0; illustrator rows are expected to use id_name folders.
            string[] folders = { Path.Combine(folder, "青い 海"), Path.Combine(folder, "桜"), Path.Combine(folder, "2000001_山田"), "", Path.Combine(folder, "2000004_佐々木_ささき") };
            Assert.Equal(folders, rows.Select(row => row.FolderPath));
            Assert.Equal(new[] { 100, 100, 100, 0, 100 }, rows.Select(row => row.Progress));
            Assert.All(rows, row => Assert.Equal((int)SearchWordInfo.ProcessingState.Finished, row.State));
            Assert.StartsWith("[絵師:山田]", rows[2].Description);

            Assert.Equal(StubImage("1000001"), File.ReadAllBytes(Path.Combine(folders[0], "1000001.jpg")));
            Assert.Equal(StubImage("1000003"), File.ReadAllBytes(Path.Combine(folders[1], "1000003.jpg")));
            Assert.Equal(StubImage("1000001"), File.ReadAllBytes(Path.Combine(folders[2], "1000001.jpg")));
            Assert.Equal(StubImage("1000002"), File.ReadAllBytes(Path.Combine(folders[2], "1000002.jpg")));
            // Only the first three folders are counted, because the no-result row has no folder
            // and the 2000004 folder is checked only through its path.
            Assert.Equal(new[] { 1, 1, 2 }, folders.Take(3).Select(path => Directory.GetFiles(path).Length));
            Assert.False(Directory.Exists(Path.Combine(folder, "存在しない")));
            // The stand-in has no image for 1000004, so its save fails and is logged.
            Assert.Contains("保存失敗 2枚目 / 1ページ目 画像URL:http://seiga.nicovideo.jp/seiga/im1000004", File.ReadAllText(log));
        }

        [Fact]
        public void WrongPasswordSavesNothing()
        {
            DataManager data = DataManager.GetInstance();
            data.MailAddress = Mail;
            data.Password = "wrong";
            // Account and folder are preset here, so no dialog opens and Ui.Answer is not needed.
            data.FolderPath = folder;

            Ui.Run(form =>
            {
                Ui.Add(form, "桜", SearchType.Tag);
                StartAndWait(form);
            });

            Assert.False(Directory.Exists(Path.Combine(folder, "桜")));
        }

        [Fact]
        public void StopEndsTheRunAfterTheCurrentImageAndKeepsTheProcessingRow()
        {
            DataManager data = DataManager.GetInstance();
            data.MailAddress = Mail;
            data.Password = Password;
            data.FolderPath = folder;

            Ui.Run(form =>
            {
                Ui.Add(form, "2000001", SearchType.IllustratorList);
                SearchWordInfo row = Ui.Rows(form)[0];
                Ui.Click(form, "buttonStartSearch");
                // A non-empty Description shows that the run has reached this row, so the delete
                // below happens while the row is being processed.
                Ui.WaitFor(() => row.Description.Length > 0);

                Ui.Click(form, "buttonDeleteList");
                // The delete click leaves the row in the list, because the row is being processed.
                Assert.Single(Ui.Rows(form));

                Ui.Click(form, "buttonStopSearch");
                Ui.WaitFor(() => row.State == (int)SearchWordInfo.ProcessingState.Stopped);
                Assert.True(Ui.Find<Button>(form, "buttonStartSearch").Enabled);
            });

            // Exactly one file means the run stopped after the image it was saving, before the
            // illustrator's second image.
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "2000001_山田")));
        }
    }
}
