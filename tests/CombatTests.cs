/*
 * Checks the combat features through scripted host lines: vuln calls from the fellowship and from
 * my own casts lighting the matching buttons for the selected target, vuln expiry, the vuln
 * buttons' casts, hot buttons, buffered spell recasts, buff-drop warnings and justice records. Ids
 * follow the order in which the host meets names. Kestrel is 1, then Kat takes 2 and her monarch
 * Kid takes 3, so Kat's id is Plugin.Id(2). Tests that must backdate a timer or switch on a
 * private flag open a Session and reach the field with Plugin.Field.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

namespace MiniPK.Tests
{
    public class CombatTests
    {
        private const string Kat = "player Kat 10.2 20.2 Kid Lord Kid";

        public CombatTests()
        {
            Plugin.Clean();
        }

        /// <summary>
        /// Builds a Fellowship line from Sam that carries a VGUID and a VNAME naming the target's
        /// id and the spell.
        /// </summary>
        private static string Vuln(int target, string spell)
        {
            return "chat 19 [Fellowship] <Tell:IIDString:1:Sam>Sam<\\Tell> says, \"VGUID=" + target + " VNAME=" + spell + "\"";
        }

        [Fact]
        public void VulnsFromTheFellowshipAndMyCastsLightTheirButtonsForTheSelection()
        {
            // The Drudge item is the fourth name met, so it gets Id(4). The first vuln arrives
            // before chkFilterVulns and must not be eaten, while the second must be. The buttons
            // are shown while Kat is selected, then with nothing selected, then for Drudge, and
            // again after Drudge is released.
            string output = Plugin.Run(Plugin.Login, Kat, "item 0 Unknown 0 1 Drudge", Vuln(Plugin.Id(2), "Tusker's Gift"),
                "click chkFilterVulns", Vuln(Plugin.Id(2), "Archer's Gift"), "select Kat", "show btnBludgeon", "show btnPierce",
                "select 0", "show btnBludgeon", "fellowship Kestrel", "select Drudge", "chat 7 You cast Olthoi's Gift on Drudge",
                "show btnAcid", "release Drudge", "select Kat", "show btnAcid");

            Assert.Contains("eaten: [Fellowship] <Tell:IIDString:1:Sam>Sam<\\Tell> says, \"VGUID=" + Plugin.Id(2) + " VNAME=Archer's Gift\"", output);
            Assert.DoesNotContain("VNAME=Tusker's Gift\"\neaten", output);
            // Bludgeon must show one background while Kat, who carries a vuln, is selected, and
            // the other once the selection is cleared.
            Plugin.Before(output, "btnBludgeon: background=100667851", "btnBludgeon: background=100667856");
            Assert.Contains("btnPierce: background=100667851", output);
            // After joining a fellowship, my own cast on Drudge must be announced with /f, using
            // Drudge's id.
            Assert.Contains("command: /f VGUID=" + Plugin.Id(4) + " VNAME=Olthoi's Gift", output);
            // Acid is lit for Drudge and must be unlit for Kat, since that vuln was cast only on
            // Drudge.
            Plugin.Before(output, "btnAcid: background=100667851", "btnAcid: background=100667856");
        }

        [Fact]
        public void VulnsExpireAfter239Seconds()
        {
            StringWriter output = new StringWriter();
            DecalHost.Session session = Plugin.Open(output);
            session.Play(Plugin.Login);
            session.Play(Kat);
            session.Play(Vuln(Plugin.Id(2), "Gelidite's Gift"));
            // Each stored vuln's VulnStartTimer is moved back 238 seconds, so the 2.5-second wait
            // takes it past the 239-second limit.
            foreach (object vuln in (ArrayList)Plugin.Field(session, "Vulns").GetValue(session.Plugin))
            {
                vuln.GetType().GetField("VulnStartTimer").SetValue(vuln, DateTime.Now.AddSeconds(-238));
            }
            session.Play("select Kat");
            session.Play("show btnCold");
            session.Play("wait 2.5");
            // The selection is cleared and set again so that the buttons are drawn anew after the
            // expiry.
            session.Play("select 0");
            session.Play("select Kat");
            session.Play("show btnCold");

            Plugin.Before(output.ToString(), "btnCold: background=100667851", "btnCold: background=100667856");
        }

        [Fact]
        public void EachVulnButtonCastsItsSpellOnTheSelection()
        {
            string output = Plugin.Run(Plugin.Login, Kat, "select Kat", "click btnImperil", "click btnBludgeon", "click btnBlade",
                "click btnPierce", "click btnAcid", "click btnLight", "click btnFire", "click btnCold");

            // Each button is expected to cast its own spell id on Kat. Assert.Contains checks only
            // that each cast happens, not the order.
            foreach (int spell in new[] { 2074, 2166, 2164, 2174, 2162, 2172, 2170, 2168 })
            {
                Assert.Contains("cast spell " + spell + " on Kat (" + Plugin.Id(2) + ")", output);
            }
        }

        [Fact]
        public void HotButtonsTakeTheLastSpellOrTheSelectedItemAndThenUseIt()
        {
            // The spell line gives spell 2074 the icon 5555, and the item line gives the Health
            // Philtre the icon 777 and Id(4). chkHotButtons is clicked before each assignment: the
            // first stores the last cast spell in button 1, the second stores the selected item in
            // button 2.
            string output = Plugin.Run(Plugin.Login, Kat, "spell 2074 5555 Gossamer Flesh", "item Kestrel Misc 777 3 Health Philtre",
                "click chkHotButtons", "cast 2074", "click btnHotButton1", "show btnHotButton1",
                "click chkHotButtons", "select Health Philtre", "click btnHotButton2", "show btnHotButton2",
                "select Kat", "click btnHotButton1", "click btnHotButton2", "release Health Philtre", "click btnHotButton2");

            Assert.Contains("chat: Hot-Button 1 set to:Gossamer Flesh", output);
            // The expected image is the icon OR'ed with 0x06000000. For example, 5555 (0x15B3)
            // gives 0x060015B3.
            Assert.Contains("btnHotButton1: background=100667856 image=" + (5555 | 0x06000000), output);
            Assert.Contains("chat: Hot-Button 2 set to:Health Philtre", output);
            Assert.Contains("btnHotButton2: background=100667856 image=" + (777 | 0x06000000), output);
            Assert.Contains("> click btnHotButton1\ncast spell 2074 on Kat (" + Plugin.Id(2) + ")", output);
            // With Kat selected, button 1 casts its spell on her, while button 2 uses the philtre
            // on my own character.
            Assert.Contains("> click btnHotButton2\nuse Health Philtre (" + Plugin.Id(4) + ") on Kestrel (" + Plugin.Me + ")", output);
            // Once the philtre is released, clicking button 2 must produce no output, so the
            // transcript ends with the click.
            Assert.EndsWith("> release Health Philtre\n> click btnHotButton2\n", output.Replace("\r", ""));
        }

        [Fact]
        public void BufferedSpellIsCastAgainOnlyWhenItsWordsWereNotSaid()
        {
            // Each cast is followed by "complete". The first cast with no spell words said must be
            // cast again. The second, whose words were said, must not be. The third, after a
            // 1.2-second wait, must be recast again.
            string output = Plugin.Run(Plugin.Login, Kat, "click chkBufferSpellCast",
                "cast 2074 Kat", "complete",
                "cast 2074 Kat", "chat 17 You say, \"Zojak Tugorae\"", "complete",
                "wait 1.2", "cast 2074 Kat", "complete");

            string cast = "cast spell 2074 on Kat (" + Plugin.Id(2) + ")";
            Assert.Contains("> cast 2074 Kat\n> complete\n" + cast + "\n> cast", output);
            Assert.Contains("Tugorae\"\n> complete\n> wait", output);
            Assert.EndsWith("> complete\n" + cast + "\n", output.Replace("\r", ""));
        }

        [Fact]
        public void BuffWarningComesForADroppingListedBuffAtMostEvery15Seconds()
        {
            // The test expects a warning only after "enchant 2067 1 5". The unknown id, the 0 flag
            // and the 120-second entry must bring none, and the 2091 line right after must stay
            // silent inside the 15-second limit.
            string output = Plugin.Run(Plugin.Login, "click chkPlayBuffs", "wait 15", "enchant 2215 1 120", "enchant 2215 1 5",
                "enchant 9999 1 5", "enchant 2067 0 5", "enchant 2067 1 5", "enchant 2091 1 5");

            Assert.Contains("> enchant 2215 1 5\n> enchant 9999 1 5\n> enchant 2067 0 5\n> enchant 2067 1 5\nchat: MiniPK says, Your buffs may be dropping!!!\n> enchant 2091 1 5\n", output);
        }

        [Fact]
        public void JusticeRecordsAMeleeAttackByANonFriendOnlyForAuthorizedMonarchs()
        {
            // My monarch is typed as a number: a name to the host, so it can't reach the ids LoginComplete checks.
            Plugin.Monarchs(Plugin.Monarch("Fid", Plugin.Id(6), "F"));
            // Renaming the monarch file to Id(2)'s name makes the list load under the id the host
            // gives my numeric monarch. That shifts later ids: Wes is 3, Wid 4, Fay 5 and Fid 6,
            // so Fid's F status applies to Fay.
            File.Move(Path.Combine(Plugin.Folder, Plugin.Me + ".xml"), Path.Combine(Plugin.Folder, Plugin.Id(2) + ".xml"));
            // The attack line template takes the attacker's name and aims the attack at Kestrel.
            string attack = "server 0xF74C object={0} target=Kestrel stance=0x49 animation_type=8";
            StringWriter output = new StringWriter();
            DecalHost.Session session = Plugin.Open(output);
            foreach (string line in new[] { Plugin.Login + " 1343665996 High King Someone", "player Wes 10.1 20.1 Wid Lord Wid", "player Fay 10.1 20.1 Fid Lord Fid",
                "wait 3.6", "show lstPlayers", string.Format(attack, "Wes"), "show lstPlayers" })
            {
                session.Play(line);
            }
            string before = output.ToString();
            // Before AuthorizedJustice is set, Wes's thirteenth cell must be the same before and
            // after the attack line.
            Assert.Equal(Plugin.Row(before, "Wes")[12], Plugin.Row(before.Substring(0, before.IndexOf("> server")), "Wes")[12]);

            Plugin.Field(session, "AuthorizedJustice").SetValue(session.Plugin, true);
            session.Play(string.Format(attack, "Wes"));
            session.Play(string.Format(attack, "Fay"));
            session.Play("show lstPlayers");

            string after = output.ToString().Substring(before.Length);
            // Once authorized, an attack by Wes, whose monarch is unlisted, must raise that cell
            // by more than 3000. Fay, whose monarch is marked F, must keep her value.
            Assert.True(double.Parse(Plugin.Row(after, "Wes")[12]) > double.Parse(Plugin.Row(before, "Wes")[12]) + 3000);
            Assert.Equal(Plugin.Row(before, "Fay")[12], Plugin.Row(after, "Fay")[12]);
        }
    }
}
