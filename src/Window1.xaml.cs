/*
 * Settings window for the three appSettings entries main_class reads: the recycle-bin flag, the
 * auto-delete flag and the password. Opening it copies the stored values into the check boxes and
 * the password box, and closing it writes them back; the booleans are stored as "1"/"0" through
 * bool_to_text. Both reading and writing happen only when the exe config file exists in the
 * current working directory. A file picker can replace the password with the MD5 hex digest of a
 * chosen file.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp5
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        private MainWindow _main_window;


        public Window1()
        {
            InitializeComponent();
            // Check-box changes are written to the config only when this window closes, so
            // main_class sees them only for files processed after that.
            this.Closed += window1_Closed;

            read_config_file();
        }

        public Window1(MainWindow Window)
        {
            _main_window = Window;

          
        }

        private void window1_Closed(object sender, EventArgs e)
        {
            save_config_file();
        }

        private void save_config_file()
        {
            if (File.Exists("./ファイル暗号化君.exe.Config"))
            {
                try
                {
                    // Opens the running exe's config for editing; ConfigurationManager.AppSettings
                    // itself is read-only.
                    Configuration cfg =
                        System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    AppSettingsSection aps = cfg.AppSettings;
                    // The indexer yields null for a key absent from the file, so a missing key
                    // throws here and the catch below reports it.
                    aps.Settings["削除時にゴミ箱を使う"].Value = bool_to_text.to_st(check_gomi.IsChecked.Value);
                    aps.Settings["暗号化復号化時に元ファイルを自動削除"].Value = bool_to_text.to_st(check_auto_del.IsChecked.Value);
                    aps.Settings["パスワード"].Value = textbox_pass.Text;


                    // Modified writes only the settings that changed. RefreshSection then drops
                    // the cached appSettings, so later ConfigurationManager reads in main_class
                    // see the new values.
                    cfg.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                }
                catch (Exception ee)
                {
                    MessageBox.Show("config書き込みでエラー：" + ee.Message, "");
                }

            }
            else
            {
                MessageBox.Show("exe.Configが無いです。", "");

            }
        }

        private void read_config_file()
        {
            if (File.Exists("./ファイル暗号化君.exe.Config"))
            {
                try
                {

                    // Reads through the cached ConfigurationManager view. GetValues returns null
                    // for a missing key, so value[0] throws and the catch reports it.
                    var appSettings = ConfigurationManager.AppSettings;
                    string[] value;

                    value = appSettings.GetValues("削除時にゴミ箱を使う");
                    // Only the text "1" checks the box; any other stored text unchecks it.
                    check_gomi.IsChecked= bool_to_text.to_bool(value[0]);

                    value = appSettings.GetValues("暗号化復号化時に元ファイルを自動削除");
                    check_auto_del.IsChecked=bool_to_text.to_bool(value[0]);

                    value = appSettings.GetValues("パスワード");
                    textbox_pass.Text =value[0];
                }
                catch (Exception ee)
                {
                    MessageBox.Show("config書き込みでエラー：" + ee.Message, "");
                }

            }
            else
            {
                MessageBox.Show("exe.Configが無いです。", "");

            }

        }

        private void open_folder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "ファイルを選択してください";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {

                    // Opened read-only with read sharing, so a file that other processes are
                    // reading can still be hashed.
                    var fs = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                    var csp = new MD5CryptoServiceProvider();
                    // Hashes the whole file content with MD5; the 16-byte digest becomes the
                    // password.
                    var hash = csp.ComputeHash(fs);
                    csp.Clear();
                    fs.Close();
                    

                   

                    // BitConverter gives upper-case bytes joined by dashes, e.g. AB-01-FF.
                    // Lower-casing and removing the dashes gives ab01ff, so a 16-byte digest
                    // becomes a 32-character password.
                    textbox_pass.Text = BitConverter.ToString(hash).ToLower().Replace("-", "");


                }
                catch (Exception ee)
                {
                    MessageBox.Show("exe.Configが無いです。", "");

                }



            }


        }

        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Writes the password to the config on each text change, in the same way as
            // save_config_file. Errors are swallowed, so typing is not interrupted by a dialog.
            if (File.Exists("./ファイル暗号化君.exe.Config"))
            {
                try
                {
                    Configuration cfg =
                        System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    cfg.AppSettings.Settings["パスワード"].Value = textbox_pass.Text;
                    cfg.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                }
                catch (Exception ee)
                {
                    
                }

            }
        }

        private void check_gomi_Copy_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
