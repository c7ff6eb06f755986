/*
 * Drives each Fastboot_Tools job the way the window does, but calls its methods directly. Results
 * are checked through the object's status, output and flag fields and through files. Every test
 * gets a fresh random folder, exposed as PHONE_DIR, and writes files there to set the phone's mode
 * or battery. It then reads that folder to see what reached the phone; a sibling _pc folder holds
 * the PC-side files. Calls run in order on the test thread, so output is checked right after each
 * call. Polling is the exception: it changes fields in the background and is awaited with
 * wait_for.
 */
using System;
using System.IO;
using System.Threading;
using Fastboot_Tools_Alpha.Properties;
using NUnit.Framework;

namespace Fastboot_Tools_Alpha.Tests
{
    /// <summary>
    /// Each job of Fastboot_Tools, driven as the main window drives it, against the stand-in phone
    /// of stubs/device in a new folder.
    /// </summary>
    [TestFixture]
    public class Fastboot_Tools_Tests
    {
        /// <summary>
        /// Expected output is built with the platform line ending, which ends every line the
        /// assertions expect in p_output.
        /// </summary>
        static readonly string new_line = Environment.NewLine;
        /// <summary>
        /// This per-test folder holds the files the tests treat as the phone's state: mode,
        /// battery, su, busybox, apps, files, partitions and server.
        /// </summary>
        string phone;
        string pc;
        Fastboot_Tools tools;

        [SetUp]
        public void start()
        {
            // A random name keeps each test's folder apart, so files written by one test cannot
            // affect the next.
            phone = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // PC-side files live in a sibling folder, outside the phone folder.
            pc = phone + "_pc";
            Directory.CreateDirectory(phone);
            Directory.CreateDirectory(pc);
            // Program.Main creates this folder, but the tests never run Main. adb_push copies
            // files whose names have spaces into it, so the push tests need it.
            Directory.CreateDirectory("temp");
            // The variable is set at process level, so adb and fastboot processes started
            // afterwards inherit it.
            Environment.SetEnvironmentVariable("PHONE_DIR", phone);
            // A new object per test means its fields start fresh each time. Only the saved
            // settings are shared between tests.
            tools = new Fastboot_Tools();
            // Polling starts as in Form1_Load, before any connect.
            tools.initialize_background();
        }

        [TearDown]
        public void stop()
        {
            // NUnit runs teardown after every test, including a failing one, so each test's
            // polling and adb server are ended.
            tools.adb_terminate();
        }

        void connect(string mode)
        {
            // The mode is written before connecting so that device_connect finds the phone in that
            // mode. The value "none" means an unplugged phone, as the not-found test shows.
            File.WriteAllText(on_phone("mode"), mode);
            tools.device_connect();
        }

        string on_phone(string path)
        {
            return Path.Combine(phone, path);
        }

        string pc_file(string name, string text)
        {
            File.WriteAllText(Path.Combine(pc, name), text);
            return Path.Combine(pc, name);
        }

