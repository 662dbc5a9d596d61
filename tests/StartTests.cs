/*
 * Drives the plugin through Plugin.Run, which takes a sequence of commands and returns the text
 * they produce. The tests then check that text and the files written under Plugin.Folder. The
 * constructor calls Plugin.Clean before each test. The last test makes two Run calls in order, and
 * the second login reads back what the first run's logoff saved.
 */
using System;
using System.IO;
using Xunit;

namespace MiniPK.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Saved options file whose OPT entries the logoff test counts after the first run.
        /// </summary>
        private static readonly string Options = Path.Combine(Plugin.Folder, "Test-Kestrel.xml");

        public StartTests()
        {
            Plugin.Clean();
        }

        [Fact]
        public void StartBuildsTheViewJoinsItsEventsAndKeepsItsFilesBesideTheDll()
        {
            // Plugin.Login comes last, so the shows and the click are checked before any character
            // has logged in.
            string output = Plugin.Run("show txtMonarchURL", "show lstPlayers", "click chkFilterSpam", Plugin.Login);

            Assert.Contains("txtMonarchURL: text=Your Monarch URL", output);
            Assert.Contains("lstPlayers: rows=0", output);
            Assert.Contains("chat: MiniPK: Spam filter multiple chat instances of the same text.", output);
            Assert.DoesNotContain("Error in Startup", output);
            Assert.Contains("chat: MiniPK: Loading local: " + Path.Combine(Plugin.Folder, Plugin.Me + ".xml") + "\n", output);
        }

        [Fact]
        public void FirstLoginKeepsTheDefaultsOpensTheLogGreetsAndStartsTheTimer()
        {
            string output = Plugin.Run(Plugin.Login, "player Bob 10.5 20 Zed Lord Zed", "show chkEchoPlayer", "show chkSortPlayers",
                "show btnImperil", "move Bob 11 20", "wait 3", "show lstPlayers");

            Assert.DoesNotContain("Error in", output);
            Assert.Contains("chat: MiniPK by Kestrel", output);
            Assert.Contains("chkEchoPlayer: checked=True", output);
            Assert.Contains("chkSortPlayers: checked=False", output);
            Assert.Contains("btnImperil: background=100667856 image=100668293", output);
            Assert.Equal("1.0n 0.0e", Plugin.Row(output, "Bob")[3]);
            // The log file name carries the current local date as yyyyMMdd, so the test reads the
            // log for the day the run happened.
            string log = File.ReadAllText(Path.Combine(Plugin.Folder, "Log" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("MiniPK : Character Login: Kestrel", log);
        }

        [Fact]
        public void LogoffSavesOptionsAndMonarchsThatTheNextLoginReadsBack()
        {
            Plugin.Run(Plugin.Login, "player Bob 10.5 20 Zed Lord Zed", "click chkSortPlayers", "click chkEchoPlayer",
                "edit txtAFKPassword sesame", "click chkHotButtons", "spell 2074 5555 Gossamer Flesh", "cast 2074",
                "click btnHotButton3", "logoff");
            // Splitting on the tag yields one more piece than there are tags, hence the minus one.
            Assert.Equal(33 + 6, File.ReadAllText(Options).Split(new[] { "<OPT " }, StringSplitOptions.None).Length - 1);

            string output = Plugin.Run(Plugin.Login, "show chkSortPlayers", "show chkEchoPlayer", "show txtAFKPassword",
                "show btnHotButton3", "show lstMonarchs");

            Assert.Contains("chkSortPlayers: checked=True", output);
            Assert.Contains("chkEchoPlayer: checked=False", output);
            Assert.Contains("txtAFKPassword: text=sesame", output);
            // The expected image is the spell icon 5555 with the 0x06000000 bits set by OR.
            Assert.Contains("btnHotButton3: background=100667856 image=" + (5555 | 0x06000000), output);
            Assert.Contains("0: |100674707 ; " + Plugin.Id(3) + " {Yellow} ; Zed {Yellow} ; W", output);
        }
    }
}
