/*
 * Builds one Windows Forms window: a left button panel starts Windows maintenance tools, and a
 * right text box collects their output. Console tools (DISM, sfc, winget) go through RunCommand.
 * It streams their stdout and stderr lines into the text box from background threads via Invoke.
 * For DISM and sfc it then adds a verdict based on the exit code. Other buttons start elevated
 * programs directly, run dxdiag to choose a driver download page, or open the TEMP folder. A flag
 * file next to the executable records that the elevated winget update was launched, so later
 * clicks run it through RunCommand instead.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.IO;
using System.Linq;

namespace Windows_Universal_Tools
{
    public class MainForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Shared output sink for every tool. Code running off the UI thread must reach it through
        /// Invoke.
        /// </summary>
        private TextBox outputBox;

        public MainForm()
        {
            // Must run first because it sets ClientSize to 800x450, which the panel and text box
            // sizes below are computed from.
            InitializeComponent();

            // Venstre knap panel
            var leftPanel = new Panel()
            {
                Left = 0,
                Top = 0,
                Width = 200,
                Height = ClientSize.Height,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left,
                BackColor = Color.LightGray
            };
            Controls.Add(leftPanel);

            // Knapper
            Button btnFix = new Button { Text = "Windows Fix", Left = 10, Top = 10, Width = 180 };
            Button btnHealth = new Button { Text = "Windows Helbreds Check", Left = 10, Top = 40, Width = 180 };
            Button btnCheckUpdate = new Button { Text = "Check for Update", Left = 10, Top = 70, Width = 180 };
            Button btnUpdateAll = new Button { Text = "Update Alle", Left = 10, Top = 100, Width = 180 };
            Button btnOpenTemp = new Button { Text = "Åbn TEMP-mappe", Left = 10, Top = 130, Width = 180 };
            Button btnCleanupApp = new Button { Text = "Start Diskoprydning", Left = 10, Top = 160, Width = 180 };
            Button btnCheckGPU = new Button { Text = "Tjek Grafikkort Driver", Left = 10, Top = 190, Width = 180 };

            // Each button has an explicit Top 30 pixels apart, so the order they are added in does
            // not affect layout.
            leftPanel.Controls.Add(btnCheckGPU);
            leftPanel.Controls.Add(btnFix);
            leftPanel.Controls.Add(btnHealth);
            leftPanel.Controls.Add(btnCheckUpdate);
            leftPanel.Controls.Add(btnUpdateAll);
            leftPanel.Controls.Add(btnOpenTemp);
            leftPanel.Controls.Add(btnCleanupApp);

            // Output box
            outputBox = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                Left = leftPanel.Right + 10,
                Top = 10,
                Width = ClientSize.Width - leftPanel.Width - 20,
                Height = ClientSize.Height - 20,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            // With the 800x450 client area the box starts at Left 210, Width 800-200-20 = 580,
            // Height 450-20 = 430. Its four anchors let it stretch when the form is enlarged to
            // 1000x500 below.
            Controls.Add(outputBox);

            btnFix.Click += (s, e) => RunCommand("DISM.exe", "/Online /Cleanup-Image /RestoreHealth");
            btnHealth.Click += (s, e) => RunCommand("sfc", "/scannow"); // Korrekt SFC-kald
            // Decides between an elevated first run and a normal captured run, based on the flag
            // file.
            btnCheckUpdate.Click += (s, e) => CheckWingetFirstTimeUse();
            btnUpdateAll.Click += (s, e) => RunCommand("winget", "update --all");
            btnCheckGPU.Click += (s, e) => CheckAndOpenGPUDriverSite();
            btnOpenTemp.Click += (s, e) => OpenTempFolder();
            btnCleanupApp.Click += (s, e) => OpenDiskCleanup();

            this.Text = "Windows Universal Tools";
            this.Width = 1000;
            this.Height = 500;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MainForm";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs on the UI thread up to the await. WaitForExit is pushed to the thread pool so the
        /// window stays responsive. Execution resumes on the UI thread afterwards, so the closing
        /// AppendText calls need no Invoke. Because the method is async void, callers cannot wait
        /// for it, and two clicks can run two processes at once.
        /// </summary>
        private async void RunCommand(string cmd, string args)
        {
            outputBox.AppendText($"> {cmd} {args}\r\n");

            var process = new Process();
            process.StartInfo.FileName = cmd;
            process.StartInfo.Arguments = args;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            process.OutputDataReceived += (s, e) =>
            {
                // A null Data marks the end of the stream, and blank lines are dropped as well, so
                // neither adds an empty row.
                if (!string.IsNullOrEmpty(e.Data))
                {
                    // The read events fire on a pool thread. Invoke marshals the append to the UI
                    // thread and blocks until it is done, which keeps lines in order.
                    outputBox.Invoke(new MethodInvoker(() =>
                    {
                        outputBox.AppendText(e.Data + "\r\n");
                    }));
                }
            };

            process.ErrorDataReceived += (s, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    outputBox.Invoke(new MethodInvoker(() =>
                    {
                        outputBox.AppendText("[ERROR] " + e.Data + "\r\n");
                    }));
                }
            };

            try
            {
                process.Start();
                // Asynchronous reading can only begin after Start, and must begin before waiting
                // so the redirected pipes are drained.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                await Task.Run(() => process.WaitForExit());

                // The match is a case-insensitive substring test on the file name. For example,
                // "DISM.exe" lowers to "dism.exe", which contains "dism".
                if (cmd.ToLower().Contains("dism"))
                {
                    if (process.ExitCode == 0) outputBox.AppendText("✅ DISM: Systembillede blev repareret.\r\n");
                    else outputBox.AppendText("⚠️ DISM: Uklart resultat, se output ovenfor.\r\n");
                }

                if (cmd.ToLower().Contains("sfc"))
                {
                    // Exit code 0 means nothing found, 1 found and repaired, 2 found but not all
                    // repaired, and anything else is reported as a failure with its code.
                    if (process.ExitCode == 0) outputBox.AppendText("✅ SFC fuldført: Ingen problemer fundet.\r\n");
                    else if (process.ExitCode == 1) outputBox.AppendText("⚠️ SFC fuldført: Problemer fundet og rettet.\r\n");
                    else if (process.ExitCode == 2) outputBox.AppendText("❗ SFC fuldført: Problemer fundet, men ikke alle blev løst.\r\n");
                    else outputBox.AppendText($"❌ SFC mislykkedes med exit-kode {process.ExitCode}.\r\n");
                }
            }
            catch (Exception ex)
            {
                // For example, an executable that cannot be found makes Start throw, and only the
                // message is shown.
                outputBox.AppendText($"Exception: {ex.Message}\r\n");
            }
            finally
            {
                process.Dispose();
            }
        }

        /// <summary>
        /// On a first use, asks for confirmation and launches an elevated "winget update" in its
        /// own shell. Its output is not captured here.
        /// </summary>
        private void CheckWingetFirstTimeUse()
        {
            string flagPath = Path.Combine(Application.StartupPath, "used.flag");

            if (File.Exists(flagPath))
            {
                RunCommand("winget", "update");
                return;
            }

            var answer = MessageBox.Show(
                "Det ser ud til, at du ikke har brugt 'winget update' før.\nVil du køre det nu?",
                "Winget Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (answer != DialogResult.Yes)
            {
                MessageBox.Show("Det anbefales at køre 'winget update' mindst én gang før du bruger værktøjerne.",
                    "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                // Verb "runas" requires UseShellExecute true and asks for elevation. If the prompt
                // is declined, Start throws, the catch below reports it, and no flag is written.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c winget update",
                    Verb = "runas",
                    UseShellExecute = true,
                    CreateNoWindow = true
                });
                // The flag is written as soon as the process starts, not when winget finishes.
                File.WriteAllText(flagPath, "used");
                MessageBox.Show("Winget opdatering blev startet som administrator.",
                    "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Kunne ikke starte winget update som administrator:\n" + ex.Message,
                    "Fejl", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The whole body runs on a pool thread, so every write to the text box inside it goes
        /// through Invoke.
        /// </summary>
        private async void CheckAndOpenGPUDriverSite()
        {
            outputBox.AppendText("> Kører dxdiag for at finde grafikkort...\r\n");

            await Task.Run(() =>
            {
                try
                {
                    string reportPath = Path.Combine(Path.GetTempPath(), "dxdiag_gpu.txt");
                    // "/t" makes dxdiag write a text report to the given path. The quotes keep a
                    // temp path that contains spaces as one argument.
                    var dxdiag = Process.Start(new ProcessStartInfo("dxdiag.exe", $"/t \"{reportPath}\"")
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false
                    });
                    dxdiag.WaitForExit();

                    if (!File.Exists(reportPath))
                    {
                        outputBox.Invoke(new MethodInvoker(() =>
                        {
                            outputBox.AppendText("❌ Kunne ikke generere dxdiag-fil.\r\n");
                        }));
                        return;
                    }

                    // Only the first "Card name" line is used, so on a machine with several
                    // adapters only the first listed one is looked up.
                    string cardLine = File.ReadAllLines(reportPath)
                        .FirstOrDefault(line => line.Trim().StartsWith("Card name", StringComparison.OrdinalIgnoreCase));

                    if (string.IsNullOrEmpty(cardLine))
                    {
                        outputBox.Invoke(new MethodInvoker(() =>
                        {
                            outputBox.AppendText("❌ Kunne ikke finde grafikkort i dxdiag-filen.\r\n");
                        }));
                        return;
                    }

                    // For example, "Card name: Foo Graphics 500" splits to " Foo Graphics 500",
                    // which is trimmed to "Foo Graphics 500".
                    string gpuName = cardLine.Split(':')[1].Trim();
                    outputBox.Invoke(new MethodInvoker(() =>
                    {
                        outputBox.AppendText($"✅ Fundet grafikkort: {gpuName}\r\n");
                    }));

                    // Vendor names are checked in order and the first substring match wins. Any
                    // other name falls back to a web search for the name plus "driver download",
                    // URL-escaped.
                    string gpuLower = gpuName.ToLower();
                    string url;
                    if (gpuLower.Contains("nvidia"))
                        url = "https://www.nvidia.com/Download/index.aspx";
                    else if (gpuLower.Contains("amd") || gpuLower.Contains("radeon"))
                        url = "https://www.amd.com/en/support";
                    else if (gpuLower.Contains("intel"))
                        url = "https://www.intel.com/content/www/us/en/download-center/home.html";
                    else
                        url = "https://www.google.com/search?q=" + Uri.EscapeDataString(gpuName + " driver download");

                    outputBox.Invoke(new MethodInvoker(() =>
                    {
                        outputBox.AppendText($"🌐 Åbner driverside: {url}\r\n");
                        // UseShellExecute true hands the URL to the default browser, which a plain
                        // Start on a URL cannot do.
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    }));
                }
                catch (Exception ex)
                {
                    outputBox.Invoke(new MethodInvoker(() =>
                    {
                        outputBox.AppendText($"❌ Fejl: {ex.Message}\r\n");
                    }));
                }
            });
        }

        private void OpenTempFolder()
        {
            try
            {
                // Prefers the TEMP variable and falls back to the system temp path when it is
                // unset or empty.
                string tempPath = Environment.GetEnvironmentVariable("TEMP");
                if (string.IsNullOrEmpty(tempPath)) tempPath = Path.GetTempPath();
                Process.Start("explorer.exe", tempPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fejl ved åbning af TEMP-mappe:\n" + ex.Message);
            }
        }

        private void OpenDiskCleanup()
        {
            try
            {
                // Starts Disk Cleanup through the shell with an elevation prompt. Declining the
                // prompt ends up in the message box below.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "cleanmgr.exe",
                    UseShellExecute = true,
                    Verb = "runas"
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fejl ved start af Diskoprydning:\n" + ex.Message);
            }
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Visual styles and text rendering must be set before the first window is created, so
            // they come before Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
