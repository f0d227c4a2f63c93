/*
 * Main window code-behind: two buttons choose mode 0 or 1, a file drop hands the dropped paths to
 * main_class on a new thread, and that worker reports back through textbox_add, prog and prog2.
 * The flags, the mode and the dropped-path list are instance properties over static fields, so
 * every MainWindow instance and the worker see the same values. end_flag is true while idle and
 * gates new drops. run_flag is cleared by the stop button and polled by the worker. textbox_add,
 * prog and prog2 touch controls, so callers on the worker thread go through the Dispatcher.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using System.Windows.Threading;


namespace WpfApp5
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// True means no run is in progress. main_sub sets it false at start and back to true when
        /// it finishes, and Grid_Drop starts work only while it is true.
        /// </summary>
        private static bool _end_flag = true;
        public bool end_flag
        {
            get { return _end_flag; }
            set { _end_flag = value; }
        }

        /// <summary>
        /// Set true by main_sub when work starts. Button_stop clears it, and the worker checks it
        /// to stop listing, skip the remaining files and abandon the current file.
        /// </summary>
        private static bool _run_flag = false;
        public bool run_flag
        {
            get { return _run_flag; }
            set { _run_flag = value; }
        }

        /// <summary>
        /// 0 routes each file to henkan (encrypt) and 1 routes it to decode (decrypt). main_loop
        /// reads it once per file, so a change during a run affects the remaining files.
        /// </summary>
        private static int _mode;
        public int mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += main_window_Loaded;

            mode = 0;
            base.SizeToContent = SizeToContent.WidthAndHeight;
        }

        private void Button_Click_clear(object sender, RoutedEventArgs e)
        {

            // Switches to mode 1, which main_loop sends to decode, and appends a drop prompt using
            // selector 2.
            label_mode.Content = "復号化モード";
            mode = 1;
            textbox_add("埋め込んだファイルをD&Dしてください。", 2);
        }

        /// <summary>
        /// Same signature as textbox_add, so that method can be wrapped for Dispatcher.Invoke.
        /// </summary>
        private delegate void del_mes(string mes_del,int select);

        /// <summary>
        /// Every message goes to the console first; the selector then decides the UI effect. 1
        /// clears the text box without showing mes_val, 2 appends mes_val plus a newline and
        /// scrolls to the end, and any other value only logs.
        /// </summary>
        public void textbox_add(string mes_val,int mes_sel)
        {
            Console.WriteLine(mes_val);

            if (mes_sel == 1)
            {
                textbox_main_mes.Text = "";
            }
            else if (mes_sel == 2)
            {
                textbox_main_mes.AppendText(mes_val + Environment.NewLine);
                textbox_main_mes.ScrollToEnd();
            }
        }
        private void start_thread()
        {
            // Runs on the thread started by Grid_Drop. Each drop gets a fresh main_class, so its
            // file list starts empty.
            main_class main_class = new main_class(this);
            main_class.main_sub();


        }

        private void main_window_Loaded(object sender, EventArgs e)
        {
        }

        private void textbox_count_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void thread_start()
        {
        }

        private void Button_Click_paste(object sender, RoutedEventArgs e)
        {
         

            // Switches to mode 0, which main_loop sends to henkan, and appends the same drop
            // prompt.
            label_mode.Content = "暗号化モード";
            mode = 0;


            textbox_add("埋め込んだファイルをD&Dしてください。", 2);
        }

        private void Grid_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Accepts only file drops (with conversion allowed) and shows the copy cursor; any
            // other data shows no-drop. Handled stops the event from routing further.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Static backing field, so main_class reads the same dropped paths through its MainWindow
        /// reference.
        /// </summary>
        private static string[] _strFileName;
        public string[] strFileName
        {


            get { return _strFileName; }
            set { _strFileName = value; }

        }
        

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            // Replaces the path list on every drop, even while a run is active. main_sub iterates
            // this property.
            strFileName = (string[])e.Data.GetData(DataFormats.FileDrop, false);


            // Starts a worker only when the first path is non-empty and no run is active. A drop
            // during a run only updates strFileName.
            if (string.IsNullOrEmpty(strFileName[0]) == false && end_flag == true)
            {
                // The job runs off the UI thread so the window stays responsive. The worker
                // reaches back to the UI only through Dispatcher.Invoke.
                Thread th = new Thread(start_thread);
                th.Start();
            }

         
        }

        private void start_thread3()
        {
          

        }

        private void start_thread4()
        {


        }
        private void Button_update(object sender, RoutedEventArgs e)
        {
          
        }

        private void Button_list(object sender, RoutedEventArgs e)

        {
          
        }


        private String config_text_read(string keyword)
        {

            // Returns an empty string when the key is missing, because GetValues then returns null
            // and indexing it throws, or when the lookup fails for any other reason. The error
            // goes only to the console.
            string out_str = "";
            try
            {

                out_str =
                       System.Configuration.ConfigurationManager.AppSettings.GetValues(keyword)[0];

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            return out_str;
        }





        private void Button_stop(object sender, RoutedEventArgs e)
        {
            // Requests a stop: the worker sees run_flag false at its next check. Setting end_flag
            // true here re-enables drops at once, before the worker has finished.
            run_flag = false;
            end_flag = true;
        }

        /// <summary>
        /// Drives prog_dec, the bar main_loop uses to count files. Selector 1 sets Minimum, 2 sets
        /// Maximum, and 3 sets Value only when it does not exceed Maximum, so an overshoot leaves
        /// the bar unchanged. Exceptions are appended to the text box.
        /// </summary>
        public void prog2(int value, int select_c)
        {
            try
            {

                if (select_c == 1)
                {
                    prog_dec.Minimum = value;
                }
                if (select_c == 2)
                {
                    prog_dec.Maximum = value;

                }
                if (select_c == 3 && prog_dec.Maximum >= value)
                {
                    prog_dec.Value = value;
                }

            }
            catch (Exception ex)
            {
                textbox_add(ex.Message + ex.StackTrace, 2);

            }
        }








        /// <summary>
        /// Same selector scheme as prog2, but for prog_size, which henkan and decode use to show
        /// progress inside a single file larger than 1 MB.
        /// </summary>
        public void prog(int value, int select_c)
        {
            try
            {

                if (select_c == 1)
                {
                    prog_size.Minimum = value;
                }
                if (select_c == 2)
                {
                    prog_size.Maximum = value;

                }
                if (select_c == 3 && prog_size.Maximum >= value)
                {
                    prog_size.Value = value;
                }

            }
            catch (Exception ex)
            {
                textbox_add(ex.Message + ex.StackTrace, 2);

            }
        }






        
        private void Button_ver(object sender, RoutedEventArgs e)
        {

            System.Windows.MessageBox.Show("ファイル暗号化君 ver1.0.4", "");

        }

        private void textbox_main_mes_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void check_m3u8_mes_Checked(object sender, RoutedEventArgs e)
        {
           
        }

        private void Button_Click_setting(object sender, RoutedEventArgs e)
        {
            // Opens the settings window without blocking. Its parameterless constructor loads the
            // config values, and closing it saves them.
            Window1 w1 = new Window1();
            w1.Show();

        }
    }




}
