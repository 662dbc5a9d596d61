/*
 * Plays scripted host lines through the MiniPK plug-in and checks its chat handling: the game-text
 * log file, the spam filter, the slash-command shortcuts, PKafk mode with its logout triggers and
 * password tells, auto-PKafk and the monarch URL line. Most tests hand a whole script to
 * Plugin.Run and search the returned transcript. Tests that must reach a private plug-in field
 * between lines open a Session themselves and play one line at a time. xUnit builds a new instance
 * for each test, so the constructor's Plugin.Clean runs before every test and no options, monarch
 * lists or logs carry over.
 */
using System;
using System.IO;
using Xunit;

namespace MiniPK.Tests
{
    public class ChatTests
    {
        public ChatTests()
        {
            Plugin.Clean();
        }

        /// <summary>
        /// Builds a chat line in the form the tests use: a colour number, the channel in brackets,
        /// a Tell link for the speaker Sam, then the quoted text. For example, Says(4, "General",
        /// "hi") gives chat 4 [General] &lt;Tell:IIDString:1:Sam&gt;Sam&lt;\Tell&gt; says, "hi".
        /// The log is expected to record Sam as the Speaker and only the part from "says," onward
        /// as the Text.
        /// </summary>
        private static string Says(int color, string channel, string text)
        {
            return "chat " + color + " [" + channel + "] <Tell:IIDString:1:Sam>Sam<\\Tell> says, \"" + text + "\"";
        }

