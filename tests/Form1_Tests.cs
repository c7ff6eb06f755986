/*
 * Drives the main window end to end in one NUnit test: it sets an environment variable and a saved
 * setting, opens the form, clicks Connect, polls the model label until it changes, then checks
 * that the saved boot path shows in its box.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Fastboot_Tools_Alpha.Properties;
using NUnit.Framework;

namespace Fastboot_Tools_Alpha.Tests
{
    /// <summary>
    /// The program started as a user starts it: the main window against the stand-in phone.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class Form1_Tests
    {
        [Test]
        public void window_shows_saved_paths_and_connects_the_phone()
        {
            // Each run gets a new random path under the temp folder; no directory is created here.
            Environment.SetEnvironmentVariable("PHONE_DIR", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // This is set before the form is built because the last assertion expects the box to
            // show this value.
            Settings.Default.boot_path = "/images/boot.img";
            using (Form1 form = new Form1())
            {
                form.Show();
                ((Button)form.Controls["connect_button"]).PerformClick();
                Control model_label = form.Controls["model_label"];
                // Waits at most 50 rounds of 100 ms, about five seconds, and stops early once the
                // label matches.
                for (int i = 0; i < 50 && model_label.Text != "Model: Standin One"; i++)
                {
                    // Pumps pending window messages so the label can update while this thread
                    // waits.
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                Assert.AreEqual("Model: Standin One", model_label.Text);
                Assert.AreEqual("/images/boot.img", form.Controls["boot_path_box"].Text);
                form.Close();
            }
        }
    }
}
