/*
 * Runs one encrypt or decrypt job for MainWindow on a worker thread. main_sub expands the dropped
 * paths, searching folders recursively, into a file list. main_loop then hands each file to henkan
 * in mode 0, which writes path.encrypt, or to decode in mode 1, which strips .encrypt. Both derive
 * an AES key and IV from the configured password with a fixed salt and stream the file in
 * 1024-byte chunks. Depending on config, they may then delete the source. Every UI update goes
 * through the window's Dispatcher, and run_flag is polled between entries, files and chunks so the
 * stop button can interrupt.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Text.RegularExpressions;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

using System.Security.Cryptography;
using System.Net.Mail;
using System.Configuration;
using Microsoft.VisualBasic.FileIO;

namespace WpfApp5
{
    public class main_class
    {
        /// <summary>
        /// Source of the mode, flags and dropped paths, and target of every progress and message
        /// update.
        /// </summary>
        private MainWindow _main_window;

        /// <summary>
        /// Collects file paths from direct drops and from folder_get, in drop order. It lives only
        /// for one run, because MainWindow builds a new main_class per drop.
        /// </summary>
        ArrayList files_Arraylists = new ArrayList();

        public main_class(MainWindow Window)
        {
            _main_window = Window;
        }

        /// <summary>
        /// Matches textbox_add so it can be passed to Dispatcher.Invoke.
        /// </summary>
        private delegate void del_mes(string mes_del,int select);

        public void main_sub()
        {

            _main_window.run_flag = true;
            _main_window.end_flag = false;

            var w = new Stopwatch();
            w.Start();

            // Each entry may be a file, which is queued, or a folder, which is searched. Entries
            // that are neither are skipped without a message.
            foreach (string vs in _main_window.strFileName)
            {
                if (File.Exists(vs))
                {
                    files_Arraylists.Add(vs);
                }
                if (Directory.Exists(vs))
                {
                    folder_get(vs);
                }

                // A stop pressed while listing ends the listing early. main_loop then breaks
                // before processing any file, because run_flag is still false.
                if (_main_window.run_flag != true)
                {
                    break;
                }
            }

            //非同期で処理すると時間かかるのでやめる
            if (files_Arraylists.Count > 0)
            {
                // main_loop returns only after every file has been handled or skipped, so the
                // elapsed time below covers the whole job.
                main_loop(files_Arraylists);
            }

            try
            {


                // 経過時間を取得
                w.Stop();
                System.TimeSpan ts = w.Elapsed;
                string time_str = "";
                // Only non-zero hour and minute parts are included, and milliseconds are used only
                // when the seconds part is 0. For example, 1 h 0 min 5 s gives "1時間5秒", 2 min 0.3
                // s gives "2分300ミリ秒", and 0.25 s gives "250ミリ秒".
                if (ts.Hours != 0)
                {
                    time_str = time_str + ts.Hours + "時間";
                }
                if (ts.Minutes != 0)
                {
                    time_str = time_str + ts.Minutes + "分";
                }
                if (ts.Seconds != 0)
                {
                    time_str = time_str + ts.Seconds + "秒";
                }
                else
                {
                    time_str = time_str + ts.Milliseconds + "ミリ秒";
                }

                // Invoke is synchronous, so the worker waits until the UI thread has appended the
                // text.
                _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add), new object[] {  time_str , 2 } );

            }
            catch (System.Exception ex)
            {

                _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                    new object[] { ex.Message + ex.StackTrace, 2 });
            }
            // The finish message is appended even when the run was stopped.
            _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add), new object[] { "終わりました。", 2 });

            // Re-enables drops; nothing after this touches the shared flags.
            _main_window.end_flag = true;
        }

        //暗号化復号化用
        private static void GenerateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            // Saltを8bit以上にする必要がある
            string salt = "SALT_PLACEHOLDER";
            // The derivation is deterministic: the same password, fixed salt and 1000 iterations
            // always give the same key and IV. decode depends on this to rebuild the key henkan
            // used, so changing the salt, the iteration count or the order of the GetBytes calls
            // makes existing .encrypt files undecryptable.
            byte[] saltBytes = System.Text.Encoding.UTF8.GetBytes(salt);

            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, saltBytes);

            deriveBytes.IterationCount = 1000;

            // With RijndaelManaged defaults (256-bit key, 128-bit block), this takes 32 bytes for
            // the key. The IV is the next 16 bytes of the same PBKDF2 output stream, so the two
            // calls must stay in this order.
            key = deriveBytes.GetBytes(keySize / 8); //keySizeは256bit指定だが8で割る
            iv = deriveBytes.GetBytes(blockSize / 8); //blockSizeは128bit指定だが8で割る
        }

        //config.exeから読み取り
        private String config_text_read(string keyword)
        {

            // Returns an empty string when the key is missing, because GetValues returns null and
            // indexing it throws, or when the lookup fails. Values come from the appSettings cache
            // that Window1 refreshes after saving.
            string out_str = "";
            try
            {

                out_str =
                       ConfigurationManager.AppSettings.GetValues(keyword)[0];

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            return out_str;
        }
        private bool config_bool_read(string keyword)
        {

            // A missing key, a failed lookup or any text other than "1" all give false.
            bool out_bool = false;
            try
            {

                out_bool=
                       bool_to_text.to_bool( ConfigurationManager.AppSettings.GetValues(keyword)[0]);

            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message + e.StackTrace);
            }

            return out_bool;
        }
        
        //復号化
        private void decode(string path)

        {
            // The file may have vanished between listing and processing; it is reported and
            // skipped.
            if (File.Exists(path) == false)
            {
                _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                    new object[] { path + ":ファイルが存在しません。", 2 });
               
                
                return;
            }

            // Only names ending in .encrypt, in any letter case, are decrypted; others are
            // reported and skipped.
            if (Regex.IsMatch(path, @"\.encrypt$", RegexOptions.IgnoreCase) == false)
            {
                _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                    new object[] { path + ":暗号化されたファイル名ではないです。", 2 });


                return;
            }


            _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                    new object[] { path + "を複合化します。", 2 });

            // The password is read again for each file, so a change saved in the settings window
            // mid-run applies to the following files.
            string pass_str = config_text_read("パスワード");

            // pass_str is empty here, so the message shows only the suffix text.
            if (string.IsNullOrEmpty(pass_str))
            {

                _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                  new object[] { pass_str + ":パスワードが空です。", 2 });

                return;
            }

            // Strips the suffix in any case, e.g. "a.txt.ENCRYPT" becomes "a.txt". FileMode.Create
            // below overwrites an existing file of that name.
            string decode_file_name = Regex.Replace(path, @"\.encrypt$", "", RegexOptions.IgnoreCase);

            // Declared outside try so the finally block can close whichever of them were opened.
            // done_flag turns true only after the whole stream has been read.
            FileStream writeFileStream = null;
            FileStream readFileStream = null;
            CryptoStream cryptoStream = null;
            ICryptoTransform decrypt = null;
            int size_int=0;

            bool prog_flag = false;
            bool done_flag = false;

            try
            {
                // Default settings (AES-sized 128-bit block, 256-bit key, CBC, PKCS7) match those
                // henkan uses, which decryption relies on.
                RijndaelManaged rijndael = new RijndaelManaged();

                byte[] key, iv;
                GenerateKeyFromPassword(pass_str, rijndael.KeySize, out key, rijndael.BlockSize, out iv);

                rijndael.Key = key;
                rijndael.IV = iv;

                readFileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                decrypt = rijndael.CreateDecryptor();
                // Decrypts while reading. The padding of the last block is checked and removed at
                // the end of the stream, so a wrong password usually surfaces as an exception
                // there, which the catch reports.
                cryptoStream = new CryptoStream(readFileStream, decrypt, CryptoStreamMode.Read);

                writeFileStream = new FileStream(decode_file_name, FileMode.Create, FileAccess.Write);

                int readLen;
                byte[] buffer = new byte[1024];


                //ファイルサイズで分岐する。1MB以下ならスルー
                FileInfo fcInfo = new System.IO.FileInfo(path);
                Int64 length = fcInfo.Length;

                size_int= (int)length;

                // 1,048,576 bytes (1 MiB). Files up to this size get no per-file progress updates.
                Int64 prog_disable_num = 1048576;

                prog_flag = false;

                if (length > prog_disable_num)
                {
                    prog_flag = true;
                }

                //プログレスバー初期化
                if (prog_flag)
                {
                    // Selector 1 sets the bar's Minimum to 0 and selector 2 sets its Maximum to
                    // the file length.
                    _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog(0, 1); }));
                    _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog(size_int, 2); }));
                }

                int prog_read = 0;

                while ((readLen = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    writeFileStream.Write(buffer, 0, readLen);


                    // On stop, the streams are closed and the method returns. The finally block
                    // still runs, but because run_flag is false it keeps the partial output, and
                    // the progress fill and auto-delete after it are not reached.
                    if(_main_window.run_flag==false)
                    {
                        writeFileStream.Close();
                        writeFileStream.Dispose();
                        readFileStream.Close();
                        readFileStream.Dispose();
                        cryptoStream.Close();
                        cryptoStream.Dispose();
                        decrypt.Dispose();

                        return;//中断
                    }

                    //プログレスバー表示
                    if (prog_flag)
                    {
                        // The lambda runs synchronously on the UI thread and updates the captured
                        // running total. For example, three full chunks make prog_read 3072.
                        _main_window.Dispatcher.Invoke(new Action(() => {  prog_read=prog_read+ readLen;  _main_window.prog(prog_read, 3); }));
                    }

                }

                done_flag = true;

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message + ex.StackTrace);

                //停止による中断でなければ失敗を表示する
                if (_main_window.run_flag)
                {
                    _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                        new object[] { ex.Message + ex.StackTrace, 2 });
                }
            }
            finally
            {

                // writeFileStream is closed before the delete so its handle is released first. Any
                // exception here, including from a stream still null because opening failed, is
                // swallowed.
                try
                {
                    writeFileStream.Close();
                    writeFileStream.Dispose();
                    //失敗した復号化の出力は残さない
                    if (done_flag == false && _main_window.run_flag)
                    {
                        // Removes incomplete output only after a genuine failure, not after a
                        // stop.
                        File.Delete(decode_file_name);
                    }
                    readFileStream.Close();
                    readFileStream.Dispose();
                    cryptoStream.Close();
                    cryptoStream.Dispose();
                    decrypt.Dispose();
                }
                catch (Exception)
                { }

            }

            if (prog_flag)
            {
                // Sets the bar to its Maximum at the end.
                _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog(size_int, 3); }));
            }

            // The source is deleted only after a complete decryption and only when the auto-delete
            // setting is "1". The setting is re-read for each file.
            if (done_flag && config_bool_read("暗号化復号化時に元ファイルを自動削除"))
            {
                //元ファイルを削除
                if (File.Exists(path))
                {
                    try
                    {

                        // With the recycle-bin setting on, the Microsoft.VisualBasic FileSystem
                        // call moves the file to the recycle bin, showing only error dialogs and
                        // ignoring a cancel. Otherwise the file is deleted permanently.
                        if (config_bool_read("削除時にゴミ箱を使う"))
                        {
                            FileSystem.DeleteFile(path,
                                UIOption.OnlyErrorDialogs,
                                RecycleOption.SendToRecycleBin,
                                UICancelOption.DoNothing);

                        }
                        else
                        {
                            File.Delete(path);
                        }



                    }
                    catch (System.Exception ex)
                    {

                        // A failed delete is reported but does not affect the next file.
                        _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                         new object[] { ex.Message + ex.StackTrace, 2 });
                    }
                }
            }



        }


        private void henkan(string path)

        {


            // The password is checked before the suffix, so every file is skipped with a message
            // while no password is stored.
            string pass_str = config_text_read("パスワード");


            //空だったら終わる
            if (string.IsNullOrEmpty(pass_str))
            {

                _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                  new object[] { pass_str + ":パスワードが空です。", 2 });

                return ;
            }


            // Files already ending in .encrypt are skipped, so re-dropping a folder does not
            // encrypt earlier outputs again.
            if (Regex.IsMatch(path, @"\.encrypt$", RegexOptions.IgnoreCase) == true)
            {
                _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                    new object[] { path + ":既に暗号化されたファイル名なのでスルーします。", 2 });

                return ;
            }

            _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                    new object[] { path + "を暗号化します。", 2 });


            // Output sits next to the input, e.g. "a.txt" becomes "a.txt.encrypt". FileMode.Create
            // overwrites it if it exists.
            string encode_file_name = path + ".encrypt";

            RijndaelManaged rijndael = new RijndaelManaged();

            FileStream writeFileStream = null;
            FileStream readFileStream = null;
            CryptoStream cryptoStream = null;

            ICryptoTransform encryptor = null;

            bool prog_flag=false;
            bool done_flag = false;

            int prog_read = 0;
            int size_int = 0;

            try
            {

                byte[] key, iv;
                GenerateKeyFromPassword(pass_str, rijndael.KeySize, out key, rijndael.BlockSize, out iv);

                rijndael.Key = key;
                rijndael.IV = iv;

                // Data flows from readFileStream, through cryptoStream (encryption), into
                // writeFileStream.
                writeFileStream = new FileStream(encode_file_name, FileMode.Create, FileAccess.Write);
                encryptor = rijndael.CreateEncryptor();
                cryptoStream = new CryptoStream(writeFileStream, encryptor, CryptoStreamMode.Write);

                readFileStream = new FileStream(path, FileMode.Open, FileAccess.Read);

                int readLen = 0;
             
                byte[] buffer = new byte[1024];

                //1MB以下だったらプログレスバーはスルー。明らかにプログレスバーで速度が落ちる
                FileInfo fcInfo = new System.IO.FileInfo(path);

                Int64 length = fcInfo.Length;
                Int64 mili = length / 100; //1%

                size_int = (int)mili;

                Int64 prog_disable_num = 1048576; //1MB

                // Same 1 MiB threshold as decode.
                if (prog_disable_num < length)
                {
                    prog_flag = true;
                }

                //プログレスバー初期化
                if (prog_flag)
                {
                    _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog(0, 1); }));
                    _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog(size_int, 2); }));
                }


                prog_read = 0;

                while ((readLen = readFileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    cryptoStream.Write(buffer, 0, readLen);

                    // On stop, the streams are closed and the method returns without
                    // FlushFinalBlock. The finally block runs, the partial .encrypt file is left
                    // in place, and the progress fill and auto-delete are not reached.
                    if(_main_window.run_flag==false)
                    {
                        readFileStream.Close();
                        readFileStream.Dispose();
                        writeFileStream.Close();
                        writeFileStream.Dispose();
                        cryptoStream.Close();
                        cryptoStream.Dispose();
                        encryptor.Dispose();
                        return;//中断
                    }
                    
                    //プログレスバー表示
                    if (prog_flag)
                    {
                        // readLen / 100 is taken on the UI thread inside a synchronous Invoke, so
                        // it uses the length of the chunk just written.
                        _main_window.Dispatcher.Invoke(new Action(() => { int read_mili = readLen / 100; prog_read = prog_read + read_mili; _main_window.prog(prog_read, 3); }));
                    }
                }

                // Writes the last block with PKCS7 padding. For example, a 1000-byte file becomes
                // 1008 bytes, 63 blocks of 16. This must run before done_flag is set, or the
                // output would lack its final block.
                cryptoStream.FlushFinalBlock();
                done_flag = true;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message + ex.StackTrace);

                //停止による中断でなければ失敗を表示する
                if (_main_window.run_flag)
                {
                    _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                        new object[] { ex.Message + ex.StackTrace, 2 });
                }

            }
            finally
            {

                // Exceptions from closing, including from streams still null, are swallowed.
                // Unlike decode, a failed encryption leaves its output file in place.
                try
                {
                    readFileStream.Close();
                    readFileStream.Dispose();
                    writeFileStream.Close();
                    writeFileStream.Dispose();
                    cryptoStream.Close();
                    cryptoStream.Dispose();
                    encryptor.Dispose();
                }
                catch (Exception)
                { }


            }
            // Sets the bar to its Maximum (length / 100) at the end.
            if (prog_flag)
            {
                _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog(size_int, 3); }));
            }

            // Same deletion rule as decode: only after a complete encryption and only with the
            // auto-delete setting on.
            if (done_flag && config_bool_read("暗号化復号化時に元ファイルを自動削除")==true)
            {
                //元ファイルを削除
                if (File.Exists(path))
                {
                    try
                    {

                        // Recycle-bin or permanent delete, chosen by the setting exactly as in
                        // decode.
                        if (config_bool_read("削除時にゴミ箱を使う"))
                        {
                            FileSystem.DeleteFile(path,
                                UIOption.OnlyErrorDialogs,
                                RecycleOption.SendToRecycleBin,
                                UICancelOption.DoNothing);

                        }
                        else
                        {
                            File.Delete(path);
                        }



                    }
                    catch (System.Exception ex)
                    {

                        _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                         new object[] { ex.Message + ex.StackTrace, 2 });
                    }
                }
            }

       

        }


        private void main_loop(ArrayList files)
        {

            //プログレスバー初期化
            if (files.Count > 1)
            {
                // Minimum 0 and Maximum equal to the file count, so the bar reads as files started
                // out of files total.
                _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog2(0, 1); }));
                _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog2(files.Count, 2); }));
            }
            string path;

            int count = 0;
            foreach (var item in files)
            {
                //停止されたら残りのファイルは処理しない
                if (_main_window.run_flag != true)
                {
                    break;
                }

                count++;

                //プログレスバー値設定
                if (files.Count > 1)
                {
                    // count is captured by the lambda, and because Invoke is synchronous the bar
                    // shows the value for this file.
                    _main_window.Dispatcher.Invoke(new Action(() => { _main_window.prog2(count, 3); }));
                }


                path = item.ToString();

                // Any mode other than 0 or 1 leaves the file untouched.
                if (_main_window.mode == 0)
                {
                    henkan(path);
                }
                if (_main_window.mode == 1)
                {
                    decode(path);
                }
            }

        }



        //フォルダだった場合再帰的に探索
        private void folder_get(string folder_path)
        {
            string[] filePaths;
            try
            {
                // Lists files in all subfolders in one call. If any subfolder cannot be read, the
                // whole call throws, and nothing from this folder is queued.
                filePaths = Directory.GetFiles(folder_path, "*", System.IO.SearchOption.AllDirectories);
            }
            catch (System.Exception ex)
            {
                //アクセスできないサブフォルダなどがあると例外になる
                _main_window.Dispatcher.Invoke(new del_mes(_main_window.textbox_add),
                    new object[] { ex.Message + ex.StackTrace, 2 });
                return;
            }
            foreach (string item in filePaths)
            {
                // Each listed path is checked again as a file before it is queued.
                if (File.Exists(item))
                {
                    files_Arraylists.Add(item);
                }

                // A stop ends the listing early; main_loop then processes nothing, because
                // run_flag stays false.
                if(_main_window.run_flag!=true)
                {
                    break;
                }

            }

        }

    }


}
