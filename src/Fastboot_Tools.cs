/*
 * Holds all state behind a WinForms front end that drives an Android phone through adb and
 * fastboot with the RegawMOD library, and runs each action the form asks for. The form reads the
 * status text, the log in output and the many button flags through the p_ properties, and hands in
 * paths, file names and counts through setters; the class never touches controls itself. Each
 * action follows one sequence: check its paths, clear the flags and stop the timer, run the
 * command, append the outcome to output, then restart the timer and restore the flags. After
 * device_connect succeeds, the one-second timer polls the phone for battery level and for whether
 * it is still attached, and calls device_disconnect when it is not. initialize_background must run
 * once before connecting so that the timer ticks reach background_Tick.
 */
using System;
using System.IO;

using System.Windows.Forms;
using System.Timers;
using Microsoft.Win32;

using RegawMOD.Android;
using Fastboot_Tools_Alpha.Properties;

namespace Fastboot_Tools_Alpha
{
    /// <summary>
    /// This class describes all actions available by fastboot tools application.
    /// </summary>
    class Fastboot_Tools
    {
        /// <summary>
        /// Poll timer. It starts only on a successful connect and is stopped around every command,
        /// so no poll issues adb or fastboot calls while a command is running. It has no
        /// SynchronizingObject, so its Elapsed handler runs on a thread-pool thread, not on the
        /// form's thread.
        /// </summary>
        System.Timers.Timer background = new System.Timers.Timer();
        /// <summary>
        /// Library controller taken from the shared instance; adb_terminate disposes it on exit.
        /// </summary>
        AndroidController android = AndroidController.Instance;
        /// <summary>
        /// Set only by device_connect; every adb action, device_info and the battery poll read it
        /// and expect a connected phone.
        /// </summary>
        Device device;
        /// <summary>
        /// Battery object captured at connect time and read by device_info; the poll reads
        /// device.Battery afresh instead.
        /// </summary>
        BatteryInfo battery;
        AdbCommand adb_command;
        string command_result = "";
        FastbootCommand fastboot_command;

        /// <summary>
        /// Status and model text shown by the form; they are cleared to "Device not connected." and
        /// "" on disconnect and reboot.
        /// </summary>
        string status = "";
        string model = "";
        string serial_number = "";
        string battery_level = "";
        /// <summary>
        /// Filled with "Yes." or "No." by device_info each time it runs.
        /// </summary>
        string root_enabled = "No.";
        string busybox_installed = "No.";
        /// <summary>
        /// Set by the form through p_adb_reboot_value and compared with three exact sentences in
        /// adb_reboot.
        /// </summary>
        string adb_reboot_value = "";

        /// <summary>
        /// State text of the phone, e.g. "ONLINE", "RECOVERY" or "FASTBOOT", taken from
        /// device.State at connect and set to "OFFLINE" on disconnect. It decides which flags
        /// connect sets, which poll background_Tick runs and whether phone info is re-enabled after
        /// a task.
        /// </summary>
        string device_mode = "";

        /// <summary>
        /// Enable flags for groups of controls; the form reads them after each call and sets its
        /// controls to match.
        /// </summary>
        bool adb_enabled = false;
        bool fastboot_enabled = false;
        bool adb_install_enabled = true;
        bool disconnect_button_enabled = false;
        bool connect_button_enabled = true;
        bool credits_button_enabled = true;
        bool phone_info_button_enabled = false;
        bool reset_paths_button_enabled = true;

        /// <summary>
        /// Flags for the save-default buttons. They also have setters, so the form can turn them
        /// off, e.g. when several files are chosen.
        /// </summary>
        bool save_install_button_enabled = true;
        bool save_push_button_enabled = true;
        bool save_pull_button_enabled = true;
        bool save_boot_button_enabled = true;
        bool save_system_button_enabled = true;
        bool save_recovery_button_enabled = true;
        bool save_userdata_button_enabled = true;

        /// <summary>
        /// How many applications and files the next install or push handles. A value of 1 uses
        /// install_path or push_path_2 and name index 0; a larger value, e.g. 3, uses indexes 0 to
        /// 2 of both the path array and the name array, so each array needs at least that many
        /// entries.
        /// </summary>
        int number_of_applications = 1;
        int number_of_files = 1;

        /// <summary>
        /// Raw text of the last "adb devices" and "fastboot devices" poll, inspected by
        /// background_Tick.
        /// </summary>
        string adb_device_check = "";
        string fastboot_device_check = "";

        /// <summary>
        /// Running log shown by the form. Every method only appends to it; none in this class
        /// clears it.
        /// </summary>
        string output = "Fastboot Tools Beta 2 ( created by melmetro from xda-developers.com )" + Environment.NewLine + Environment.NewLine;

        /// <summary>
        /// Lines fed as input to one adb shell before each install, push and pull: three mounts and
        /// then exit, so the shell ends after the mounts.
        /// </summary>
        string[] shell_commands = {"mount /system", "mount /data", "mount /sdcard", "exit"};

