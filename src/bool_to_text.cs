/*
 * Converts flags to and from the "1"/"0" text stored in appSettings.
 */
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
            // Starts as false, so "0", null, empty or any other text all give false; only "1"
            // gives true.
            bool out_bool = false;
            if (text == "1")
            {
                out_bool = true;
            }
            if (text == "0")
            {
                out_bool = false;
            }

            return out_bool;
        }

        public static string to_st(bool flag)
        {
            // Produces "1" for true and "0" for false, which to_bool maps back.
            string out_str = "0";
            if (flag == true)
            {
                out_str = "1";
            }
            if (flag == false)
            {
                out_str = "0";
            }

            return out_str;
        }
    }


}
