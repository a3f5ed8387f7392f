/*
 * Tests the updater end to end through Form1. They drive its buttons, its key handler and private
 * members reached by reflection, then check the labels it shows and the files written into a ROM
 * directory of their own. Before each test a new temporary directory is named in KSP100_ROM_DIR
 * and KSP100_MODE is set to "update"; the directory is deleted afterwards. Each form runs on its
 * own STA thread through OnUiThread, which rethrows any failure on the test thread. Tests that
 * change Form1's static flags or its MsgHeader bytes restore them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// What the updater does, run through Form1 against the stand-in in stubs/ (KSP100_MODE, KSP100_ROM_DIR).
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Binding flags that reach private members, static or instance; every reflection call in
        /// this class uses them.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        /// <summary>
        /// A new GUID for each test instance; xUnit creates one instance per test, so each test
        /// starts with its own empty directory.
        /// </summary>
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
                // The version is the four ASCII characters at offset 32 of the built-in image
                // Resources.romdata.
                Assert.Equal("KSP-100 Updater for Version " + Encoding.ASCII.GetString(Resources.romdata, 32, 4), Find(form, "label1").Text);
                Assert.False(Find(form, "FileSelectButton").Visible);
                Assert.True(Find(form, "StartButton").Enabled);
                Assert.Equal("ROM Writing... Done.   Update Completed.", Start(form));
                Assert.True(Find(form, "FinishButton").Visible);
            });
            // After Start, BIN.bin in the ROM directory must equal the built-in image byte for
            // byte.
            Assert.Equal(Resources.romdata, File.ReadAllBytes(Path.Combine(romDir, "BIN.bin")));
        }

        [Theory]
        [InlineData("update", "KSP100_UPDATE")]
        [InlineData("main", "KSP100_MAIN")]
        [InlineData("none", "UNKNOWN")]
        [InlineData("busy", "KSP100_UPDATE")]
        public void InitMidiAndVerCheckTellTheDeviceMode(string mode, string expected)
        {
            // Sets the mode for this case only; the constructor sets it back to "update" for the
            // next test instance.
            Environment.SetEnvironmentVariable("KSP100_MODE", mode);
            OnUiThread(() =>
            {
                // Closes the message that the output held by another program brings up.
                using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true })
                using (Form1 form = new Form1())
                {
                    // The timer ticks on this same UI thread every 100 ms and closes the first
                    // open form that is not a Form1.
                    closer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().FirstOrDefault(open => !(open is Form1))?.Close();
                    form.InitMidi();
                    // VerCheck is private; it is called with the argument 100, and the ToString of
                    // its result is compared with the expected name.
                    object id = typeof(Form1).GetMethod("VerCheck", Private).Invoke(form, new object[] { 100 });
                    // The ports are closed before the assertion, so a mismatch still leaves them
                    // closed.
                    form.CloseMidi();
                    Assert.Equal(expected, id.ToString());
                }
            });
        }

        [Fact]
        public void CtrlDShowsTheImageTypesAndEachSendsItsTag()
        {
            // The contents are saved and later copied back into the same array, so changes made
            // during the loop do not reach later tests.
            byte[] header = (byte[])typeof(Form1).GetField("MsgHeader", Private).GetValue(null);
            byte[] saved = (byte[])header.Clone();
            try
            {
                // Each entry has the form "radio button name:file prefix": BootButton must lead to
                // BOOT.bin and UpdButton to PRM.bin.
                foreach (string type in new[] { "BootButton:BOOT", "UpdButton:PRM" })
                {
                    WithForm(form =>
                    {
                        Control box = Find(form, "TypeGroupBox");
                        Assert.False(box.Visible);
                        // Form.OnKeyDown is protected, so it is invoked by reflection to deliver
                        // Ctrl+D to the form.
                        typeof(Form).GetMethod("OnKeyDown", Private).Invoke(form, new object[] { new KeyEventArgs(Keys.Control | Keys.D) });
                        Assert.True(box.Visible);
                        ((RadioButton)Find(form, type.Split(':')[0])).Checked = true;
                        Start(form);
                    });
                    Assert.Equal(Resources.romdata, File.ReadAllBytes(Path.Combine(romDir, type.Split(':')[1] + ".bin")));
                }
            }
            finally
            {
                saved.CopyTo(header, 0);
            }
        }

        [Fact]
        public void FinishClosesTheFormAndBothPorts()
        {
            WithForm(form =>
            {
                Button finish = (Button)Find(form, "FinishButton");
                finish.Visible = true;
                finish.PerformClick();
                Assert.True(form.IsDisposed);
                Assert.False(MIDIOut.IsOpen());
                // A result of 0 shows that the input port can be opened again after Finish; it is
                // closed again at once.
                Assert.Equal(0, MIDIIn.Open((sender, e) => { }));
                MIDIIn.Close();
            });
        }

        [Fact]
        public void ChinaSimTurnsTheMessagesChinese()
        {
            // The file is created in the current working directory; only its presence matters,
            // since its content is empty.
            File.WriteAllText("china.sim", "");
            try
            {
                WithForm(form => Assert.Equal("记录..... 结束", Start(form)));
            }
            finally
            {
                File.Delete("china.sim");
            }
        }

        [Fact]
        public void FileVariantSendsTheChosenFileAndPacksFourMiB()
        {
            string file = Path.Combine(romDir, "chosen.bin");
            byte[] image = new byte[1000];
            // Seed 1 makes the 1000 random bytes the same on every run.
            new Random(1).NextBytes(image);
            File.WriteAllBytes(file, image);
            // With IS_FILE_INCLUDED false the form offers file selection in place of the built-in
            // image.
            SetFlag("IS_FILE_INCLUDED", false);
            try
            {
                WithForm(form =>
                {
                    Assert.True(Find(form, "FileSelectButton").Visible);
                    Find(form, "FileNameLabel").Text = file;
                    Find(form, "StartButton").Enabled = true;
                    Assert.Equal("ROM Writing... Done.   Update Completed.", Start(form));
                    Assert.Equal(image, File.ReadAllBytes(Path.Combine(romDir, "BIN.bin")));

                    // A 4194304-byte (4 MiB) file is written next, and MakeDataPackets must return
                    // 4793491 for it.
                    File.WriteAllBytes(file, new byte[4194304]);
                    Assert.Equal(4793491, typeof(Form1).GetMethod("MakeDataPackets", Private).Invoke(form, null));
                });
            }
            finally
            {
                SetFlag("IS_FILE_INCLUDED", true);
            }
        }

        [Fact]
        public void ProductionVariantShowsItsTitle()
        {
            SetFlag("IS_FOR_PRODUCTION", true);
            try
            {
                WithForm(form =>
                {
                    Assert.StartsWith("01-AP-XN (KSP-100) Updater (", form.Text);
                    Assert.StartsWith("01-AP-XN (KSP-100) Updater for Version ", Find(form, "label1").Text);
                });
            }
            finally
            {
                SetFlag("IS_FOR_PRODUCTION", false);
            }
        }

        private static void SetFlag(string name, bool value)
        {
            typeof(Form1).GetField(name, Private).SetValue(null, value);
        }

        private static Control Find(Form form, string name)
        {
            // Searches child controls recursively and takes the first match; an unknown name makes
            // the [0] index throw IndexOutOfRangeException.
            return form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Clicks Start, which returns when the update has ended, and gives label5's text.
        /// </summary>
        private static string Start(Form form)
        {
            ((Button)Find(form, "StartButton")).PerformClick();
            // PerformClick runs the click handler on this thread before returning, so label5
            // already holds the final message.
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
                    // The form is closed even when the test throws, so no form outlives its test.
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
            // Windows Forms needs a single-threaded apartment, which the test runner's own thread
            // does not guarantee.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // ExceptionDispatchInfo keeps the original stack trace, so an assertion failure on
                // the UI thread reports where it happened.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