        [Fact]
        public void ChatLogKeepsChannelSpeakerAndTextButLeavesOutIgnoredLines()
        {
            // The first General line is sent before chkLogGameText is clicked, so it must not
            // reach the log. After the five ignore boxes are ticked, the same kinds of lines are
            // sent again and must be left out, as must the spell-expired line. The Fellowship line
            // at the end is covered by no ignore box and must still be logged.
            Plugin.Run(Plugin.Login, Says(4, "General", "first general"), "click chkLogGameText", Says(4, "General", "hello all"),
                Says(4, "Trade", "wts sword"), Says(4, "LFG", "lfg"), "chat 17 You say, \"Zojak Tugorae\"", "chat 0 You evade Bob's attack.",
                "click chkIgnoreGeneral", "click chkIgnoreTrade", "click chkIgnoreLFG", "click chkIgnoreSpellWords", "click chkIgnoreEvades",
                Says(4, "General", "ignored"), Says(4, "Trade", "ignored"), Says(4, "LFG", "ignored"), "chat 17 You say, \"Zojak Ferahl\"",
                "chat 0 You evade Ann's attack.", "chat 7 The spell Strength Other VI has expired.", Says(19, "Fellowship", "kept"));

            // The log is read from the file named "Log" plus today's date in yyyyMMdd form, in the
            // folder beside the plug-in.
            string log = File.ReadAllText(Path.Combine(Plugin.Folder, "Log" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("Channel:General  Speaker:Sam  Text:says, \"hello all\"", log);
            Assert.Contains("Channel:Trade  Speaker:Sam  Text:says, \"wts sword\"", log);
            Assert.Contains("Channel:LFG  Speaker:Sam  Text:says, \"lfg\"", log);
            // A line with no bracketed channel and no Tell link is logged with empty Channel and
            // Speaker fields.
            Assert.Contains("Channel:  Speaker:  Text:You say, \"Zojak Tugorae\"", log);
            Assert.Contains("Text:You evade Bob's attack.", log);
            Assert.Contains("Channel:Fellowship  Speaker:Sam  Text:says, \"kept\"", log);
            // Each of these words appears only in lines sent before logging was on, or after the
            // matching ignore box was ticked. A match would mean a line was logged that should
            // have been dropped.
            foreach (string left in new[] { "first general", "ignored", "Ferahl", "Ann's", "expired" })
            {
                Assert.DoesNotContain(left, log);
            }

            // A log writer that fails tells of it once and logs no more.
            StringWriter output = new StringWriter();
            DecalHost.Session session = Plugin.Open(output);
            session.Play(Plugin.Login);
            ((StreamWriter)Plugin.Field(session, "LogFileWriter").GetValue(session.Plugin)).Close();
            session.Play("click chkLogGameText");
            session.Play(Says(4, "General", "hello all"));
            session.Play(Says(4, "General", "hello again"));
            // Two lines are logged after the writer closes, yet exactly one error line is
            // expected, so the second write must neither report again nor fail loudly.
            Assert.Single(output.ToString().Split('\n'), line => line.StartsWith("chat: MiniPK Error in WriteLogFile:"));
        }

        [Fact]
        public void SpamFilterEatsAGeneralOrTradeLineSeenInTheLastTen()
        {
            // The 14 slots hold the login, the option click, a Trade "spam" line, ten different
            // General lines and the same Trade "spam" again. The loop fills slots 3 to 12, so ten
            // other lines come between the two copies and the repeat is no longer among the last
            // ten; nothing may be eaten.
            string[] lines = new string[14];
            lines[0] = Plugin.Login;
            lines[1] = "click chkFilterSpam";
            lines[2] = Says(4, "Trade", "spam");
            for (int i = 3; i < 13; i++) lines[i] = Says(4, "General", "line " + i);
            lines[13] = Says(4, "Trade", "spam");
            string output = Plugin.Run(lines);
            Assert.DoesNotContain("eaten", output);

            // "buy" appears on General and then on Trade, so the Trade copy must be eaten. The two
            // Fellowship copies must pass, because the filter works only on General and Trade.
            output = Plugin.Run(Plugin.Login, "click chkFilterSpam", Says(4, "General", "buy"), Says(4, "Trade", "buy"),
                Says(19, "Fellowship", "buy"), Says(19, "Fellowship", "buy"));
            // Splitting on "eaten:" gives one more piece than there are matches, so subtracting
            // one counts them; exactly one line is expected to be eaten.
            Assert.Equal(1, output.Split(new[] { "eaten:" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("eaten: [Trade]", output);
        }

        [Fact]
        public void ShortcutsSendTheirCommandsOnlyWithTheirOptionOn()
        {
            string[] typed = { "type /mansion", "type /town", "type /home", "type /house", "type /guid" };
            // All five shortcut options are still off, so each typed command must pass through
            // untouched, with no command sent and nothing eaten.
            string output = Plugin.Run(Plugin.Login, typed[0], typed[1], typed[2], typed[3], typed[4]);
            Assert.DoesNotContain("command:", output);
            Assert.DoesNotContain("eaten", output);

            // Selecting Kestrel makes my own character the selection, so /guid is expected to
            // report Plugin.Me.
            output = Plugin.Run(Plugin.Login, "select Kestrel", "click chkMansion", "click chkHomeTown", "click chkHome", "click chkHouse",
                "click chkGUID", typed[0], typed[1], typed[2], typed[3], typed[4]);
            // Each expected pair shows the sent command directly followed by the eating of the
            // typed shortcut. /home and /house are both expected to send the same house recall.
            Assert.Contains("command: /house mansion_recall\neaten: /mansion", output);
            Assert.Contains("command: /allegiance hometown\neaten: /town", output);
            Assert.Contains("command: /house recall\neaten: /home", output);
            Assert.Contains("command: /house recall\neaten: /house", output);
            Assert.Contains("chat: MiniPK Target GUID=" + Plugin.Me + "\neaten: /guid", output);
        }

        [Fact]
        public void PkafkLogsOutFromHostilesDeathTapersAndFellowshipSpamAtMostEveryTwoSeconds()
        {
            // Fid is registered as a monarch with status F. The test expects no AFKTARGET call for
            // Fay, who serves Fid, nor for Ned, who stands farther off at 10.5 20.5.
            Plugin.Monarchs(Plugin.Monarch("Fid", Plugin.Id(3), "F"));
            // The first /pkafk is typed before chkAFK is on and must pass through with no output.
            // Each "wait 2.1" moves the clock past the two-second limit so that the next trigger
            // may log out again. The second Wes line comes with no wait.
            string output = Plugin.Run(Plugin.Login, "type /pkafk", "click chkAFK", "click chkAFKSpamHostiles", "click chkAFKLogFromSpam",
                "type /pkafk", "wait 2.1", "player Fay 10.1 20.1 Fid Lord Fid", "player Ned 10.5 20.5 Nid Lord Nid",
                "player Wes 10.1 20.1 Wid Lord Wid", "player Wes 10.2 20.2 Wid Lord Wid",
                "wait 2.1", "server 0xF7B0 event=0x1ac", "item Kestrel Misc 1 30 Taper",
                "wait 2.1", "chat 7 You hand over 1 Taper.", "wait 2.1", Says(19, "Fellowship", "AFKTARGET=Bob"),
                "chat 0 Logging off...", "wait 2.1", "server 0xF7B0 event=0x1ac", "type /pkafk");

            Assert.Contains("> type /pkafk\n> click chkAFK", output);
            Assert.Contains("3D text 'PKafk' over Kestrel (" + Plugin.Me + ") shown\nchat: MiniPK:You are now in PKafk mode", output);
            Assert.DoesNotContain("AFKTARGET=Fay", output);
            Assert.DoesNotContain("AFKTARGET=Ned", output);
            // Wes at 10.1 20.1 has an unlisted monarch, so the fellowship call names him and his
            // monarch, and a logout follows. Wes is the sixth name the host meets, so his id is
            // Id(6).
            Assert.Contains("command: /f AFKTARGET=Wes   TGUID=" + Plugin.Id(6) + "   MONARCH=Wid\nlogout\n> player Wes", output);
            // The second Wes line, sent within two seconds, must still produce the fellowship
            // call, but no logout may follow it.
            Assert.Contains("MONARCH=Wid\n> wait", output);
            Assert.Contains("> server 0xF7B0 event=0x1ac\nlogout", output);
            Assert.Contains("> chat 7 You hand over 1 Taper.\nlogout", output);
            Assert.Contains("AFKTARGET=Bob\"\nlogout", output);
            // The final server line is expected to bring no logout. Turning PKafk off must hide
            // and then dispose the 3D text, report the change and eat the typed /pkafk. Removing
            // "\r" keeps the check independent of the platform's line ending.
            Assert.EndsWith("> server 0xF7B0 event=0x1ac\n> type /pkafk\n3D text 'PKafk' over Kestrel (" + Plugin.Me + ") hidden\n3D text 'PKafk' over Kestrel (" + Plugin.Me + ") disposed\nchat: MiniPK:PKafk mode disabled.\neaten: /pkafk\n", output.Replace("\r", ""));
        }

        [Fact]
        public void PkafkTellsRunLogoffAndAfkinfoWithThePassword()
        {
            // A tell from Sam arrives on colour 3 in this form; each use appends the spoken words
            // and the closing quote.
            string tell = "chat 3 <Tell:IIDString:1:Sam>Sam<\\Tell> tells you, \"";
            // The inventory is set to 30 tapers and 80 platinum scarabs. The bare afkinfo tells,
            // one before and one after the password is set, must get no reply. Only "sesame
            // afkinfo" and "sesame logoff" may act.
            string output = Plugin.Run(Plugin.Login, "click chkAFK", "click chkLogOff", "click chkAFKInfo",
                "item Kestrel Misc 1 30 Taper", "item Kestrel Misc 1 80 Platinum Scarab", "type /pkafk", tell + "afkinfo\"",
                "edit txtAFKPassword sesame", tell + "afkinfo\"", tell + "sesame afkinfo\"", tell + "sesame logoff\"");

            Assert.Contains("afkinfo\"\n> edit txtAFKPassword sesame", output);
            // The second bare afkinfo is directly followed by the next typed line, so it was
            // ignored. The password-prefixed request replies with both counts.
            Assert.Contains("afkinfo\"\n> " + tell + "sesame afkinfo\"\ncommand: /t Sam, Plats:80  Tapers:30", output);
            Assert.Contains("sesame logoff\"\nlogout\ncommand: /t Sam, Logging Off...", output);
        }

        [Fact]
        public void AutoPkafkStartsAfterTenIdleMinutesUnlessIMovedOrPortalled()
        {
            // A move and a portal each count as activity and must stop auto-PKafk. The empty
            // action is the case where it must start.
            foreach (string action in new[] { "move Kestrel 10.2 20", "portal", "" })
            {
                Plugin.Clean();
                StringWriter output = new StringWriter();
                DecalHost.Session session = Plugin.Open(output);
                session.Play(Plugin.Login);
                session.Play("click chkAutoAFK");
                session.Play("wait 2.5");
                // Setting the private AFKLastAction eleven minutes back stands in for ten idle
                // minutes, so the next timer tick after the wait can judge the idle time.
                Plugin.Field(session, "AFKLastAction").SetValue(session.Plugin, DateTime.Now.AddMinutes(-11));
                session.Play(action);
                session.Play("wait 2.5");

                // The PKafk message must appear exactly when the action was empty.
                Assert.Equal(action == "", output.ToString().Contains("chat: MiniPK:You are now in PKafk mode"));
            }
        }

        [Fact]
        public void MonarchUrlLineSetsTheUrlOrExplainsTheSyntax()
        {
            // A chat line carrying "MiniPKURL=" sets the monarch URL box, and "show txtMonarchURL"
            // prints the box so the new text can be checked.
            string output = Plugin.Run(Plugin.Login, "chat 0 \"MiniPKURL=example.test/minipk/\"", "show txtMonarchURL", "chat 0 \"MiniPKURL=bad\"");

            Assert.Contains("chat: MiniPK Your Monarch has updated your MiniPK URL.", output);
            Assert.Contains("txtMonarchURL: text=example.test/minipk/", output);
            // A value like "bad" must not be taken. Instead, the test expects a reply showing the
            // accepted form.
            Assert.Contains("chat: MiniPKURL=pvpguild.example/MiniPK/ is the correct syntax.", output);
        }
    }
}
