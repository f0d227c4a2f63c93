/*
 * Tests that boolean options survive conversion to text and back, and that the built application's
 * config file ships the expected default values.
 */
using System.Configuration;
using System.IO;
using WpfApp5;
using Xunit;

public class settings_tests
{
    // 設定画面が to_st で書き、main_class が to_bool で読む二つの削除オプション
    [Fact]
    public void flags_round_trip_and_unknown_text_reads_false()
    {
        Assert.True(bool_to_text.to_bool(bool_to_text.to_st(true)));
        Assert.False(bool_to_text.to_bool(bool_to_text.to_st(false)));
        // Empty text reads as false, so a blank value leaves the option off.
        Assert.False(bool_to_text.to_bool(""));
    }

    // 設定画面と暗号化が読む三つのキーが、ビルドされた ファイル暗号化君.exe.config にある
    [Fact]
    public void built_config_holds_the_three_keys()
    {
        string exe = Path.Combine(Path.GetDirectoryName(typeof(bool_to_text).Assembly.Location), "ファイル暗号化君.exe");
        // A missing key makes the indexer return null, so the test fails at .Value.
        KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings;

        Assert.Equal("", settings["パスワード"].Value);
        Assert.True(bool_to_text.to_bool(settings["削除時にゴミ箱を使う"].Value));
        Assert.False(bool_to_text.to_bool(settings["暗号化復号化時に元ファイルを自動削除"].Value));
    }
}
