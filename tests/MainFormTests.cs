/*
 * Opens the program's own form, clicks its buttons by caption and waits, pumping window messages,
 * for the text each run should leave in the output box or in the log file named by STUBS_LOG.
 * SetUp gives each test a fresh form and log path. TearDown disposes the form, deletes the log and
 * clears the environment variables the tests set, so one test's exit codes, card name or TEMP
 * never reach the next. Tests steer what the started programs report by setting environment
 * variables before clicking.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace Windows_Universal_Tools.Tests
{
    // Drives the program's own MainForm as a user does. The README's test command puts stubs/
    // first on PATH, so each button reaches the stand-in of the Windows program it starts.
    [TestFixture, RequiresSTA]
    public class MainFormTests
    {
        private MainForm form;
        private TextBox outputBox;
        /// <summary>
        /// Path of a new empty temp file for each test, read by WaitForLog and exported as
        /// STUBS_LOG.
        /// </summary>
        private string log;

        [SetUp]
        public void OpenForm()
        {
            log = Path.GetTempFileName();
            // This is set before the form is built, so every process the form starts inherits the
            // variable.
            Environment.SetEnvironmentVariable("STUBS_LOG", log);
            form = new MainForm();
            form.Show();
            // Single throws unless the form has exactly one top-level TextBox, so a layout change
            // fails here rather than as a timeout later.
            outputBox = form.Controls.OfType<TextBox>().Single();
        }

        [TearDown]
        public void CloseForm()
        {
            form.Dispose();
            File.Delete(log);
            // Setting a variable to null removes it. PATH is not in this list because the test
            // that changes it restores it itself.
            foreach (var name in new[] { "STUBS_LOG", "TEMP", "DISM_EXIT_CODE", "SFC_EXIT_CODE", "DXDIAG_CARD_NAME" })
                Environment.SetEnvironmentVariable(name, null);
        }

        private void Click(string text)
        {
            // Buttons are looked up by caption inside the form's single Panel, so a renamed or
            // duplicated caption makes Single throw. PerformClick raises Click synchronously on
            // the test thread.
            form.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        // Pumps the form's messages until the text shows up, for at most 20 seconds.
        private void WaitFor(Func<string> source, string text)
        {
            var deadline = DateTime.Now.AddSeconds(20);
            while (!source().Contains(text))
            {
                // On timeout the message quotes the source's current text, so a wrong summary is
                // visible in the failure.
                if (DateTime.Now > deadline) Assert.Fail($"No \"{text}\" in:\n{source()}");
                // DoEvents processes queued window messages so the form can keep updating while
                // this thread waits. The 20 ms sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private void WaitForBox(string text) => WaitFor(() => outputBox.Text, text);

        /// <summary>
        /// Rereads the whole log on every poll. The file exists from SetUp, so reading it does not
        /// throw.
        /// </summary>
        private void WaitForLog(string text) => WaitFor(() => File.ReadAllText(log), text);

        [Test]
        public void WindowsFix_RunsDismAndShowsTheRepairedSummary()
        {
            Click("Windows Fix");
            WaitForBox("✅ DISM: Systembillede blev repareret.");
            StringAssert.Contains("> DISM.exe /Online /Cleanup-Image /RestoreHealth", outputBox.Text);
            StringAssert.Contains("Deployment Image Servicing and Management tool (stand-in)", outputBox.Text);
            // The stand-in also prints an empty line, which is dropped, and a line on stderr.
            StringAssert.Contains("[ERROR] stand-in: no image was checked", outputBox.Text);
            // Every line except the last must be non-empty. The last is excluded because text
            // ending in a newline leaves an empty final entry in Lines.
            CollectionAssert.DoesNotContain(outputBox.Lines.Take(outputBox.Lines.Length - 1), "");
            // Each run lets go of its process and pipe handles by the time its summary shows.
            int handles = Directory.GetFiles("/proc/self/fd").Length;
            for (int i = 0; i < 5; i++)
            {
                // The box is cleared so that each WaitForBox can match only the summary of the run
                // it just started.
                outputBox.Clear();
                Click("Windows Fix");
                WaitForBox("✅ DISM");
            }
            // Five further runs must not leave more descriptors open than the baseline.
            Assert.LessOrEqual(Directory.GetFiles("/proc/self/fd").Length, handles, "handles left open");
        }

        [Test]
        public void HealthCheck_RunsSfcAndShowsTheNoProblemsSummary()
        {
            Click("Windows Helbreds Check");
            WaitForBox("✅ SFC fuldført: Ingen problemer fundet.");
            StringAssert.Contains("> sfc /scannow", outputBox.Text);
        }

        [Test]
        public void CheckForUpdate_AfterFirstUse_RunsWingetUpdateIntoTheBox()
        {
            string flagPath = Path.Combine(Application.StartupPath, "used.flag");
            // The flag is created only if absent and deleted only if this test made it, so an
            // existing flag beside the program survives.
            bool made = !File.Exists(flagPath);
            if (made) File.WriteAllText(flagPath, "used");
            try
            {
                Click("Check for Update");
                WaitForBox("winget stand-in ran: winget update");
                StringAssert.Contains("> winget update", outputBox.Text);
            }
            finally
            {
                if (made) File.Delete(flagPath);
            }
        }

        [Test]
        public void UpdateAll_RunsWingetUpdateAll()
        {
            Click("Update Alle");
            WaitForBox("winget stand-in ran: winget update --all");
            StringAssert.Contains("> winget update --all", outputBox.Text);
        }

        [Test]
        public void OpenTemp_StartsExplorerOnTheTempFolder()
        {
            // The test's base directory is used as TEMP because it is known to exist. The logged
            // explorer line must contain it.
            string temp = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("TEMP", temp);
            Click("Åbn TEMP-mappe");
            WaitForLog("explorer.exe " + temp);
        }

        [Test]
        public void DiskCleanup_StartsCleanmgr()
        {
            Click("Start Diskoprydning");
            WaitForLog("cleanmgr.exe");
        }

        [Test]
        public void CheckGpu_WithAnNvidiaCard_NamesTheCardAndTheNvidiaPage()
        {
            // The card name goes through the environment to the dxdiag run that the button starts.
            Environment.SetEnvironmentVariable("DXDIAG_CARD_NAME", "NVIDIA GeForce RTX 3080");
            Click("Tjek Grafikkort Driver");
            WaitForBox("🌐 Åbner driverside: https://www.nvidia.com/Download/index.aspx");
            StringAssert.Contains("✅ Fundet grafikkort: NVIDIA GeForce RTX 3080", outputBox.Text);
        }

        [Test]
        public void ExitCodes_EachGetTheirOwnSummary()
        {
            // This exit code is expected to produce the unclear-result summary.
            Environment.SetEnvironmentVariable("DISM_EXIT_CODE", "87");
            Click("Windows Fix");
            WaitForBox("⚠️ DISM: Uklart resultat, se output ovenfor.");
            var sfcSummaries = new[]
            {
                new[] { "1", "⚠️ SFC fuldført: Problemer fundet og rettet." },
                new[] { "2", "❗ SFC fuldført: Problemer fundet, men ikke alle blev løst." },
                new[] { "5", "❌ SFC mislykkedes med exit-kode 5." },
            };
            // The box is not cleared between these runs. This works only because no summary is a
            // substring of another, so each wait needs new text.
            foreach (var exit in sfcSummaries)
            {
                Environment.SetEnvironmentVariable("SFC_EXIT_CODE", exit[0]);
                Click("Windows Helbreds Check");
                WaitForBox(exit[1]);
            }
        }

        [Test]
        public void CheckGpu_PicksTheVendorPageOrASearch_AndSaysWhenNoCardIsNamed()
        {
            // The cases cover two name forms for one vendor, another vendor, an unrecognised card
            // whose name becomes a search URL with spaces encoded as %20, and an empty name that
            // should give the not-found message.
            var cards = new[]
            {
                new[] { "AMD FirePro W5100", "🌐 Åbner driverside: https://www.amd.com/en/support" },
                new[] { "Radeon RX 580", "🌐 Åbner driverside: https://www.amd.com/en/support" },
                new[] { "Intel(R) UHD Graphics 630", "🌐 Åbner driverside: https://www.intel.com/content/www/us/en/download-center/home.html" },
                new[] { "Matrox G200eR", "🌐 Åbner driverside: https://www.google.com/search?q=Matrox%20G200eR%20driver%20download" },
                new[] { "", "❌ Kunne ikke finde grafikkort i dxdiag-filen." },
            };
            foreach (var card in cards)
            {
                // Clearing is needed because two cards expect the same URL, which would otherwise
                // already be present in the box.
                outputBox.Clear();
                Environment.SetEnvironmentVariable("DXDIAG_CARD_NAME", card[0]);
                Click("Tjek Grafikkort Driver");
                WaitForBox(card[1]);
            }
        }

        [Test]
        public void OpenTemp_WithTempEmpty_FallsBackToTheSystemTempPath()
        {
            // An empty TEMP is expected to make the form fall back to Path.GetTempPath.
            Environment.SetEnvironmentVariable("TEMP", "");
            Click("Åbn TEMP-mappe");
            WaitForLog("explorer.exe " + Path.GetTempPath());
        }

        [Test]
        public void RunCommand_WhenTheToolIsNotFound_PrintsTheException()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH is narrowed to the temp folder so the tool cannot be found. The finally block
            // restores PATH even when the wait fails, because TearDown does not reset it.
            Environment.SetEnvironmentVariable("PATH", Path.GetTempPath());
            try
            {
                Click("Update Alle");
                WaitForBox("Exception: ");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
