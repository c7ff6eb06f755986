/*
 * Connects the window's controls to one shared Fastboot_Tools object. Click handlers copy paths
 * and typed text from the boxes into that object's fields and then call its methods. Some methods
 * run directly on the window's thread. Installs, pushes, pulls, flashes, erases and wipes run
 * through task_worker on a background thread. A timer copies the object's status values, output
 * text and enable flags back onto the labels and buttons, so results reach the screen by polling
 * rather than by callbacks. Load fills the path fields before it starts the timer, and closing
 * calls adb_terminate.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Fastboot_Tools_Alpha
{
    /// <summary>
    /// The main window: one control for each action of Fastboot_Tools, refreshed from its values.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// This one object holds every path, flag and output line. Handlers write into it,
        /// background tasks change it while they run, and the timer reads it, so a value set here
        /// shows on screen only at the next tick.
        /// </summary>
        Fastboot_Tools tools = new Fastboot_Tools();

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets up polling and shows the saved default paths with the file names their actions print.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            tools.initialize_background();
            // The path boxes below show what load_default_settings put into the ps_ fields.
            tools.load_default_settings();
            // The pull box shows ps_pull_path_2, the PC folder, not the phone path typed into
            // pull_phone_box.
            install_path_box.Text = tools.ps_install_path;
            push_path_box.Text = tools.ps_push_path_2;
            pull_path_box.Text = tools.ps_pull_path_2;
            boot_path_box.Text = tools.ps_boot_path;
            system_path_box.Text = tools.ps_system_path;
            recovery_path_box.Text = tools.ps_recovery_path;
            userdata_path_box.Text = tools.ps_userdata_path;
            // File names are derived here so that an action run without browsing still prints a
            // name. For a saved path such as C:\images\boot.img, Path.GetFileName gives boot.img,
            // and an empty saved path gives an empty name. No APPSBL path is saved, and the pull
            // name is taken from the phone path at click time.
            tools.p_install_file_names = new string[] { Path.GetFileName(tools.ps_install_path) };
            tools.p_push_file_names = new string[] { Path.GetFileName(tools.ps_push_path_2) };
            tools.p_boot_file_name = Path.GetFileName(tools.ps_boot_path);
            tools.p_system_file_name = Path.GetFileName(tools.ps_system_path);
            tools.p_recovery_file_name = Path.GetFileName(tools.ps_recovery_path);
            tools.p_userdata_file_name = Path.GetFileName(tools.ps_userdata_path);
            // Started last so the first tick already sees the loaded paths and names.
            refresh_timer.Start();
        }

        /// <summary>
        /// Stops polling and ends adb before the program exits.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            tools.adb_terminate();
        }

        /// <summary>
        /// Shows the phone's values and the output, and turns each button on or off from its flag.
        /// </summary>
        private void refresh_timer_Tick(object sender, EventArgs e)
        {
            status_label.Text = "Status: " + tools.p_status;
            model_label.Text = "Model: " + tools.p_model;
            device_mode_label.Text = "Mode: " + tools.p_device_mode;
            battery_level_label.Text = "Battery: " + tools.p_battery_level;
            // The output is replaced only when it differs. Assigning it on every tick would move
            // the caret and scroll each time, wiping out any selection the user makes in the box.
            if (output_box.Text != tools.p_output)
            {
                output_box.Text = tools.p_output;
                // Putting the caret after the last character and scrolling to it keeps the newest
                // output line in view.
                output_box.SelectionStart = output_box.TextLength;
                output_box.ScrollToCaret();
            }
            connect_button.Enabled = tools.p_connect_button_enabled;
            disconnect_button.Enabled = tools.p_disconnect_button_enabled;
            phone_info_button.Enabled = tools.p_phone_info_button_enabled;
            credits_button.Enabled = tools.p_credits_button_enabled;
            reset_paths_button.Enabled = tools.p_reset_paths_button_enabled;
            save_install_button.Enabled = tools.p_save_install_button_enabled;
            save_push_button.Enabled = tools.p_save_push_button_enabled;
            save_pull_button.Enabled = tools.p_save_pull_button_enabled;
            save_boot_button.Enabled = tools.p_save_boot_button_enabled;
            save_system_button.Enabled = tools.p_save_system_button_enabled;
            save_recovery_button.Enabled = tools.p_save_recovery_button_enabled;
            save_userdata_button.Enabled = tools.p_save_userdata_button_enabled;
            // Install needs both the adb flag and its own install flag. Each chained assignment
            // gives every button on the line the same right-hand value.
            install_button.Enabled = browse_install_button.Enabled = tools.p_adb_enabled && tools.p_adb_install_enabled;
            // Push, pull and adb reboot, with their browse buttons, depend only on the adb flag.
            push_button.Enabled = browse_push_button.Enabled = pull_button.Enabled = browse_pull_button.Enabled
                = adb_reboot_button.Enabled = tools.p_adb_enabled;
            // Every fastboot action, including erase, wipe and reboot, shares the one fastboot
            // flag.
            flash_boot_button.Enabled = browse_boot_button.Enabled = flash_system_button.Enabled = browse_system_button.Enabled
                = flash_recovery_button.Enabled = browse_recovery_button.Enabled = flash_userdata_button.Enabled
                = browse_userdata_button.Enabled = flash_APPSBL_button.Enabled = browse_APPSBL_button.Enabled
                = erase_button.Enabled = wipe_button.Enabled = fastboot_reboot_button.Enabled = tools.p_fastboot_enabled;
        }

        /// <summary>
        /// Runs a long task away from the window, so the window keeps refreshing while it runs.
        /// </summary>
        private void task_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ((Action)e.Argument)();
        }

        /// <summary>
        /// Lets the user choose one file, or several where allowed, and shows the choice in the box.
        /// </summary>
        private bool choose_files(TextBox box, bool multiple)
        {
            // The dialog is shared, so Multiselect is set on every call. Otherwise a multi-file
            // setting left over from an install or push browse would carry over to an image
            // browse.
            open_file_dialog.Multiselect = multiple;
            // On cancel nothing changes. Callers read the dialog's FileName and FileNames only
            // when this returns true.
            if (open_file_dialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            // Two chosen files show as one line, e.g. "C:\x\a.apk; C:\x\b.apk".
            box.Text = string.Join("; ", open_file_dialog.FileNames);
            return true;
        }

        private void connect_button_Click(object sender, EventArgs e)
        {
            tools.device_connect();
        }

        private void disconnect_button_Click(object sender, EventArgs e)
        {
            tools.device_disconnect();
        }

        private void phone_info_button_Click(object sender, EventArgs e)
        {
            tools.device_info();
        }

        private void credits_button_Click(object sender, EventArgs e)
        {
            tools.show_credits();
        }

        private void reset_paths_button_Click(object sender, EventArgs e)
        {
            tools.reset_all_paths();
            // The boxes are cleared after the object's paths, including the APPSBL box and the two
            // phone-side boxes.
            install_path_box.Text = push_path_box.Text = pull_path_box.Text = boot_path_box.Text = system_path_box.Text
                = recovery_path_box.Text = userdata_path_box.Text = APPSBL_path_box.Text = push_phone_box.Text
                = pull_phone_box.Text = "";
        }

        private void browse_install_button_Click(object sender, EventArgs e)
        {
            if (choose_files(install_path_box, true))
            {
                // FileName is the first chosen file and FileNames lists all of them. For example,
                // three chosen apks give a count of 3 and three names, while ps_install_path holds
                // only the first.
                tools.ps_install_path = open_file_dialog.FileName;
                tools.p_multiple_install_paths = open_file_dialog.FileNames;
                tools.p_install_file_names = Array.ConvertAll(open_file_dialog.FileNames, Path.GetFileName);
                tools.p_number_of_applications = open_file_dialog.FileNames.Length;
                // A save stores one default path, so the save button is on only when exactly one
                // file was chosen.
                tools.p_save_install_button_enabled = open_file_dialog.FileNames.Length == 1;
            }
        }

        private void browse_push_button_Click(object sender, EventArgs e)
        {
            if (choose_files(push_path_box, true))
            {
                // As with install, ps_push_path_2 is the PC-side file. ps_push_path, the phone
                // destination, is read from its box only when push is clicked.
                tools.ps_push_path_2 = open_file_dialog.FileName;
                tools.p_multiple_push_paths = open_file_dialog.FileNames;
                tools.p_push_file_names = Array.ConvertAll(open_file_dialog.FileNames, Path.GetFileName);
                tools.p_number_of_files = open_file_dialog.FileNames.Length;
                // Choosing two or more files turns push save off, and enable_buttons_after_task
                // keeps it off while the count stays above one.
                tools.p_save_push_button_enabled = open_file_dialog.FileNames.Length == 1;
            }
        }

        private void browse_pull_button_Click(object sender, EventArgs e)
        {
            if (folder_dialog.ShowDialog() == DialogResult.OK)
            {
                // The chained assignment stores the chosen folder in the object and shows it in
                // the box. On cancel both keep their old value.
                pull_path_box.Text = tools.ps_pull_path_2 = folder_dialog.SelectedPath;
            }
        }

        private void browse_boot_button_Click(object sender, EventArgs e)
        {
            // Image browses allow only one file. The name is kept so the flash result line can
            // print it.
            if (choose_files(boot_path_box, false))
            {
                tools.ps_boot_path = open_file_dialog.FileName;
                tools.p_boot_file_name = Path.GetFileName(open_file_dialog.FileName);
            }
        }

        private void browse_system_button_Click(object sender, EventArgs e)
        {
            if (choose_files(system_path_box, false))
            {
                tools.ps_system_path = open_file_dialog.FileName;
                tools.p_system_file_name = Path.GetFileName(open_file_dialog.FileName);
            }
        }

        private void browse_recovery_button_Click(object sender, EventArgs e)
        {
            if (choose_files(recovery_path_box, false))
            {
                tools.ps_recovery_path = open_file_dialog.FileName;
                tools.p_recovery_file_name = Path.GetFileName(open_file_dialog.FileName);
            }
        }

        private void browse_userdata_button_Click(object sender, EventArgs e)
        {
            if (choose_files(userdata_path_box, false))
            {
                tools.ps_userdata_path = open_file_dialog.FileName;
                tools.p_userdata_file_name = Path.GetFileName(open_file_dialog.FileName);
            }
        }

        private void browse_APPSBL_button_Click(object sender, EventArgs e)
        {
            if (choose_files(APPSBL_path_box, false))
            {
                tools.ps_APPSBL_path = open_file_dialog.FileName;
                tools.p_APPSBL_file_name = Path.GetFileName(open_file_dialog.FileName);
            }
        }

        private void save_install_button_Click(object sender, EventArgs e)
        {
            tools.save_default_install();
        }

        private void save_push_button_Click(object sender, EventArgs e)
        {
            tools.save_default_push();
        }

        private void save_pull_button_Click(object sender, EventArgs e)
        {
            tools.save_default_pull();
        }

        private void save_boot_button_Click(object sender, EventArgs e)
        {
            tools.save_default_boot();
        }

        private void save_system_button_Click(object sender, EventArgs e)
        {
            tools.save_default_system();
        }

        private void save_recovery_button_Click(object sender, EventArgs e)
        {
            tools.save_default_recovery();
        }

        private void save_userdata_button_Click(object sender, EventArgs e)
        {
            tools.save_default_userdata();
        }

        private void install_button_Click(object sender, EventArgs e)
        {
            // Long actions run through task_worker. RunWorkerAsync throws
            // InvalidOperationException if the worker is still busy with an earlier task.
            task_worker.RunWorkerAsync(new Action(tools.adb_install));
        }

        private void push_button_Click(object sender, EventArgs e)
        {
            // The destination is copied from its box at click time, so the task reads it from the
            // object rather than from the control.
            tools.ps_push_path = push_phone_box.Text;
            task_worker.RunWorkerAsync(new Action(tools.adb_push));
        }

        private void pull_button_Click(object sender, EventArgs e)
        {
            tools.ps_pull_path = pull_phone_box.Text;
            // The trailing slash is trimmed so a folder still yields a name: /sdcard/DCIM/ gives
            // DCIM, where Path.GetFileName would otherwise return an empty string.
            tools.p_pull_file_name = Path.GetFileName(pull_phone_box.Text.TrimEnd('/'));
            task_worker.RunWorkerAsync(new Action(tools.adb_file_pull));
        }

        private void adb_reboot_button_Click(object sender, EventArgs e)
        {
            // Reboot runs on the window's thread. The box's choice text is passed on as it is,
            // e.g. "Reboot into recovery.".
            tools.p_adb_reboot_value = adb_reboot_box.Text;
            tools.adb_reboot();
        }

        private void flash_boot_button_Click(object sender, EventArgs e)
        {
            task_worker.RunWorkerAsync(new Action(tools.fastboot_flash_boot));
        }

        private void flash_system_button_Click(object sender, EventArgs e)
        {
            task_worker.RunWorkerAsync(new Action(tools.fastboot_flash_system));
        }

        private void flash_recovery_button_Click(object sender, EventArgs e)
        {
            task_worker.RunWorkerAsync(new Action(tools.fastboot_flash_recovery));
        }

        private void flash_userdata_button_Click(object sender, EventArgs e)
        {
            task_worker.RunWorkerAsync(new Action(tools.fastboot_flash_userdata));
        }

        private void flash_APPSBL_button_Click(object sender, EventArgs e)
        {
            task_worker.RunWorkerAsync(new Action(tools.fastboot_flash_APPSBL));
        }

        private void erase_button_Click(object sender, EventArgs e)
        {
            // The partition name is taken exactly as typed, before the erase starts in the
            // background.
            tools.p_erase_partition = erase_partition_box.Text;
            task_worker.RunWorkerAsync(new Action(tools.fastboot_erase));
        }

        private void wipe_button_Click(object sender, EventArgs e)
        {
            task_worker.RunWorkerAsync(new Action(tools.fastboot_wipe));
        }

        private void fastboot_reboot_button_Click(object sender, EventArgs e)
        {
            // Unlike the flashes, fastboot reboot runs directly on the window's thread.
            tools.fastboot_reboot();
        }
    }
}
