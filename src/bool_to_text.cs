using System.Windows;
using System.Windows.Controls;
using System.IO.Compression;

using System.Security.Cryptography;
using System.Net.Mail;

namespace WpfApp5
{
    public class bool_to_text
    {
        public static bool to_bool(string text)
        {
            bool debug_flag = false;
            if (text == "1")
            {
                debug_flag = true;
            }
            if (text == "0")
            {
                debug_flag = false;
            }

            return debug_flag;
        }

        public static string to_st(bool text)
        {
            string out_str = "0";
            if (text == true)
            {
                out_str = "1";
            }
            if (text == false)
            {
                out_str = "0";
            }

            return out_str;
        }
    }


}