        static bool wait_for(Func<bool> condition)
        {
            // Checks up to 50 times, 100 ms apart, about 5 seconds in all. The last check is
            // returned, so a condition that never becomes true fails the assert instead of
            // hanging.
            for (int i = 0; i < 50 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// In normal and recovery mode, adb commands are on and fastboot is off. Bootloader mode is
        /// the reverse, and there the model is empty. Phone info is on only in normal mode, and in
        /// every case connect turns itself off.
        /// </summary>
        [TestCase("normal", "ONLINE", true, false, "Standin One")]
        [TestCase("recovery", "RECOVERY", true, false, "Standin One")]
        [TestCase("bootloader", "FASTBOOT", false, true, "")]
        public void connect_enables_the_commands_of_each_mode(string mode, string device_mode, bool adb, bool fastboot, string model)
        {
            connect(mode);
            Assert.AreEqual("Device connected.", tools.p_status);
            Assert.AreEqual(device_mode, tools.p_device_mode);
            Assert.AreEqual(model, tools.p_model);
            Assert.AreEqual(adb, tools.p_adb_enabled);
            Assert.AreEqual(fastboot, tools.p_fastboot_enabled);
            Assert.AreEqual(mode == "normal", tools.p_phone_info_button_enabled);
            Assert.IsFalse(tools.p_connect_button_enabled);
        }

        [Test]
        public void connect_without_a_phone_says_device_not_found()
        {
            // With no phone, connect prints the not-found line and stays available for another
            // try.
            connect("none");
            StringAssert.EndsWith("Device not found." + new_line, tools.p_output);
            Assert.AreEqual("Device not connected.", tools.p_status);
            Assert.IsTrue(tools.p_connect_button_enabled);
        }

        [Test]
        public void disconnect_turns_the_commands_off()
        {
            connect("normal");
            // After disconnect the adb commands and the disconnect button go off, and connect is
            // available again.
            tools.device_disconnect();
            Assert.AreEqual("Device not connected.", tools.p_status);
            Assert.IsFalse(tools.p_adb_enabled);
            Assert.IsFalse(tools.p_disconnect_button_enabled);
            Assert.IsTrue(tools.p_connect_button_enabled);
        }

        [TestCase("normal")]
        [TestCase("bootloader")]
        public void poll_shows_the_battery_and_notices_an_unplugged_phone(string mode)
        {
            connect(mode);
            // The battery is checked only in normal mode. Rewriting the battery file to 60 must
            // show up as 60% within the wait, so polling reads the level again rather than keeping
            // the first value.
            if (mode == "normal")
            {
                Assert.IsTrue(wait_for(() => tools.p_battery_level == "85%"));
                File.WriteAllText(on_phone("battery"), "  level: 60\n");
                Assert.IsTrue(wait_for(() => tools.p_battery_level == "60%"));
            }
            // Switching the mode file to none while polling runs must be noticed without any call
            // from the test. Status, output and the connect button change on their own.
            File.WriteAllText(on_phone("mode"), "none");
            Assert.IsTrue(wait_for(() => tools.p_status == "Device not connected."));
            StringAssert.EndsWith("Device disconnected." + new_line, tools.p_output);
            Assert.IsTrue(tools.p_connect_button_enabled);
        }

        [TestCase(true)]
        [TestCase(false)]
        public void phone_info_lists_the_phone(bool rooted)
        {
            connect("normal");
            // Deleting the su and busybox files makes the phone report no root and no BusyBox,
            // with empty version lines.
            if (!rooted)
            {
                File.Delete(on_phone("su"));
                File.Delete(on_phone("busybox"));
            }
            tools.device_info();
            // The whole block is checked as the end of the output. It closes with one blank line,
            // hence two line endings after the BusyBox version.
            StringAssert.EndsWith("Device model: Standin One" + new_line + "Device mode: ONLINE" + new_line
                + "Battery level: 85%" + new_line + "Battery votalge: 4.123v" + new_line
                + "Android version: 4.0.4" + new_line + "Rom name: standin, StandinROM-1.0" + new_line
                + (rooted ? "Rooted: Yes." + new_line + "SU version: 1.0:standin-su" + new_line
                    + "Busybox installed: Yes." + new_line + "Busybox version: 1.36.1"
                    : "Rooted: No." + new_line + "SU version: " + new_line
                    + "Busybox installed: No." + new_line + "Busybox version: ")
                + new_line + new_line, tools.p_output);
        }

        [Test]
        public void credits_are_shown()
        {
            tools.show_credits();
            // Credits need no phone, and only the heading text is checked.
            StringAssert.Contains("Credits and thanks to all who've helped me: ", tools.p_output);
        }

        [Test]
        public void reset_empties_every_path()
        {
            // All nine path fields are first set to the same non-empty value, so the reset has
            // something to clear.
            tools.ps_install_path = tools.ps_push_path = tools.ps_push_path_2 = tools.ps_pull_path = tools.ps_pull_path_2
                = tools.ps_boot_path = tools.ps_system_path = tools.ps_recovery_path = tools.ps_userdata_path = "x";
            tools.reset_all_paths();
            // The concatenation is empty only if every field is empty or null, so one assert
            // checks all nine.
            Assert.AreEqual("", tools.ps_install_path + tools.ps_push_path + tools.ps_push_path_2 + tools.ps_pull_path
                + tools.ps_pull_path_2 + tools.ps_boot_path + tools.ps_system_path + tools.ps_recovery_path + tools.ps_userdata_path);
            StringAssert.EndsWith("All paths have been reseted." + new_line, tools.p_output);
        }

        [Test]
        public void saved_paths_are_loaded_at_the_next_start()
        {
            // The paths sit under this test's new PC folder, so each run saves different values. A
            // value left from an earlier run therefore cannot pass the check.
            string saved = pc + "/";
            tools.ps_install_path = saved + "app.apk";
            tools.ps_push_path_2 = saved + "file.txt";
            tools.ps_pull_path_2 = saved + "pulled";
            tools.ps_boot_path = saved + "boot.img";
            tools.ps_system_path = saved + "system.img";
            tools.ps_recovery_path = saved + "recovery.img";
            tools.ps_userdata_path = saved + "userdata.img";
            tools.save_default_install();
            tools.save_default_push();
            tools.save_default_pull();
            tools.save_default_boot();
            tools.save_default_system();
            tools.save_default_recovery();
            tools.save_default_userdata();
            // Reload drops the in-memory settings and rereads the saved ones, so the second object
            // can load only what was actually saved.
            Settings.Default.Reload();
            // A second object plays the part of the next program start and loads without
            // initialize_background.
            Fastboot_Tools next_start = new Fastboot_Tools();
            next_start.load_default_settings();
            Assert.AreEqual(new string[] { saved + "app.apk", saved + "file.txt", saved + "pulled", saved + "boot.img",
                    saved + "system.img", saved + "recovery.img", saved + "userdata.img" },
                new string[] { next_start.ps_install_path, next_start.ps_push_path_2, next_start.ps_pull_path_2,
                    next_start.ps_boot_path, next_start.ps_system_path, next_start.ps_recovery_path, next_start.ps_userdata_path });
            // The saves run in the listed order, so only the last message is checked.
            StringAssert.EndsWith("Default userdata path saved." + new_line, tools.p_output);
        }

        [Test]
        public void actions_ask_for_missing_paths()
        {
            // With no phone and no paths, each action prints a request for its path, and the lines
            // appear in call order.
            tools.adb_install();
            tools.adb_push();
            tools.adb_file_pull();
            tools.fastboot_flash_boot();
            tools.fastboot_flash_system();
            tools.fastboot_flash_recovery();
            tools.fastboot_flash_userdata();
            StringAssert.EndsWith("Please specify installation path for application before installing." + new_line
                + "Please specify both paths before pushing a file." + new_line
                + "Please specify both paths before pulling a file." + new_line
                + "Please specify boot path before flashing." + new_line
                + "Please specify system path before flashing." + new_line
                + "Please specify recovery path before flashing." + new_line
                + "Please specify userdata path before flashing." + new_line, tools.p_output);
        }

        [Test]
        public void install_puts_an_app_on_the_phone()
        {
            connect("normal");
            // A name with a space checks that the path reaches the phone whole; the file must
            // appear in the phone folder's apps directory.
            tools.ps_install_path = pc_file("app one.apk", "apk");
            tools.p_install_file_names = new string[] { "app one.apk" };
            tools.adb_install();
            StringAssert.EndsWith("Installing application app one.apk... successful." + new_line, tools.p_output);
            FileAssert.Exists(on_phone("apps/app one.apk"));
            // adb commands are back on once the install returns.
            Assert.IsTrue(tools.p_adb_enabled);
        }

        [Test]
        public void install_of_several_files_tells_each_result_and_keeps_save_off()
        {
            connect("normal");
            // A text file among the apps fails to install while the apk succeeds, and each gets
            // its own result line in order.
            tools.p_multiple_install_paths = new string[] { pc_file("one.apk", "apk"), pc_file("notes.txt", "text") };
            tools.p_install_file_names = new string[] { "one.apk", "notes.txt" };
            tools.p_number_of_applications = 2;
            tools.ps_install_path = tools.p_multiple_install_paths[0];
            // The fields are set as browse_install_button_Click sets them for two chosen files.
            tools.p_save_install_button_enabled = false;
            tools.adb_install();
            StringAssert.EndsWith("Installing application one.apk... successful." + new_line
                + "Installing application notes.txt... failed." + new_line, tools.p_output);
            FileAssert.Exists(on_phone("apps/one.apk"));
            // After the task, install save stays off because several files were chosen, while
            // other save buttons such as push come back on.
            Assert.IsFalse(tools.p_save_install_button_enabled);
            Assert.IsTrue(tools.p_save_push_button_enabled);
        }

        [Test]
        public void push_copies_a_file_whose_name_has_spaces_twice()
        {
            connect("normal");
            string chosen = pc_file("my notes.txt", "notes");
            tools.ps_push_path_2 = chosen;
            tools.p_push_file_names = new string[] { "my notes.txt" };
            // The destination is a phone folder ending in a slash, and the PC path keeps its
            // space.
            tools.ps_push_path = "/sdcard/Download/";
            // The push runs twice, and the second push of the same spaced name must also succeed.
            tools.adb_push();
            tools.adb_push();
            StringAssert.EndsWith("Pushing file my notes.txt to /sdcard/Download/... successful." + new_line
                + "Pushing file my notes.txt to /sdcard/Download/... successful." + new_line, tools.p_output);
            // The phone copy is named without the space, mynotes.txt, while ps_push_path_2 must
            // still hold the path that was chosen.
            Assert.AreEqual("notes", File.ReadAllText(on_phone("files/sdcard/Download/mynotes.txt")));
            Assert.AreEqual(chosen, tools.ps_push_path_2);
        }

        [Test]
        public void push_of_several_files_tells_each_result_twice()
        {
            connect("normal");
            // One real file with a space and one path that does not exist give one success and one
            // failure.
            tools.p_multiple_push_paths = new string[] { pc_file("a b.txt", "a"), Path.Combine(pc, "missing.txt") };
            tools.p_push_file_names = new string[] { "a b.txt", "missing.txt" };
            tools.p_number_of_files = 2;
            tools.ps_push_path_2 = tools.p_multiple_push_paths[0];
            tools.ps_push_path = "/sdcard/";
            tools.adb_push();
            tools.adb_push();
            string results = "Pushing file a b.txt to /sdcard/... successful." + new_line
                + "Pushing file missing.txt to /sdcard/... failed." + new_line;
            // Two pushes give the pair of result lines twice, in the same order.
            StringAssert.EndsWith(results + results, tools.p_output);
            Assert.AreEqual("a", File.ReadAllText(on_phone("files/sdcard/ab.txt")));
            // The path array itself keeps the spaced name after both pushes.
            Assert.AreEqual(Path.Combine(pc, "a b.txt"), tools.p_multiple_push_paths[0]);
        }

        [TestCase("notes.txt", "successful.")]
        [TestCase("missing.txt", "failed.")]
        public void pull_copies_a_phone_file_to_a_pc_folder(string name, string result)
        {
            connect("normal");
            // notes.txt exists on the phone in both cases. Asking for missing.txt must print
            // failed and leave no file in the PC folder.
            File.WriteAllText(on_phone("files/sdcard/notes.txt"), "notes");
            tools.ps_pull_path = "/sdcard/" + name;
            tools.ps_pull_path_2 = pc;
            tools.p_pull_file_name = name;
            tools.adb_file_pull();
            StringAssert.EndsWith("Pulling file or directory " + name + " from /sdcard/" + name + "... " + result + new_line, tools.p_output);
            Assert.AreEqual(result == "successful.", File.Exists(Path.Combine(pc, name)));
        }

        [TestCase("recovery", "Reboot normally.", "normal")]
        [TestCase("normal", "Reboot into recovery.", "recovery")]
        [TestCase("normal", "Reboot into bootloader.", "bootloader")]
        public void reboot_puts_the_phone_in_the_chosen_mode(string from, string choice, string mode)
        {
            // From each starting mode, the mode file must hold the chosen mode afterwards.
            // Rebooting leaves the tool disconnected, with connect available.
            connect(from);
            tools.p_adb_reboot_value = choice;
            tools.adb_reboot();
            Assert.AreEqual(mode, File.ReadAllText(on_phone("mode")).Trim());
            Assert.AreEqual("Device not connected.", tools.p_status);
            Assert.IsTrue(tools.p_connect_button_enabled);
        }

        [Test]
        public void flash_writes_each_image_to_its_partition()
        {
            // All five flashes run on one bootloader connection, and each image's text must end up
            // as its partition file's content.
            connect("bootloader");
            tools.ps_boot_path = pc_file("b.img", "new boot");
            tools.p_boot_file_name = "b.img";
            tools.fastboot_flash_boot();
            tools.ps_system_path = pc_file("s.img", "new system");
            tools.p_system_file_name = "s.img";
            tools.fastboot_flash_system();
            tools.ps_recovery_path = pc_file("r.img", "new recovery");
            tools.p_recovery_file_name = "r.img";
            tools.fastboot_flash_recovery();
            tools.ps_userdata_path = pc_file("u.img", "new userdata");
            tools.p_userdata_file_name = "u.img";
            tools.fastboot_flash_userdata();
            tools.ps_APPSBL_path = pc_file("a.img", "new APPSBL");
            tools.p_APPSBL_file_name = "a.img";
            tools.fastboot_flash_APPSBL();
            StringAssert.EndsWith("Flashing b.img... successful." + new_line + "Flashing s.img... successful." + new_line
                + "Flashing r.img... successful." + new_line + "Flashing u.img... successful." + new_line
                + "Flashing a.img... successful." + new_line, tools.p_output);
            foreach (string partition in new string[] { "boot", "system", "recovery", "userdata", "APPSBL" })
            {
                Assert.AreEqual("new " + partition, File.ReadAllText(on_phone("partitions/" + partition)));
            }
            // fastboot commands stay on after the flashes.
            Assert.IsTrue(tools.p_fastboot_enabled);
        }

        [Test]
        public void flash_of_a_bad_image_or_no_image_fails()
        {
            connect("bootloader");
            // An empty image file fails and leaves the boot partition's earlier content. An empty
            // APPSBL path is flashed rather than asked for, giving a result line with an empty
            // name.
            tools.ps_boot_path = pc_file("empty.img", "");
            tools.p_boot_file_name = "empty.img";
            tools.fastboot_flash_boot();
            tools.ps_APPSBL_path = "";
            tools.p_APPSBL_file_name = "";
            tools.fastboot_flash_APPSBL();
            StringAssert.EndsWith("Flashing empty.img... failed." + new_line + "Flashing ... failed." + new_line, tools.p_output);
            Assert.AreEqual("boot image\n", File.ReadAllText(on_phone("partitions/boot")));
            Assert.IsTrue(tools.p_fastboot_enabled);
        }

        [TestCase("cache", "successful.")]
        [TestCase("modem", "failed.")]
        public void erase_empties_the_chosen_partition(string partition, string result)
        {
            connect("bootloader");
            // Erasing cache succeeds. Erasing modem fails, and the check that cache keeps its
            // starting content shows the failed erase left cache alone.
            tools.p_erase_partition = partition;
            tools.fastboot_erase();
            StringAssert.EndsWith("Erasing " + partition + "... " + result + new_line, tools.p_output);
            Assert.AreEqual(partition == "cache" ? "" : "cache image\n", File.ReadAllText(on_phone("partitions/cache")));
        }

        [Test]
        public void wipe_empties_userdata_and_cache()
        {
            connect("bootloader");
            // Wipe empties userdata and cache together, while boot keeps its content.
            tools.fastboot_wipe();
            StringAssert.EndsWith("Erasing userdata and cache successful" + new_line, tools.p_output);
            Assert.AreEqual("", File.ReadAllText(on_phone("partitions/userdata")) + File.ReadAllText(on_phone("partitions/cache")));
            Assert.AreEqual("boot image\n", File.ReadAllText(on_phone("partitions/boot")));
        }

        [Test]
        public void fastboot_reboot_returns_the_phone_to_normal_mode()
        {
            connect("bootloader");
            // fastboot reboot sends the phone to normal mode and leaves the tool disconnected.
            tools.fastboot_reboot();
            Assert.AreEqual("normal", File.ReadAllText(on_phone("mode")).Trim());
            Assert.AreEqual("Device not connected.", tools.p_status);
            Assert.IsTrue(tools.p_connect_button_enabled);
        }

        [Test]
        public void buttons_are_off_during_a_task_and_save_push_stays_off_for_several_files()
        {
            connect("normal");
            // Two files are marked as chosen for push, as browse_push_button_Click would set them;
            // this is what keeps push save off after the task.
            tools.p_number_of_files = 2;
            // Every listed button must be off while a task runs.
            tools.disable_buttons_when_doing_task();
            Assert.IsFalse(tools.p_credits_button_enabled || tools.p_reset_paths_button_enabled
                || tools.p_phone_info_button_enabled || tools.p_disconnect_button_enabled
                || tools.p_save_install_button_enabled || tools.p_save_push_button_enabled || tools.p_save_pull_button_enabled
                || tools.p_save_boot_button_enabled || tools.p_save_system_button_enabled
                || tools.p_save_recovery_button_enabled || tools.p_save_userdata_button_enabled);
            // After the task all of them come back on except push save.
            tools.enable_buttons_after_task();
            Assert.IsTrue(tools.p_credits_button_enabled && tools.p_reset_paths_button_enabled
                && tools.p_phone_info_button_enabled && tools.p_disconnect_button_enabled
                && tools.p_save_install_button_enabled && tools.p_save_pull_button_enabled
                && tools.p_save_boot_button_enabled && tools.p_save_system_button_enabled
                && tools.p_save_recovery_button_enabled && tools.p_save_userdata_button_enabled);
            Assert.IsFalse(tools.p_save_push_button_enabled);
        }

        [Test]
        public void exit_stops_polling_and_ends_the_adb_server()
        {
            connect("normal");
            // The server file exists while connected. It must be gone after adb_terminate and
            // still gone 1.5 seconds later, so nothing started the server again after termination.
            FileAssert.Exists(on_phone("server"));
            tools.adb_terminate();
            FileAssert.DoesNotExist(on_phone("server"));
            Thread.Sleep(1500);
            FileAssert.DoesNotExist(on_phone("server"));
        }
    }
}