        /// <summary>
        /// Paths chosen in the form. push_path is the destination on the phone and push_path_2 the
        /// local source; pull_path is the source on the phone and pull_path_2 the local target.
        /// </summary>
        string install_path = "";
        string push_path = "";
        string push_path_2 = "";
        string pull_path = "";
        string pull_path_2 = "";
        string boot_path = "";
        string system_path = "";
        string userdata_path = "";
        string recovery_path = "";
        string APPSBL_path = "";

        /// <summary>
        /// Filled by the form when several items are chosen; index i lines up with index i of the
        /// matching name array.
        /// </summary>
        string[] multiple_install_paths;
        string[] multiple_push_paths;
        string[] install_file_names;
        string[] push_file_names;
        /// <summary>
        /// File names used only in log lines, not in the commands themselves.
        /// </summary>
        string pull_file_name;
        string boot_file_name;
        string system_file_name;
        string recovery_file_name;
        string userdata_file_name;
        string APPSBL_file_name;

        /// <summary>
        /// Partition argument for fastboot erase, set through the write-only p_erase_partition.
        /// </summary>
        string erase_partition;

        /// <summary>
        /// Initializes background
        /// </summary>
        public void initialize_background()
        {
            // Each call adds the handler once more, so a second call would run background_Tick
            // twice per interval.
            background.Elapsed += new ElapsedEventHandler(background_Tick);
            // Interval in milliseconds. AutoReset stays at its default of true, so ticks repeat
            // until Stop is called.
            background.Interval = 1000;
        }

