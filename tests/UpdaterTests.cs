using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EP411_Updater;
using KSP100_Updater.Properties;
using Xunit;

// MIDIIn, MIDIOut and Form1's protocol fields are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KSP100_Updater.Tests
{
    /// <summary>
    /// The jobs of the updater, run through Form1 against the stand-in in stubs/ (KSP100_MODE, KSP100_ROM_DIR).
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        private readonly string romDir = Path.Combine(Path.GetTempPath(), "ksp100-" + Guid.NewGuid());

        public UpdaterTests()
        {
            Directory.CreateDirectory(romDir);
            Environment.SetEnvironmentVariable("KSP100_ROM_DIR", romDir);
            Environment.SetEnvironmentVariable("KSP100_MODE", "update");
        }

        public void Dispose()
        {
            Directory.Delete(romDir, true);
        }

        [Fact]
        public void StartSendsTheBuiltInImageToTheDevice()
        {
            WithForm(form =>
            {
                Assert.Equal("KSP-100 Updater", form.Text);
                Assert.Equal("KSP-100 Updater for Version " + Encoding.ASCII.GetString(Resources.romdata, 32, 4), Find(form, "label1").Text);
                Assert.False(Find(form, "FileSelectButton").Visible);
                Assert.True(Find(form, "StartButton").Enabled);
                Assert.Equal("ROM Writing... Done.   Update Completed.", Start(form));
                Assert.True(Find(form, "FinishButton").Visible);
            });
            Assert.Equal(Resources.romdata, File.ReadAllBytes(Path.Combine(romDir, "BIN.bin")));
        }

        private static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Clicks Start, which returns when the update has ended, and gives label5's text.
        /// </summary>
        private static string Start(Form form)
        {
            ((Button)Find(form, "StartButton")).PerformClick();
            return Find(form, "label5").Text;
        }

        /// <summary>
        /// Shows a new Form1 as Program.Main does (its Load finds the device), runs the test, then closes it.
        /// </summary>
        private static void WithForm(Action<Form1> test)
        {
            OnUiThread(() =>
            {
                Form1 form = new Form1();
                try
                {
                    form.Show();
                    test(form);
                }
                finally
                {
                    form.Close();
                }
            });
        }

        private static void OnUiThread(Action action)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
