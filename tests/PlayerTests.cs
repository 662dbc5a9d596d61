/*
 * Checks the player and monarch lists: rows for players in view with their monarch status, weapon
 * and position, removal and sorting, loading the monarch list from the local file or from the
 * monarch URL, cycling a monarch's status, the FTP upload, and the clicks on the player list that
 * select and call targets. Most tests start from the shared Players script, extended through With,
 * and from the monarch file written by KnownMonarchs. With those ids, Sam is 2, Sid 3, Fay 4, Fid
 * 5, Ned 6, Nid 7, Kat 8, Kid 9, Wes 10, Wid 11 and the Spear 12.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MiniPK.Tests
{
    public class PlayerTests
    {
        public PlayerTests()
        {
            Plugin.Clean();
        }

        // Kestrel is id 1; each player line then takes the next ids for the player and its monarch.
        private static readonly string[] Players =
        {
            Plugin.Login, "player Sam 10.1 20.1 Sid Lord Sid", "player Fay 11 21 Fid High King Fid", "player Ned 30 20 Nid Lady Nid",
            "player Kat 10.2 20.2 Kid Lord Kid", "player Wes 10.05 20.05 Wid Lord Wid", "item Kat MeleeWeapon 4567 1 Spear"
        };

        /// <summary>
        /// Lists Sam's, Fay's, Ned's and Kat's monarchs with the statuses S, F, N and K at their
        /// ids. Wes's monarch Wid is left unlisted.
        /// </summary>
        private static void KnownMonarchs()
        {
            Plugin.Monarchs(Plugin.Monarch("Sid", Plugin.Id(3), "S"), Plugin.Monarch("Fid", Plugin.Id(5), "F"),
                Plugin.Monarch("Nid", Plugin.Id(7), "N"), Plugin.Monarch("Kid", Plugin.Id(9), "K"));
        }

        /// <summary>
        /// Appends the given lines after the shared Players script, so each test adds only its own
        /// steps.
        /// </summary>
        private static string[] With(params string[] lines)
        {
            string[] all = new string[Players.Length + lines.Length];
            Players.CopyTo(all, 0);
            lines.CopyTo(all, Players.Length);
            return all;
        }

        [Fact]
        public void PlayersInViewGetRowsWithTheirMonarchStatusAndWeapon()
        {
            KnownMonarchs();
            // Cid has no title and is the thirteenth name met, so the plug-in is expected to
            // request his id as Id(13).
            string output = Plugin.Run(With("player Cid 10.1 19.9 Did", "wait 2.5", "show lstPlayers", "show lstMonarchs"));

            // The position is the offset from Kestrel at 10 20: Sam at 10.1 20.1 gives "0.1n
            // 0.1e". The empty third cell means Sam shows no weapon.
            Assert.Equal(new[] { "", "Sam {RoyalBlue}", "", "0.1n 0.1e" }, Plugin.Row(output, "Sam").Take(4));
            Assert.Equal("Fay {DarkGreen}", Plugin.Row(output, "Fay")[1]);
            // Ned at 30 20 is far enough away to be shown as Distant rather than as an offset.
            Assert.Equal("Distant", Plugin.Row(output, "Ned")[3]);
            Assert.Equal("Ned {Gray}", Plugin.Row(output, "Ned")[1]);
            // Kat's weapon cell holds the Spear's icon 4567 OR'ed with 0x06000000.
            Assert.Equal(new[] { "Kat {Red}", "|" + (4567 | 0x06000000) }, Plugin.Row(output, "Kat").Skip(1).Take(2));
            // Wid was not in the file, so he is expected with status W, and he is also added as
            // row 0 of the monarch list.
            Assert.Equal(new[] { "Wid", Plugin.Id(11).ToString(), "W" }, Plugin.Row(output, "Wes").Skip(7).Take(3));
            Assert.Contains("0: |100674707 ; " + Plugin.Id(11) + " {Yellow} ; Wid {Yellow} ; W", output);
            Assert.Contains("request id Cid (" + Plugin.Id(13) + ")", output);
        }

        [Fact]
        public void ReleaseRemovesARowAndTheTimerDropsAVanishedPlayer()
        {
            // Fay vanishes and Kat is released. The release alone cuts the list to four rows right
            // away, while Fay's row goes only when the timer runs.
            string output = Plugin.Run(With("vanish Fay", "release Kat", "show lstPlayers", "wait 2.5", "show lstPlayers"));

            Assert.Contains("chat: MiniPK says, Removing Character=Kat  MonarchGUID=" + Plugin.Id(9) + "  MonarchName=Kid", output);
            Assert.Contains("lstPlayers: rows=4", output);
            Assert.Contains("lstPlayers: rows=3", output);
            // Only the output after the last three-row listing is searched, so Fay's older rows
            // cannot match.
            Assert.Null(Plugin.Row(output.Substring(output.LastIndexOf("rows=3")), "Fay"));
        }

        [Fact]
        public void SortPutsTheNearestFirstByButtonAndByTimer()
        {
            // All three players stand on the same east line, north of Kestrel by 2, 0.5 and 1, so
            // the nearest order is Near, Mid, Far. They have no monarch, so the first cell is
            // empty.
            string[] three = { Plugin.Login, "player Far 12 20", "player Near 10.5 20", "player Mid 11 20" };
            string output = Plugin.Run(three[0], three[1], three[2], three[3], "click btnSortPlayers", "show lstPlayers");
            Plugin.Before(output, "0:  ; Near", "1:  ; Mid");
            Plugin.Before(output, "1:  ; Mid", "2:  ; Far");

            Plugin.Clean();
            // With chkSortPlayers on before the players arrive, the timer alone must sort the list
            // by the time of the 2.5-second wait.
            output = Plugin.Run(three[0], "click chkSortPlayers", three[1], three[2], three[3], "wait 2.5", "show lstPlayers");
            Plugin.Before(output, "0:  ; Near", "1:  ; Mid");
        }

        [Fact]
        public void LocalMonarchListLoadsAlphabetically()
        {
            // The entries are written out of order. The list must load them sorted by name, each
            // with the icon and colour of its status.
            Plugin.Monarchs(Plugin.Monarch("Zed", 7, "K"), Plugin.Monarch("Amy", 8, "F"), Plugin.Monarch("Max", 9, "N"));
            string output = Plugin.Run(Plugin.Login, "show lstMonarchs");

            Plugin.Before(output, "0: |100674705 ; 8 {LawnGreen} ; Amy", "1: |100674708 ; 9 {AntiqueWhite} ; Max");
            Assert.Contains("2: |100674710 ; 7 {Red} ; Zed {Red} ; K", output);
        }

        [Fact]
        public void MonarchListLoadsFromTheMonarchUrlAndFallsBackToTheLocalFile()
        {
            Plugin.Monarchs(Plugin.Monarch("Loc", 7, "F"));
            // Binding port 0 and stopping again gives a port that is free at that moment for the
            // HTTP listener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/minipk/");
            server.Start();
            // The background task serves one request with a monarch list naming Web, so only the
            // first run can load from the URL.
            Task.Run(() =>
            {
                HttpListenerContext context = server.GetContext();
                byte[] body = Encoding.UTF8.GetBytes("<MONARCHINFO>" + Plugin.Monarch("Web", 8, "K") + "</MONARCHINFO>");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });

            // The URL is edited before login so the load at login uses it. The address is expected
            // to be the URL plus my id plus ".xml".
            string output = Plugin.Run("edit txtMonarchURL 127.0.0.1:" + port + "/minipk/", Plugin.Login, "show lstMonarchs");
            server.Stop();
            Assert.Contains("chat: MiniPK: Loading: http://127.0.0.1:" + port + "/minipk/" + Plugin.Me + ".xml", output);
            Assert.Contains("0: |100674710 ; 8 {Red} ; Web {Red} ; K", output);
            Assert.DoesNotContain("Loc", output);

            // The server has stopped, so this load must fail and fall back to the local file
            // naming Loc.
            output = Plugin.Run("edit txtMonarchURL 127.0.0.1:" + port + "/minipk/", Plugin.Login, "show lstMonarchs");
            Assert.Contains("chat: MiniPK: Failed monarch load from: http://127.0.0.1:" + port, output);
            Assert.Contains("0: |100674705 ; 7 {LawnGreen} ; Loc {LawnGreen} ; F", output);
        }

        [Fact]
        public void ClickingAMonarchCyclesItsStatusAndItsPlayers()
        {
            KnownMonarchs();
            // Wid, added on sight, takes row 0, so row 4 is Sid. The first pick changes Sid from S
            // to F and recolours Sam's row after the wait. The next four picks step through
            // Neutral, Wary, KoS and back to my clan.
            string output = Plugin.Run(With("pick lstMonarchs 4 1", "wait 2.5", "show lstPlayers", "show lstMonarchs",
                "pick lstMonarchs 4 1", "pick lstMonarchs 4 1", "pick lstMonarchs 4 1", "pick lstMonarchs 4 1"));

            Assert.Equal("Sam {LawnGreen}", Plugin.Row(output, "Sam")[1]);
            Assert.Contains("4: |100674705 ; " + Plugin.Id(3) + " {LawnGreen} ; Sid {LawnGreen} ; F", output);
            Plugin.Before(output, "MiniPK changed Sid to Friendly.", "MiniPK changed Sid to Neutral.");
            Plugin.Before(output, "MiniPK changed Sid to Neutral.", "MiniPK changed Sid to Wary.");
            Plugin.Before(output, "MiniPK changed Sid to Wary.", "MiniPK changed Sid to KoS.");
            Plugin.Before(output, "MiniPK changed Sid to KoS.", "MiniPK changed Sid to my clan.");
        }

        [Fact]
        public void UploadSendsTheMonarchListByActiveFtpAndAnnouncesIt()
        {
            string uploaded = "/tmp/minipk-ftp/upload/" + Plugin.Me + ".xml";
            // The old upload is deleted first so that a file left from an earlier run cannot
            // satisfy the check.
            File.Delete(uploaded);
            string output = Plugin.Run(Plugin.Login, "player Wes 10.05 20.05 Wid Lord Wid", "edit txtDomain 127.0.0.1",
                "edit txtUserID minipkftp", "edit txtPassword minipk-test", "edit txtPath upload", "click btnUpload");

            Assert.DoesNotContain("Error in", output);
            Assert.Contains("chat: MiniPK FTP 100% complete.", output);
            Assert.Contains("command: /a I Just updated our MiniPK Political list!", output);
            Assert.Contains("<MON n=\"Wid\" g=\"" + Plugin.Id(3) + "\" s=\"W\"", File.ReadAllText(uploaded));
        }

        [Fact]
        public void PlayerListClicksSelectEchoSelectTheWeaponAndCallTheTarget()
        {
            // Row 1 is picked in columns 0 to 3. Column 3 is picked once before and once after
            // joining a fellowship.
            string output = Plugin.Run(With("wait 2.5", "pick lstPlayers 1 0", "pick lstPlayers 1 1", "pick lstPlayers 1 2",
                "pick lstPlayers 1 3", "fellowship Kestrel", "pick lstPlayers 1 3"));

            // Column 0 selects Kat, while column 1 first echoes her monarch details and then
            // selects her.
            Plugin.Before(output, "> pick lstPlayers 1 0\nselect Kat (" + Plugin.Id(8) + ")", "chat: MiniPK says, Character=Kat  MonarchGUID=" + Plugin.Id(9) + "  MonarchName=Kid\nselect Kat");
            // Column 2 selects the player's weapon, the Spear with Id(12).
            Assert.Contains("> pick lstPlayers 1 2\nselect Spear (" + Plugin.Id(12) + ")", output);
            string target = "TARGET=Kat   TGUID=" + Plugin.Id(8) + "   MONARCH=Kid  COORDS=10.2n 20.2e";
            Assert.Contains("command: /a " + target, output);
            Assert.Contains("> pick lstPlayers 1 3\nselect Kat (" + Plugin.Id(8) + ")\ncommand: /a", output);
            // In a fellowship, the call goes to /f first and then to /a.
            Assert.Contains("command: /f " + target + "\ncommand: /a " + target, output);
        }

        [Fact]
        public void CalledTargetFromChatIsEatenMarkedIn3DAndClearedOnRelease()
        {
            string call = "chat 19 [Fellowship] <Tell:IIDString:1:Sam>Sam<\\Tell> says, \"TARGET=Kat   TGUID=" + Plugin.Id(8) + "   MONARCH=Kid\"";
            // The first call comes before chkFilterTargets and must be shown. The second must be
            // eaten. Kat is then released and seen again, so the list is shown with the mark and
            // without it.
            string output = Plugin.Run(With(call, "click chkFilterTargets", call, "wait 4.5", "show lstPlayers", "release Kat",
                "player Kat 10.2 20.2 Kid Lord Kid", "wait 2.5", "show lstPlayers"));

            Assert.Contains("> " + call + "\n> click", output);
            Assert.Contains("eaten: [Fellowship]", output);
            string arrow = "3D VerticalArrow over Kat (" + Plugin.Id(8) + ") ";
            // Releasing Kat must hide and dispose her arrow, and a new arrow is shown once she is
            // seen again, with the three steps back to back.
            Assert.Contains(arrow + "hidden\n" + arrow + "disposed\n" + arrow + "shown", output);
            // Before the release, Kat's first cell holds the target mark. After she is seen again,
            // it must be empty.
            Assert.Equal("|100686370", Plugin.Row(output.Substring(0, output.IndexOf("> release")), "Kat")[0]);
            Assert.Equal("", Plugin.Row(output, "Kat")[0]);
        }
    }
}