        /// <summary>
        /// This method allows adb to stop automaticly running in background and terminate it. We should always do stop and terminate them before exiting program.
        /// </summary>
        public void adb_terminate()
        {
            // The timer is stopped before the controller is disposed, so no tick runs against a
            // disposed controller. If either call throws, the application is asked to exit
            // instead.
            try
            {
                background.Stop();
                android.Dispose();
            }
            catch(Exception)
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// This method allows user to conenct phone and enable commands.
        /// </summary>
        public void device_connect()
        {
                try
                {
                    // The library reports whether any device is attached; without one, only the
                    // status, model and log change and the timer stays stopped.
                    if (android.HasConnectedDevices)
                    {
                        device = android.GetConnectedDevice();
                        // The enum name becomes the text that the switch below and the rest of the
                        // class compare against.
                        device_mode = device.State.ToString();
                        battery = device.Battery;
                        status = "Device connected.";
                        // Model comes from the build property ro.product.model and is shown next
                        // to the status.
                        model = device.BuildProp.GetProp("ro.product.model");
                        output += "Device connected." + Environment.NewLine;

                        // ONLINE enables adb, install and phone info; RECOVERY enables adb but not
                        // install or info; FASTBOOT enables fastboot only; OFFLINE and UNKNOWN
                        // enable neither. Any other text leaves the flags as they were, and
                        // FASTBOOT, OFFLINE and UNKNOWN leave adb_install_enabled unchanged.
                        switch (device_mode)
                        {
                            case "ONLINE":
                                adb_enabled = true;
                                fastboot_enabled = false;
                                adb_install_enabled = true;
                                phone_info_button_enabled = true;
                                break;
                            case "RECOVERY":
                                adb_enabled = true;
                                fastboot_enabled = false;
                                adb_install_enabled = false;
                                phone_info_button_enabled = false;
                                break;
                            case "FASTBOOT":
                                adb_enabled = false;
                                fastboot_enabled = true;
                                phone_info_button_enabled = false;
                                break;
                            case "OFFLINE":
                                adb_enabled = false;
                                fastboot_enabled = false;
                                break;
                            case "UNKNOWN":
                                adb_enabled = false;
                                fastboot_enabled = false;
                                break;
                        }

                        // Connect and disconnect swap, so only one of the two is usable at a time.
                        connect_button_enabled = false;
                        disconnect_button_enabled = true;

                        // Polling starts only here, after a device has been read, because the tick
                        // uses device and device_mode.
                        background.Start();
                    }
                    else
                    {
                        status = "Device not connected.";
                        model = "";
                        output += "Device not found." + Environment.NewLine;
                    }
                    
                }
                catch (Exception)
                {
                    // Any exception inside the block ends here. Fields already set before the
                    // throw keep their new values and the timer may not have started.
                    MessageBox.Show("Fatal error ocurred, device cannot be connected at this state.", "Fatal Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
        }

        /// <summary>
        /// This method guides device disconnection
        /// </summary>
        public void device_disconnect()
        {
            // Also called from background_Tick on the timer thread when the phone vanishes. The
            // timer is stopped first so no further tick repeats the disconnect.
            background.Stop();
            status = "Device not connected.";
            model = "";
            battery_level = "";
            output += Environment.NewLine + "Device disconnected." + Environment.NewLine;
            adb_enabled = false;
            fastboot_enabled = false;
            connect_button_enabled = true;
            disconnect_button_enabled = false;
            phone_info_button_enabled = false;
            // Mode becomes "OFFLINE" so that any later check of device_mode treats the phone as
            // gone. The device field keeps the old object until the next connect replaces it.
            device_mode = "OFFLINE";
        }

        /// <summary>
        /// Displays advanced phone information and stats
        /// </summary>
            public void device_info()
            {
                   // Root and BusyBox state are queried live on each call rather than cached from
                   // connect.
                   if (device.HasRoot)
                    {
                        root_enabled = "Yes.";
                    }
                    else
                    {
                        root_enabled = "No.";
                    }

                    if (device.BusyBox.IsInstalled)
                    {
                        busybox_installed = "Yes.";
                    }
                    else
                    {
                        busybox_installed = "No.";
                    }

                    // Appends one block: model, mode, battery level and voltage, Android release,
                    // ROM name with ro.modversion, root, su version and BusyBox. Each build
                    // property is read from the phone at this moment.
                    this.output = this.output + Environment.NewLine + "Detailed phone info: " + Environment.NewLine + Environment.NewLine
                        + "Device model: " + device.BuildProp.GetProp("ro.product.model") + Environment.NewLine
                        + "Device mode: " + device_mode + Environment.NewLine
                        + "Battery level: " + battery.Level + "%" + Environment.NewLine
                        + "Battery votalge: " + battery.Voltage + "v" + Environment.NewLine
                        + "Android version: " + device.BuildProp.GetProp("ro.build.version.release") + Environment.NewLine
                        + "Rom name: " + device.BuildProp.GetProp("ro.product.name") + ", " + device.BuildProp.GetProp("ro.modversion") + Environment.NewLine
                        + "Rooted: " + root_enabled + Environment.NewLine
                        + "SU version: " + device.Su.Version + Environment.NewLine
                        + "Busybox installed: " + busybox_installed + Environment.NewLine
                        + "Busybox version: " + device.BusyBox.Version + Environment.NewLine + Environment.NewLine;
        }

        /// <summary>
        /// Loads previously saved default settings
        /// </summary>
        public void load_default_settings()
        {
           // Only the local-side paths are stored. push_path and pull_path, the phone-side paths,
           // are not loaded, so a push or pull still needs them set before its check passes.
           install_path = Settings.Default.install_path;
           push_path_2 = Settings.Default.push_path;
           pull_path_2 = Settings.Default.pull_path;
           boot_path = Settings.Default.boot_path;
           system_path = Settings.Default.system_path;
           recovery_path = Settings.Default.recovery_path;
           userdata_path = Settings.Default.userdata_path;
        }

        //------------------------------------------------------- SAVE DEFAULT SETTINGS

        /// <summary>
        /// Saves default install paths
        /// </summary>
        public void save_default_install()
        {
            // Each save method writes one setting and persists it with Save. The current value is
            // stored even when empty, so saving after reset_all_paths stores an empty path.
            Settings.Default.install_path = install_path;
            Settings.Default.Save();
            output += "Default install path saved." + Environment.NewLine;
        }

        /// <summary>
        /// Saves default push paths
        /// </summary>
        public void save_default_push()
        {
            // push_path_2 is the local source, so the saved push default is the file on the
            // computer.
            Settings.Default.push_path = push_path_2;
            Settings.Default.Save();
            output += "Default push path saved." + Environment.NewLine;
        }

        /// <summary>
        /// Saves default pull paths
        /// </summary>
        public void save_default_pull()
        {
            // pull_path_2 is the local target, so the saved pull default is the folder or file on
            // the computer.
            Settings.Default.pull_path = pull_path_2;
            Settings.Default.Save();
            output += "Default pull path saved." + Environment.NewLine;
        }

        /// <summary>
        /// Saves default boot paths
        /// </summary>
        public void save_default_boot()
        {
            // Stored under boot_path and read back into boot_path by load_default_settings.
            Settings.Default.boot_path = boot_path;
            Settings.Default.Save();
            output += "Default boot path saved." + Environment.NewLine;
        }

        /// <summary>
        /// Saves default system paths
        /// </summary>
        public void save_default_system()
        {
            // Same pattern for the system image path.
            Settings.Default.system_path = system_path;
            Settings.Default.Save();
            output += "Default system path saved." + Environment.NewLine;
        }

        /// <summary>
        /// Saves default recovery paths
        /// </summary>
        public void save_default_recovery()
        {
            // Same pattern for the recovery image path.
            Settings.Default.recovery_path = recovery_path;
            Settings.Default.Save();
            output += "Default recovery path saved." + Environment.NewLine;
        }

        /// <summary>
        /// Saves default userdata paths
        /// </summary>
        public void save_default_userdata()
        {
            // Same pattern for the userdata image path.
            Settings.Default.userdata_path = userdata_path;
            Settings.Default.Save();
            output += "Default userdata path saved." + Environment.NewLine;
        }

        /// <summary>
        /// Resets all paths to nothing
        /// </summary>
        public void reset_all_paths()
        {
           // Clears the fields in memory only. Saved settings keep their values until a save
           // method runs, and the file names, arrays and counts are left as they are.
           install_path = "";
           push_path = "";
           push_path_2 = "";
           pull_path = "";
           pull_path_2 = "";
           boot_path = "";
           system_path = "";
           recovery_path = "";
           userdata_path = "";
           APPSBL_path = "";
           output += "All paths have been reseted." + Environment.NewLine;
        }

        /// <summary>
        /// Displays list of people whom author would like to thank for.
        /// </summary>
        public void show_credits()
        {
            // Appends a fixed block of credit lines to the log and changes nothing else.
            output += Environment.NewLine + "Credits and thanks to all who've helped me: " + Environment.NewLine + Environment.NewLine;
            output += "-Sam Example for RegawMOD libraries." + Environment.NewLine;
            output += "-tester_one ( xda-developers.com ) for accurate feedback, testing and ideas." + Environment.NewLine;
            output += "-tester_two ( xda-developers.com ) for feedback and testing." + Environment.NewLine;
            output += "-tester_three ( phoneforum.example ) for feedback and testing." + Environment.NewLine;
            output += "-helper_four for ideas and rising of my spirit." + Environment.NewLine + Environment.NewLine; 

        }

        //------------------------------------------------------- BUTTONS VISIBILITY

        /// <summary>
        /// Disables buttons. This method is used for doing tasks
        /// </summary>
        public void disable_buttons_when_doing_task()
        {
            // Turns off every control that could change state mid-task. The connect flag is left
            // alone because it is already false while a device is connected, and the adb or
            // fastboot flag is cleared by each caller.
            credits_button_enabled = false;
            reset_paths_button_enabled = false;
            phone_info_button_enabled = false;
            disconnect_button_enabled = false;
            save_install_button_enabled = false;
            save_push_button_enabled = false;
            save_pull_button_enabled = false;
            save_boot_button_enabled = false;
            save_system_button_enabled = false;
            save_recovery_button_enabled = false;
            save_userdata_button_enabled = false;
        }

        /// <summary>
        /// Enables button after doing task
        /// </summary>
        public void enable_buttons_after_task()
        {
            // Restores what disable_buttons_when_doing_task turned off.
            credits_button_enabled = true;
            reset_paths_button_enabled = true;
            // Phone info reads the phone through adb, so as at connect only normal mode turns it on.
            phone_info_button_enabled = device_mode == "ONLINE";
            disconnect_button_enabled = true;
            // Saving a default stores one path, so the install and push save buttons come back
            // only when a single item is chosen; with a count above 1 they stay off.
            if (number_of_applications == 1)
            {
                save_install_button_enabled = true;
            }
            if (number_of_files == 1)
            {
                save_push_button_enabled = true;
            }
            save_pull_button_enabled = true;
            save_boot_button_enabled = true;
            save_system_button_enabled = true;
            save_recovery_button_enabled = true;
            save_userdata_button_enabled = true;
        }

        //----------------------------------   ADB    ------------------------------------

        /// <summary>
        /// Installs applications ( *.apk ) into phone
        /// </summary>
        public void adb_install()
        {
            // The check also applies when several applications are chosen, so install_path must be
            // non-empty then too.
            if (install_path == "")
            {
                output += "Please specify installation path for application before installing." + Environment.NewLine;
                return;
            }
            // Flags off, then timer off, before any adb traffic; the end of the method reverses
            // this order.
            adb_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            bool results = false;

            // With one application the path comes from install_path and the name from index 0, so
            // install_file_names needs at least one entry.
            if (number_of_applications == 1)
            {
                output += "Installing application " + install_file_names[0] + "... ";
                // The mount script runs in its own shell before the install.
                Adb.ExecuteAdbShellCommandInputString(this.device, this.shell_commands);
                // InstallApk returns true or false, and the log line is completed to match.
                results = device.InstallApk(install_path);

                if (results)
                {
                    output += "successful." + Environment.NewLine;
                }
                else
                {
                    output += "failed." + Environment.NewLine;
                }
            }
            else
            {
                // In the multiple branch the mount script runs once for the whole batch, not once
                // per application.
                Adb.ExecuteAdbShellCommandInputString(this.device, this.shell_commands);
                // Each install is reported on its own, and a failure does not stop the loop. With
                // three applications where the second fails, the log reads successful, failed,
                // successful.
                for (int i = 0; i < number_of_applications; i++)
                {
                    output += "Installing application " + install_file_names[i] + "... ";
                    results = device.InstallApk(multiple_install_paths[i]);
                    if (results)
                    {
                        output += "successful." + Environment.NewLine;
                    }
                    else
                    {
                        output += "failed." + Environment.NewLine;
                    }
                }
            }
            background.Start();
            adb_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// Pushes files or directories into phone
        /// </summary>
        public void adb_push()
        {
            // Both the phone destination and the local source must be set, even when several files
            // are pushed from multiple_push_paths.
            if (push_path == "" || push_path_2 == "")
            {
                output += "Please specify both paths before pushing a file." + Environment.NewLine;
                return;
            }
            this.adb_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            // True only while source points to a temporary copy that must be deleted after the
            // push.
            bool space = false;

            // Holds adb's text output, which is searched for failure words below.
            string results = "";

            if (this.number_of_files == 1)
            {
                output += "Pushing file " + push_file_names[0] + " to " + push_path + "... ";
                string source = push_path_2;
                // A name with a space, whose file exists, is copied into the relative folder
                // "temp" with all spaces removed, e.g. "my rom.zip" becomes "temp/myrom.zip". The
                // relative path resolves against the current working directory.
                if (push_file_names[0].IndexOf(" ") != -1 && File.Exists(push_path_2))
                {
                    String temp_name = push_file_names[0].Replace(" ", "");
                    // A missing source is pushed as it is, so adb reports it; a copy left from an
                    // earlier push is overwritten. File.Copy still throws if "temp" is missing, and
                    // the exception is not caught here, so the timer and buttons are not restored
                    // when that happens.
                    File.Copy(push_path_2, "temp/" + temp_name, true);
                    // The temp copy is pushed in place of the user's chosen source path, which
                    // stays as it was; the temp file is deleted after the push.
                    source = "temp/" + temp_name;
                    space = true;
                }
                // The mount script runs before the push so the destination on the phone is
                // mounted.
                Adb.ExecuteAdbShellCommandInputString(this.device, this.shell_commands);
                // Builds "push <source> <push_path>", so the file lands at the phone path the user
                // chose.
                this.adb_command = Adb.FormAdbCommand("push", source, this.push_path);
                results = Adb.ExecuteAdbCommand(this.adb_command);
                // Success is judged by the absence of "failed" and of a missing path in adb's
                // output text.
                if (results.IndexOf("failed") == -1 && results.IndexOf("No such file or directory") == -1)
                {
                    output += "successful." + Environment.NewLine;
                }
                else
                {
                    output += "failed." + Environment.NewLine;
                }
                // The temporary copy is deleted whether the push succeeded or not.
                if (space)
                {
                    File.Delete(source);
                    space = false;
                }
            }
            else
            {
                // The mount script runs once for the whole batch.
                Adb.ExecuteAdbShellCommandInputString(this.device, this.shell_commands);
                // Every file goes to the same push_path on the phone, and each one gets its own
                // log line.
                for (int i = 0; i < this.number_of_files; ++i)
                {
                    output += "Pushing file " + push_file_names[i] + " to " + push_path + "... ";
                    // Starts as the chosen path and is replaced only when a temporary copy is
                    // made.
                    string source = multiple_push_paths[i];
                    if (push_file_names[i].IndexOf(" ") != -1 && File.Exists(multiple_push_paths[i]))
                    {
                        // Two names that differ only in spaces map to the same temporary name, and
                        // the later copy overwrites the earlier one.
                        String temp_name = push_file_names[i].Replace(" ", "");
                        // An entry in multiple_push_paths that needs a temp copy has the copy
                        // pushed in its place, so the caller's array keeps the chosen paths.
                        File.Copy(multiple_push_paths[i], "temp/" + temp_name, true);
                        source = "temp/" + temp_name;
                        space = true;
                    }
                    this.adb_command = Adb.FormAdbCommand("push", source, this.push_path);
                    results = Adb.ExecuteAdbCommand(this.adb_command);
                    // As for a single file, a missing path also counts as failure.
                    if (results.IndexOf("failed") == -1 && results.IndexOf("No such file or directory") == -1)
                    {
                        output += "successful." + Environment.NewLine;
                    }
                    else
                    {
                        output += "failed." + Environment.NewLine;
                    }
                    // space is reset on each pass, so a later file without spaces never deletes
                    // its real source.
                    if (space)
                    {
                        File.Delete(source);
                        space = false;
                    }
                }
            }
            background.Start();
            adb_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// Pulls files or directories from phone to pc
        /// </summary>
        public void adb_file_pull()
        {
            // Both the phone source and the local target are required.
            if (pull_path == "" || pull_path_2 == "")
            {
                output += "Please specify both paths before pulling a file." + Environment.NewLine;
                return;
            }
            adb_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            bool results = false;
            // pull_file_name is used only in this log line.
            output += "Pulling file or directory " + pull_file_name + " from " + pull_path + "... ";
            
            // Mounts run first so that paths under system, data or sdcard can be read.
            Adb.ExecuteAdbShellCommandInputString(this.device, this.shell_commands);
            // Copies from the phone path to the local path and returns the library's success flag.
            results = device.PullFile(pull_path, pull_path_2);

            if (results)
            {
                output += "successful." + Environment.NewLine;
            }
            else
            {
                output += "failed." + Environment.NewLine;
            }

            background.Start();
            adb_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// Guides rebooting progress - device mode is changed into other depending on pressed mode (normal, recovery, bootloader)
        /// </summary>
        public void adb_reboot()
        {
            // Only the three exact sentences set through p_adb_reboot_value trigger a reboot. Any
            // other value reboots nothing but still marks the device as not connected below.
            switch (adb_reboot_value)
            {
                case "Reboot normally.":
                    device.Reboot();
                    output += "Rebooting device." + Environment.NewLine;
                    break;
                case "Reboot into recovery.":
                    device.RebootRecovery();
                    output += "Rebooting device into recovery mode." + Environment.NewLine;
                    break;
                case "Reboot into bootloader.":
                    device.RebootBootloader();
                    output += "Rebooting device into bootloader." + Environment.NewLine;
                    break;
            }
                // The phone leaves adb while rebooting, so status and buttons show it as gone at
                // once. The timer keeps running, and its next "adb devices" check calls
                // device_disconnect once no device is listed.
                status = "Device not connected.";
                model = "";
                connect_button_enabled = true;
                disconnect_button_enabled = false;
        }
// ------------------------------------- FASTBOOT ---------------------------------------
        /// <summary>
        /// This method flashes boot.img into phone
        /// </summary>
        public void fastboot_flash_boot()
        {
            // Every flash and erase method below uses this same sequence: check the path, disable,
            // run fastboot, judge the text output, then re-enable.
            if (boot_path == "")
            {
                output += "Please specify boot path before flashing." + Environment.NewLine;
                return;
            }
            fastboot_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            string results = "";
            output += "Flashing " + boot_file_name + "... ";

            // The verb and partition go in as one argument, followed by the image path, giving
            // "flash boot <path>".
            this.fastboot_command = Fastboot.FormFastbootCommand("flash boot", boot_path);
            results = Fastboot.ExecuteFastbootCommand(this.fastboot_command);

            // Success means the output holds neither "error" nor "FAILED". The search is
            // case-sensitive, so output containing "FAILED (remote: ...)" counts as a failure, but
            // "Error" alone would not.
            if (results.IndexOf("error") == -1 && results.IndexOf("FAILED") == -1)
            {
                output += "successful." + Environment.NewLine;
            }
            else
            {
                output += "failed." + Environment.NewLine;
            }

            background.Start();
            fastboot_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// This method flashes system.img into phone
        /// </summary>
        public void fastboot_flash_system()
        {
            // Same guard for the system image path.
            if (system_path == "")
            {
                output += "Please specify system path before flashing." + Environment.NewLine;
                return;
            }
            fastboot_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            string results = "";
            output += "Flashing " + system_file_name + "... ";

            // Writes the image to the system partition.
            this.fastboot_command = Fastboot.FormFastbootCommand("flash system", system_path);
            results = Fastboot.ExecuteFastbootCommand(this.fastboot_command);

            if (results.IndexOf("error") == -1 && results.IndexOf("FAILED") == -1)
            {
                output += "successful." + Environment.NewLine;
            }
            else
            {
                output += "failed." + Environment.NewLine;
            }

            background.Start();
            fastboot_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// This method flashes recovery.img into phone
        /// </summary>
        public void fastboot_flash_recovery()
        {
            // Same guard for the recovery image path.
            if (recovery_path == "")
            {
                output += "Please specify recovery path before flashing." + Environment.NewLine;
                return;
            }
            fastboot_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            string results = "";
            output += "Flashing " + recovery_file_name + "... ";

            // Writes the image to the recovery partition.
            this.fastboot_command = Fastboot.FormFastbootCommand("flash recovery", recovery_path);
            results = Fastboot.ExecuteFastbootCommand(this.fastboot_command);

            if (results.IndexOf("error") == -1 && results.IndexOf("FAILED") == -1)
            {
                output += "successful." + Environment.NewLine;
            }
            else
            {
                output += "failed." + Environment.NewLine;
            }

            background.Start();
            fastboot_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// This method flashes userdata.img into phone
        /// </summary>
        public void fastboot_flash_userdata()
        {
            // Same guard for the userdata image path.
            if (userdata_path == "")
            {
                output += "Please specify userdata path before flashing." + Environment.NewLine;
                return;
            }
            fastboot_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            string results = "";
            output += "Flashing " + userdata_file_name + "... ";

            // Writes the image to the userdata partition.
            this.fastboot_command = Fastboot.FormFastbootCommand("flash userdata", userdata_path);
            results = Fastboot.ExecuteFastbootCommand(this.fastboot_command);

            if (results.IndexOf("error") == -1 && results.IndexOf("FAILED") == -1)
            {
                output += "successful." + Environment.NewLine;
            }
            else
            {
                output += "failed." + Environment.NewLine;
            }

            background.Start();
            fastboot_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// This method flashes APPSBL file into phone
        /// </summary>
        public void fastboot_flash_APPSBL()
        {
            // Uses APPSBL_path, which is set only through the write-only ps_APPSBL_path and
            // cleared by reset_all_paths.
            fastboot_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            string results = "";
            output += "Flashing " + APPSBL_file_name + "... ";

            // Writes the chosen file to the partition named APPSBL.
            this.fastboot_command = Fastboot.FormFastbootCommand("flash APPSBL", APPSBL_path);
            results = Fastboot.ExecuteFastbootCommand(this.fastboot_command);

            if (results.IndexOf("error") == -1 && results.IndexOf("FAILED") == -1)
            {
                output += "successful." + Environment.NewLine;
            }
            else
            {
                output += "failed." + Environment.NewLine;
            }

            background.Start();
            fastboot_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// This method erases partition that was setup ( there are multiple options )
        /// </summary>
        public void fastboot_erase()
        {
            // The partition name comes from p_erase_partition and is also echoed in the log.
            fastboot_enabled = false;
            disable_buttons_when_doing_task();
            background.Stop();
            string results = "";
            output += "Erasing " + erase_partition + "... ";

            // Builds "erase <partition>".
            this.fastboot_command = Fastboot.FormFastbootCommand("erase", erase_partition);
            results = Fastboot.ExecuteFastbootCommand(this.fastboot_command);

            if (results.IndexOf("error") == -1 && results.IndexOf("FAILED") == -1)
            {
                output += "successful." + Environment.NewLine;
            }
            else
            {
                output += "failed." + Environment.NewLine;
            }

            background.Start();
            fastboot_enabled = true;
            enable_buttons_after_task();
        }

        /// <summary>
        /// This method erases userdata and cache within phone
        /// </summary>
        public void fastboot_wipe()
        {
            // Only fastboot_enabled and the timer are toggled here; the other button flags stay as
            // they were during the wipe.
            fastboot_enabled = false;
            background.Stop();
            // "-w" alone asks fastboot to erase userdata and cache.
            this.fastboot_command = Fastboot.FormFastbootCommand("-w");
            // The wipe is judged as flash and erase are, by fastboot's text output.
            string results = Fastboot.ExecuteFastbootCommand(this.fastboot_command);

            if (results.IndexOf("error") == -1 && results.IndexOf("FAILED") == -1)
            {
                output += "Erasing userdata and cache successful" + Environment.NewLine;
            }
            else
            {
                output += "Erasing userdata and cache failed." + Environment.NewLine;
            }
            background.Start();
            fastboot_enabled = true;
        }

        /// <summary>
        /// This method reboots phone into normal mode
        /// </summary>
        public void fastboot_reboot()
        {
            // The timer is stopped and not restarted, so polling stays off until device_connect
            // runs again.
            background.Stop();
            this.fastboot_command = Fastboot.FormFastbootCommand("reboot");
            // No output is returned, so the reboot is not judged a success or failure.
            Fastboot.ExecuteFastbootCommandNoReturn(this.fastboot_command);
            output += "Rebooting bootloader." + Environment.NewLine;

            // Status and buttons show the phone as gone right away, the same as after an adb
            // reboot.
            status = "Device not connected.";
            model = "";
            connect_button_enabled = true;
            disconnect_button_enabled = false;
        }

//-------------------------------------- UPDATE STATS ----------------------------------------------
        /// <summary>
        /// This method updates device statistcs ( battery ) every 1 second
        /// </summary>
        private void background_Tick(object sender, EventArgs e)
        {
                // Runs on each timer tick; any exception inside is treated as the phone having
                // gone.
                try
                {
                   // In fastboot mode adb cannot see the phone, so presence is checked through
                   // fastboot instead.
                   if (device_mode != "FASTBOOT")
                    {
                        // Battery is not read in recovery. Otherwise a level of 85 becomes the
                        // text "85%".
                        if (device_mode != "RECOVERY")
                        {
                            battery_level = device.Battery.Level + "%";
                        }
            
                        // The "adb devices" listing is checked on every tick, not only when the
                        // battery read fails.
                        this.adb_command = Adb.FormAdbCommand("devices");
                        this.adb_device_check = Adb.ExecuteAdbCommand(adb_command);

                        // adb lists each device as its serial, a tab and its state, so a listing
                        // without a tab has no device, whatever its line endings or notices.
                        if (adb_device_check.IndexOf('\t') == -1)
                        {
                            device_disconnect();
                        }
                    }
                    else
                    {
                        this.fastboot_command = Fastboot.FormFastbootCommand("devices");
                        this.fastboot_device_check = Fastboot.ExecuteFastbootCommand(fastboot_command);
                        // fastboot prints nothing when no device is attached, so empty output
                        // means disconnected.
                        if (fastboot_device_check.Length == 0)
                        {
                            device_disconnect();
                        }
                    }
                }
                catch (Exception)
                {
                    // A failed battery read or command counts as a disconnection, which stops the
                    // timer.
                    device_disconnect();
                }
        }

//-------------------------------------- VARIABLES -------------------------------------------------

        public string p_status
        {
            // Status text: "Device connected." or "Device not connected.".
            get { return status; }
        }

        public string p_model
        {
            get { return model; }
        }

        public bool p_adb_enabled
        {
            get { return adb_enabled; }
        }

        public bool p_fastboot_enabled
        {
            get { return fastboot_enabled; }
        }

        /// <summary>
        /// Write-only; the value must be one of the sentences matched in adb_reboot.
        /// </summary>
        public string p_adb_reboot_value
        {
            set { adb_reboot_value = value; }
        }

        public string p_device_mode
        {
            get { return device_mode; }
        }

        /// <summary>
        /// The full log so far, rebuilt by concatenation on every append.
        /// </summary>
        public string p_output
        {
            get { return output; }
        }

        /// <summary>
        /// Set by device_connect from the device mode and not changed by disconnect.
        /// </summary>
        public bool p_adb_install_enabled
        {
            get { return adb_install_enabled; }
        }

        public bool p_disconnect_button_enabled
        {
            get { return disconnect_button_enabled; }
        }

        public bool p_connect_button_enabled
        {
            get { return connect_button_enabled; }
        }

        public bool p_credits_button_enabled
        {
            get { return credits_button_enabled; }
        }

        public bool p_reset_paths_button_enabled
        {
            get { return reset_paths_button_enabled; }
        }

        /// <summary>
        /// The save flags can be set by the form as well as by the task methods, so the last writer
        /// wins.
        /// </summary>
        public bool p_save_install_button_enabled
        {
            get { return save_install_button_enabled; }
            set { save_install_button_enabled = value; }
        }

        public bool p_save_push_button_enabled
        {
            get { return save_push_button_enabled; }
            set { save_push_button_enabled = value; }
        }

        public bool p_save_pull_button_enabled
        {
            get { return save_pull_button_enabled; }
            set { save_pull_button_enabled = value; }
        }

        public bool p_save_boot_button_enabled
        {
            get { return save_boot_button_enabled; }
            set { save_boot_button_enabled = value; }
        }

        public bool p_save_system_button_enabled
        {
            get { return save_system_button_enabled; }
            set { save_system_button_enabled = value; }
        }

        public bool p_save_recovery_button_enabled
        {
            get { return save_recovery_button_enabled; }
            set { save_recovery_button_enabled = value; }
        }

        public bool p_save_userdata_button_enabled
        {
            get { return save_userdata_button_enabled; }
            set { save_userdata_button_enabled = value; }
        }

        /// <summary>
        /// Read by adb_push and enable_buttons_after_task; 1 selects the single-path branch.
        /// </summary>
        public int p_number_of_files
        {
            get { return number_of_files; }
            set { number_of_files = value; }
        }

        /// <summary>
        /// Read by adb_install and enable_buttons_after_task; 1 selects the single-path branch.
        /// </summary>
        public int p_number_of_applications
        {
            get { return number_of_applications; }
            set { number_of_applications = value; }
        }

        /// <summary>
        /// Paths used only when number_of_applications is above 1.
        /// </summary>
        public string[] p_multiple_install_paths
        {
            get { return multiple_install_paths; }
            set { multiple_install_paths = value; }
        }

        /// <summary>
        /// Paths used only when number_of_files is above 1.
        /// </summary>
        public string[] p_multiple_push_paths
        {
            get { return multiple_push_paths; }
            set { multiple_push_paths = value; }
        }

        /// <summary>
        /// Index 0 is also used in single mode, so this array must be set for every install.
        /// </summary>
        public string[] p_install_file_names
        {
            get { return install_file_names; }
            set { install_file_names = value; }
        }

        /// <summary>
        /// Index 0 is also used in single mode, so this array must be set for every push.
        /// </summary>
        public string[] p_push_file_names
        {
            get { return push_file_names; }
            set { push_file_names = value; }
        }

        public string p_pull_file_name
        {
            get { return pull_file_name; }
            set { pull_file_name = value; }
        }

        public string p_boot_file_name
        {
            get { return boot_file_name; }
            set { boot_file_name = value; }
        }

        public string p_system_file_name
        {
            get { return system_file_name; }
            set { system_file_name = value; }
        }

        public string p_recovery_file_name
        {
            get { return recovery_file_name; }
            set { recovery_file_name = value; }
        }

        public string p_userdata_file_name
        {
            get { return userdata_file_name; }
            set { userdata_file_name = value; }
        }

        public string p_APPSBL_file_name
        {
            get { return APPSBL_file_name; }
            set { APPSBL_file_name = value; }
        }

        /// <summary>
        /// Write-only; read only by fastboot_erase.
        /// </summary>
        public string p_erase_partition
        {
            set { erase_partition = value; }
        }

        /// <summary>
        /// Battery text set by each tick outside fastboot and recovery, and cleared on disconnect.
        /// </summary>
        public string p_battery_level
        {
            get { return battery_level; }
        }

        /// <summary>
        /// True only after a connect in normal mode, or after a task while the mode is "ONLINE".
        /// </summary>
        public bool p_phone_info_button_enabled
        {
            get { return phone_info_button_enabled; }
        }

        /// <summary>
        /// Path fields the form edits directly. install, push_2, pull_2, boot, system, recovery and
        /// userdata are the ones with saved defaults.
        /// </summary>
        public string ps_install_path
        {
            get { return install_path; }
            set { install_path = value; }
        }

        public string ps_push_path
        {
            get { return push_path; }
            set { push_path = value; }
        }

        public string ps_push_path_2
        {
            get { return push_path_2; }
            set { push_path_2 = value; }
        }

        public string ps_pull_path
        {
            get { return pull_path; }
            set { pull_path = value; }
        }

        public string ps_pull_path_2
        {
            get { return pull_path_2; }
            set { pull_path_2 = value; }
        }

        public string ps_boot_path
        {
            get { return boot_path; }
            set { boot_path = value; }
        }

        public string ps_system_path
        {
            get { return system_path; }
            set { system_path = value; }
        }

        public string ps_recovery_path
        {
            get { return recovery_path; }
            set { recovery_path = value; }
        }

        public string ps_userdata_path
        {
            get { return userdata_path; }
            set { userdata_path = value; }
        }

        /// <summary>
        /// Write-only, and it has no saved default, unlike the other image paths.
        /// </summary>
        public string ps_APPSBL_path
        {
            set { APPSBL_path = value; }
        }
    }
}
