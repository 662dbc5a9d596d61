using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Text;
using System.Xml;

using System.Drawing;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

using Decal.Filters;

using System.Reflection;

namespace MiniPK
{
    [FriendlyName("MiniPK")]
    [WireUpBaseEvents()]
    [View("MiniPK.MiniPK.xml")]

    public class PluginCore : PluginBase
    {
        // consolidate icon ids into IntegerValueKey flags...
        const int iconTarget = 100686514;
        const int iconCalledTarget = 100686370;
        const int iconKMonarch = 100674710;
        const int iconFMonarch = 100674705;
        const int iconWMonarch = 100674707;
        const int iconSMonarch = 100674706;
        const int iconNMonarch = 100674708;
        const int iconBackground = 100667856;
        const int iconBackgroundVuln = 100667851;
        const int iconImperil = 100668293;
        const int iconBludgeon = 100668345;
        const int iconBlade = 100668348;
        const int iconPierce = 100668347;
        const int iconFire = 100668291;
        const int iconCold = 100668292;
        const int iconAcid = 100668344;
        const int iconLight = 100668346;
        const int iconHealthElixir = 100676314;
        const int iconStamElixir = 100676320;
        const int iconHealKit = 100676339;
        const int iconHealSpell = 100674019;
        const int iconStam2Health = 100668350;
        const int iconRecallLS = 100672856;
        const int iconSortPlayers = 100672190;
        const int iconPressed = 100689116;

        const int MessageTypeAnimation = 0xF74C;
        const int MessageTypeActionComplete = 0xF8B0;
        const int MessageSetObjectResource = 0x02d8;
        const int MessageTypeGameEvent = 0xF7B0;
        const int MessageTypeUpdateObject = 0xF7DB;
        const int MessageYourDeath = 0x1ac;

        // Public Variables
        private HotButtonsStruct[] HotButtons;
        private MySpellBufferStruct MySpellBuffer;
        private MySpellBufferStruct MySpellLastCast;
        private StreamWriter LogFileWriter;
        private bool LogFileOpen = false;
        private ArrayList SpamArray = new ArrayList();
        private D3DObj CalledArrowObject, AFKD3DText;

        private CoordsObject AFKLocation = null;
        private DateTime AFKLastAction;

        FTPLib.FTP ftplib = new FTPLib.FTP();

        //timer doesn't need uniqueness...
        System.Windows.Forms.Timer mRefreshTimer;

        // Private Variables
        private int LastSpellCastID; // BufferSpellCast...

        // Array variables
        private ArrayList Vulns = new ArrayList();
        private ArrayList Monarchs = new ArrayList();
        private bool VulnChangeBackground = false;

        //global path
        private string MyAppPath = "";

        private string MyConfigFile = "";
        //my monarch id
        private int MyMonarchGUID = 0;
        // Sound variables
        // Sound objects
        private SoundPlayer SoundUhOh = new SoundPlayer();

        private SoundPlayer SoundSpells = new SoundPlayer();
        private SoundPlayer SoundPeekay = new SoundPlayer();
        private SoundPlayer SoundNLD = new SoundPlayer();
        private SoundPlayer SoundHello = new SoundPlayer();
        private SoundPlayer SoundGreetings = new SoundPlayer();
        private SoundPlayer SoundChime = new SoundPlayer();

        private DateTime LastSound = DateTime.Now;
        private DateTime LastBuffSound = DateTime.Now;
        private bool LoggingOff = false;
        private DateTime LastLogOutTry = DateTime.Now;
        private DateTime MiniPKInitTime = DateTime.Now;
        private DateTime LastAnimationDateTime = DateTime.Now;
        private bool AFKFlag = false;
        private bool MonarchListLoaded = false;
        private bool AuthorizedUser = false;
        private bool AuthorizedJustice = false;

        // CharStat variables
        private int intFellowLeaderGUID;  //Sets when change fellowship leader...
        private int intCalledTargetGUID;  //GUID for Assigned Target...

        // Internal structures
        private struct HotButtonsStruct
        {
            public string ButtonName;
            public int ButtonIcon;
            public string ButtonType;
            public int SpellID;
        }

        private struct MySpellBufferStruct
        {
            public int SpellID;
            public DateTime SpellCastTime;
            public int TargetID;
        }

        // FDX control references...
        #region Controls
        [ControlReference("btnImperil")]
        protected ButtonWrapper btnImperil;

        [ControlReference("btnBludgeon")]
        protected ButtonWrapper btnBludgeon;

        [ControlReference("btnBlade")]
        protected ButtonWrapper btnBlade;

        [ControlReference("btnPierce")]
        protected ButtonWrapper btnPierce;

        [ControlReference("btnAcid")]
        protected ButtonWrapper btnAcid;

        [ControlReference("btnLight")]
        protected ButtonWrapper btnLight;

        [ControlReference("btnFire")]
        protected ButtonWrapper btnFire;

        [ControlReference("btnCold")]
        protected ButtonWrapper btnCold;

        [ControlReference("btnSortPlayers")]
        protected ButtonWrapper btnSortPlayers;

        [ControlReference("txtDomain")]
        protected TextBoxWrapper txtDomain;

        [ControlReference("txtUserID")]
        protected TextBoxWrapper txtUserID;

        [ControlReference("txtPassword")]
        protected TextBoxWrapper txtPassword;

        [ControlReference("txtPath")]
        protected TextBoxWrapper txtPath;

        [ControlReference("btnUpload")]
        protected PushButtonWrapper btnUpload;

        [ControlReference("chkSortPlayers")]
        protected CheckBoxWrapper chkSortPlayers;

        [ControlReference("chkEchoPlayer")]
        protected CheckBoxWrapper chkEchoPlayer;

        [ControlReference("chkPlayKSound")]
        protected CheckBoxWrapper chkPlayKSound;

        [ControlReference("chkPlayWSound")]
        protected CheckBoxWrapper chkPlayWSound;

        [ControlReference("chkPlayNSound")]
        protected CheckBoxWrapper chkPlayNSound;

        [ControlReference("chkPlayFSound")]
        protected CheckBoxWrapper chkPlayFSound;

        [ControlReference("chkPlaySSound")]
        protected CheckBoxWrapper chkPlaySSound;

        [ControlReference("chkPlayBuffs")]
        protected CheckBoxWrapper chkPlayBuffs;

        [ControlReference("chkHotButtons")]
        protected CheckBoxWrapper chkHotButtons;

        [ControlReference("chkBufferSpellCast")]
        protected CheckBoxWrapper chkBufferSpellCast;

        [ControlReference("chkFilterTargets")]
        protected CheckBoxWrapper chkFilterTargets;

        [ControlReference("chkFilterVulns")]
        protected CheckBoxWrapper chkFilterVulns;

        [ControlReference("chkShowTarget3D")]
        protected CheckBoxWrapper chkShowTarget3D;

        [ControlReference("chkLogGameText")]
        protected CheckBoxWrapper chkLogGameText;

        [ControlReference("chkIgnoreGeneral")]
        protected CheckBoxWrapper chkIgnoreGeneral;

        [ControlReference("chkIgnoreTrade")]
        protected CheckBoxWrapper chkIgnoreTrade;

        [ControlReference("chkIgnoreLFG")]
        protected CheckBoxWrapper chkIgnoreLFG;

        [ControlReference("chkIgnoreSpellWords")]
        protected CheckBoxWrapper chkIgnoreSpellWords;

        [ControlReference("chkIgnoreEvades")]
        protected CheckBoxWrapper chkIgnoreEvades;

        [ControlReference("chkFilterSpam")]
        protected CheckBoxWrapper chkFilterSpam;

        [ControlReference("chkHome")]
        protected CheckBoxWrapper chkHome;

        [ControlReference("chkHouse")]
        protected CheckBoxWrapper chkHouse;

        [ControlReference("chkMansion")]
        protected CheckBoxWrapper chkMansion;

        [ControlReference("chkAFK")]
        protected CheckBoxWrapper chkAFK;

        [ControlReference("txtAFKPassword")]
        protected TextBoxWrapper txtAFKPassword;

        [ControlReference("chkLogOff")]
        protected CheckBoxWrapper chkLogOff;

        [ControlReference("chkAFKInfo")]
        protected CheckBoxWrapper chkAFKInfo;

        [ControlReference("chkAutoAFK")]
        protected CheckBoxWrapper chkAutoAFK;

        [ControlReference("chkAFKSpamHostiles")]
        protected CheckBoxWrapper chkAFKSpamHostiles;

        [ControlReference("chkAFKLogFromSpam")]
        protected CheckBoxWrapper chkAFKLogFromSpam;

        [ControlReference("chkGUID")]
        protected CheckBoxWrapper chkGUID;

        [ControlReference("chkHomeTown")]
        protected CheckBoxWrapper chkHomeTown;

        [ControlReference("nbMiniPK")]
        protected NotebookWrapper nbMiniPK;

        [ControlReference("txtMonarchURL")]
        protected TextBoxWrapper txtMonarchURL;

        [ControlReference("btnHotButton0")]
        protected ButtonWrapper btnHotButton0;

        [ControlReference("btnHotButton1")]
        protected ButtonWrapper btnHotButton1;

        [ControlReference("btnHotButton2")]
        protected ButtonWrapper btnHotButton2;

        [ControlReference("btnHotButton3")]
        protected ButtonWrapper btnHotButton3;

        [ControlReference("btnHotButton4")]
        protected ButtonWrapper btnHotButton4;

        [ControlReference("btnHotButton5")]
        protected ButtonWrapper btnHotButton5;

        [ControlReference("lstPlayers")]
        protected ListWrapper lstPlayers;

        [ControlReference("lstMonarchs")]
        protected ListWrapper lstMonarchs;
        #endregion Controls
        // Plugin startup routine
        protected override void Startup()
        {
            try
            {
                HotButtons = new HotButtonsStruct[6];
                MySpellBuffer.SpellCastTime = DateTime.Now;
                MySpellBuffer.SpellID = 0;
                MySpellLastCast.SpellID = 0;

                MyAppPath = Assembly.GetExecutingAssembly().Location.ToString();

                int slash = MyAppPath.LastIndexOf(Path.DirectorySeparatorChar);
                if (slash > 0) MyAppPath = MyAppPath.Substring(0, slash + 1);

                initWorldFilter();
                initCharStats();
                initChatEvents();

                ItemSelected += new EventHandler<ItemSelectedEventArgs>(Plugin_ItemSelected);
                ClientDispatch += new EventHandler<NetworkMessageEventArgs>(ClientDispatch_EchoFilter2);
                ServerDispatch += new EventHandler<NetworkMessageEventArgs>(ServerDispatch_EchoFilter2);

                //Set up simple timer...
                mRefreshTimer = new System.Windows.Forms.Timer();
                mRefreshTimer.Interval = 2000;
                mRefreshTimer.Tick += new EventHandler(RefreshTimer_Tick);

                SoundUhOh.SoundLocation = MyAppPath.Trim() + "UhOh.wav";
                SoundUhOh.LoadAsync();
                SoundSpells.SoundLocation = MyAppPath.Trim() + "Spells.wav";
                SoundSpells.LoadAsync();
                SoundPeekay.SoundLocation = MyAppPath.Trim() + "Peekay.wav";
                SoundPeekay.LoadAsync();
                SoundNLD.SoundLocation = MyAppPath.Trim() + "NLD.wav";
                SoundNLD.LoadAsync();
                SoundHello.SoundLocation = MyAppPath.Trim() + "Hello.wav";
                SoundHello.LoadAsync();
                SoundGreetings.SoundLocation = MyAppPath.Trim() + "Greetings.wav";
                SoundGreetings.LoadAsync();
                SoundChime.SoundLocation = MyAppPath.Trim() + "Chime.wav";
                SoundChime.LoadAsync();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("Error in Startup:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR Startup: " + ex.Message);
            }
        }

        // Plugin shutdown routine
        protected override void Shutdown()
        {
            try
            {
                if (mRefreshTimer != null)
                {
                    mRefreshTimer.Stop();
                    mRefreshTimer.Tick -= new EventHandler(RefreshTimer_Tick);
                    mRefreshTimer.Dispose();
                    mRefreshTimer = null;
                }

                destroyWorldFilter();
                destroyCharStats();
                destroyChatEvents();

                ItemSelected -= new EventHandler<ItemSelectedEventArgs>(Plugin_ItemSelected);
                ClientDispatch -= new EventHandler<NetworkMessageEventArgs>(ClientDispatch_EchoFilter2);
                ServerDispatch -= new EventHandler<NetworkMessageEventArgs>(ServerDispatch_EchoFilter2);

                Vulns.Clear();
                Monarchs.Clear();
                CloseLogFile();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in Shutdown:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR Shutdown: " + ex.Message);
            }
        }

        // Event handlers
        void Plugin_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            try
            {
                if (!AuthorizedUser)
                {
                    return;
                }

                AFKLastAction = DateTime.Now;
                ReviewPlayerList();
                ReviewVulns();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in Plugin_ItemSelected:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR Plugin_ItemSelected: " + ex.Message);
            }
        }
        ///<summary>
        /// Make sure mRefreshTimer is instantiated and Start()ed in Startup().
        /// Make sure mRefreshTimer is Stop()ed before instantiating new timer.
        /// </summary>
        void RefreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!AuthorizedUser)
                {
                    return;
                }

                if (chkAutoAFK.Checked)
                {
                    TimeSpan timeSinceAction = (DateTime.Now - AFKLastAction);
                    if (AFKLocation == null)
                    {
                        AFKLocation = Core.WorldFilter[Core.CharacterFilter.Id].Coordinates();
                    }

                    if (timeSinceAction.TotalMinutes > 10)
                    {
                        if (AFKLocation.DistanceToCoords(Core.WorldFilter[Core.CharacterFilter.Id].Coordinates()) > 0.15)
                        {
                            AFKLocation = null;
                            AFKLastAction = DateTime.Now;
                        }
                        else
                        {
                            if (!AFKFlag)
                            {
                                PKafkToggle();
                            }
                        }
                    }
                }
                ReviewPlayerList();
                if (chkSortPlayers.Checked)
                {
                    SortlstPlayers();
                }

                ReviewVulns();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in RefreshTimer_Tick:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR RefreshTimer_Tick: " + ex.Message);
            }
        }

        /// <summary>
        /// Server messages: animations aimed at me and my own death.
        /// Message:Value("object") = character being animated
        /// Message:Value("target") = target of the animation
        /// </summary>
        void ServerDispatch_EchoFilter2(object sender, NetworkMessageEventArgs e)
        {
            try
            {
                int messageType = e.Message.Type;
                switch (messageType)
                {
                    case (MessageTypeAnimation):
                        AnimationChecks(
                            e.Message.Value<int>("object"),
                            e.Message.Value<int>("target"),
                            e.Message.Value<short>("stance"),
                            e.Message.Value<byte>("animation_type"),
                            e.Message.Value<int>("flags"));
                        break;
                    case MessageTypeGameEvent:
                        switch (e.Message.Value<int>("event"))
                        {
                            case (MessageYourDeath):
                                if (AFKFlag)
                                {
                                    LogMeOut();
                                }
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in ServerDispatch_EchoFilter2:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR ServerDispatch_EchoFilter2: " + ex.Message);
            }
        }

        void ClientDispatch_EchoFilter2(object sender, NetworkMessageEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in ClientDispatch_EchoFilter2:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR ClientDispatch_EchoFilter2: " + ex.Message);
            }
        }

        private void AnimationChecks(int CharacterGUID, int TargetGUID, short TargetStance, byte TargetAnimation, int TargetFlags)
        {
            try
            {
                if (!AuthorizedJustice)
                {
                    return;
                }

                if (TargetGUID != Core.CharacterFilter.Id)
                {
                    return;
                }

                // 73 = defending; 8 = "defend crouched???" 
                // should be approximately the same against any melee attack.
                if (TargetStance != 0x49 || TargetAnimation != 0x08)
                {
                    return;
                }

                // found somebody attacking me, who's this?
                for (Int32 i = 0; i < lstPlayers.RowCount; i++)
                {
                    ListRow CurrentPlayer = lstPlayers[i];
                    if (Convert.ToInt32(CurrentPlayer[5][0]) == CharacterGUID)
                    {
                        if (CurrentPlayer[9][0].ToString().Trim() != "F" && CurrentPlayer[9][0].ToString().Trim() != "S")
                        {
                            //Spell Attacks 
                            if (TargetGUID == Core.CharacterFilter.Id)
                            {
                                PlaySpellAttackSound(CurrentPlayer);
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in AnimationChecks:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR AnimationChecks: " + ex.Message);
            }
        }

        private void PlaySpellAttackSound(ListRow CurrentPlayer)
        {
            try
            {
                if (!AuthorizedJustice)
                {
                    return;
                }

                //Test to see how long it has been since player was added to list...
                TimeSpan initialAddInterval = DateTime.Now - MiniPKInitTime;
                if ((initialAddInterval.TotalMilliseconds - Convert.ToDouble(CurrentPlayer[12][0].ToString())) > 3500)
                {
                    SoundSpells.Play();
                    CurrentPlayer[12][0] = initialAddInterval.TotalMilliseconds.ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in PlaySpellAttackSound:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR PlaySpellAttackSound: " + ex.Message);
            }
        }

        private void playMiniPKSounds(string PlayerStatus)
        {
            try
            {
                DateTime TimerNow = DateTime.Now;
                TimeSpan SinceLastPlayed = TimerNow - LastSound;
                if (SinceLastPlayed.TotalMilliseconds < 1000)
                {
                    return;
                }

                switch (PlayerStatus)
                {
                    case ("S"):
                        if (chkPlaySSound.Checked)
                        {
                            LastSound = TimerNow;
                            SoundGreetings.Play();
                        }

                        break;
                    case ("F"):
                        if (chkPlayFSound.Checked)
                        {
                            LastSound = TimerNow;
                            SoundGreetings.Play();
                        }

                        break;
                    case ("N"):
                        if (chkPlayNSound.Checked)
                        {
                            LastSound = TimerNow;
                            SoundHello.Play();
                        }

                        break;
                    case ("W"):
                        if (chkPlayWSound.Checked)
                        {
                            LastSound = TimerNow;
                            SoundHello.Play();
                        }

                        break;
                    case ("K"):
                        if (chkPlayKSound.Checked)
                        {
                            LastSound = TimerNow;
                            SoundPeekay.Play();
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in playPKSound:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR playPKSound: " + ex.Message);
            }
        }

        [ControlEvent("btnImperil", "Click")]
        private void btnImperil_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            Host.Actions.CastSpell(2074, Host.Actions.CurrentSelection);
        }

        [ControlEvent("btnBludgeon", "Click")]
        private void btnBludgeon_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            Host.Actions.CastSpell(2166, Host.Actions.CurrentSelection);
        }

        [ControlEvent("btnBlade", "Click")]
        private void btnBlade_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            Host.Actions.CastSpell(2164, Host.Actions.CurrentSelection);
        }

        [ControlEvent("btnPierce", "Click")]
        private void btnPierce_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            Host.Actions.CastSpell(2174, Host.Actions.CurrentSelection);
        }

        [ControlEvent("btnAcid", "Click")]
        private void btnAcid_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            Host.Actions.CastSpell(2162, Host.Actions.CurrentSelection);
        }

        [ControlEvent("btnLight", "Click")]
        private void btnLight_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            Host.Actions.CastSpell(2172, Host.Actions.CurrentSelection);
        }

        [ControlEvent("btnFire", "Click")]
        private void btnFire_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            Host.Actions.CastSpell(2170, Host.Actions.CurrentSelection);
        }

        [ControlEvent("btnCold", "Click")]
        private void btnCold_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            Host.Actions.CastSpell(2168, Host.Actions.CurrentSelection);
        }

        [ControlEvent("btnSortPlayers", "Click")]
        private void btnSortPlayers_Click(object sender, ControlEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                for (int x = 0; x < 10; x++)
                {
                    if (!SortlstPlayers())
                    {
                        break;
                    }
                }
                Host.Actions.AddChatText("Sorting players in list.", 1);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnSortPlayers_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR btnSortPlayers_Click: " + ex.Message);
            }
        }

        [ControlEvent("btnUpload", "Click")]
        private void btnUpload_Click(object sender, ControlEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                Host.Actions.AddChatText("MiniPK Saving Monarchy Political list locally so I can upload.", 1);
                SaveMonarchs();

                ftplib.PassiveMode = false;
                string MyFile;
                int BytesTransferred;
                Host.Actions.AddChatText("MiniPK FTP Connecting to:" + txtDomain.Text.ToString().Trim() + "  User:" + txtUserID.Text.ToString().Trim() + " Password:********", 1);
                ftplib.Connect(txtDomain.Text.ToString().Trim(), txtUserID.Text.ToString().Trim(), txtPassword.Text.ToString().Trim());
                Host.Actions.AddChatText(ftplib.ResponseString.ToString().Trim(), 1);
                Host.Actions.AddChatText("MiniPK FTP Changing directory to:" + txtPath.Text.ToString().Trim(), 1);
                ftplib.ChangeDir(txtPath.Text.ToString().Trim());
                Host.Actions.AddChatText(ftplib.ResponseString.ToString().Trim(), 1);

                Host.Actions.AddChatText("MiniPK FTP remote directory list:", 1);

                foreach (string Item in ftplib.List()) Host.Actions.AddChatText(Item, 1);
                Host.Actions.AddChatText(ftplib.ResponseString.ToString().Trim(), 1);

                MyFile = MyAppPath.Trim() + MyMonarchGUID.ToString().Trim() + ".xml";
                Host.Actions.AddChatText("MiniPK Trying to upload:" + MyFile, 1);
                ftplib.OpenUpload(MyFile, MyMonarchGUID.ToString().Trim() + ".xml");
                Host.Actions.AddChatText(ftplib.ResponseString.ToString().Trim(), 1);
                while (ftplib.DoUpload() > 0)
                {
                    BytesTransferred = (int)((ftplib.BytesTotal * 100) / ftplib.FileSize);
                    Host.Actions.AddChatText("MiniPK FTP " + BytesTransferred.ToString().Trim() + "% complete.", 1);
                }
                ftplib.Disconnect();
                Host.Actions.InvokeChatParser("/a I Just updated our MiniPK Political list!");
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnUpload_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR btnUpload_Click: " + ex.Message);
            }
        }

        [ControlEvent("chkSortPlayers", "Click")]
        private void chkSortPlayers_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkEchoPlayer", "Click")]
        private void chkEchoPlayer_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkPlayKSound", "Click")]
        private void chkPlayKSound_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkPlayWSound", "Click")]
        private void chkPlayWSound_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkPlayNSound", "Click")]
        private void chkPlayNSound_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;

        }

        [ControlEvent("chkPlayFSound", "Click")]
        private void chkPlayFSound_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkPlaySSound", "Click")]
        private void chkPlaySSound_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkPlayBuffs", "Click")]
        private void chkPlayBuffs_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkHotButtons", "Change")]
        private void chkHotButtons_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            if (e.Checked == true)
            {
                btnHotButton0.SetImages(100688153, iconPressed);
                btnHotButton1.SetImages(100688153, iconPressed);
                btnHotButton2.SetImages(100688153, iconPressed);
                btnHotButton3.SetImages(100688153, iconPressed);
                btnHotButton4.SetImages(100688153, iconPressed);
                btnHotButton5.SetImages(100688153, iconPressed);
                nbMiniPK.ActiveTab = 0;
                Host.Actions.AddChatText("MiniPK says, Select an item or cast a spell, and then click one of the hot buttons.", 1);
            }
            else
            {
                btnHotButton0.SetImages(HotButtons[0].ButtonIcon, iconPressed);
                btnHotButton1.SetImages(HotButtons[1].ButtonIcon, iconPressed);
                btnHotButton2.SetImages(HotButtons[2].ButtonIcon, iconPressed);
                btnHotButton3.SetImages(HotButtons[3].ButtonIcon, iconPressed);
                btnHotButton4.SetImages(HotButtons[4].ButtonIcon, iconPressed);
                btnHotButton5.SetImages(HotButtons[5].ButtonIcon, iconPressed);
            }
            LastSpellCastID = 0;
        }

        [ControlEvent("chkBufferSpellCast", "Change")]
        private void chkBufferSpellCast_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkFilterTargets", "Change")]
        private void chkFilterTargets_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkFilterVulns", "Change")]
        private void chkFilterVulns_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkShowTarget3D", "Change")]
        private void chkShowTarget3D_Change(object sender, CheckBoxChangeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in chkShowTarget3D:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("chkLogGameText", "Change")]
        private void chkLogGameText_Change(object sender, CheckBoxChangeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in chkLogGameText:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("chkIgnoreGeneral", "Change")]
        private void chkIgnoreGeneral_Change(object sender, CheckBoxChangeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in chkIgnoreGeneral:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("chkIgnoreTrade", "Change")]
        private void chkIgnoreTrade_Change(object sender, CheckBoxChangeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in chkIgnoreTrade:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("chkIgnoreLFG", "Change")]
        private void chkIgnoreLFG_Change(object sender, CheckBoxChangeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in chkIgnoreLFG:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("chkIgnoreSpellWords", "Change")]
        private void chkIgnoreSpellWords_Change(object sender, CheckBoxChangeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in chkIgnoreSpellWords:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("chkIgnoreEvades", "Change")]
        private void chkIgnoreEvades_Change(object sender, CheckBoxChangeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in chkIgnoreEvades:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("chkFilterSpam", "Change")]
        private void chkFilterSpam_Change(object sender, CheckBoxChangeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                Host.Actions.AddChatText("MiniPK: Spam filter multiple chat instances of the same text.", 1);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in chkFilterSpam:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("chkHome", "Change")]
        private void chkHome_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkHouse", "Change")]
        private void chkHouse_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkMansion", "Change")]
        private void chkMansion_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkAFK", "Change")]
        private void chkAFK_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkLogOff", "Change")]
        private void chkLogOff_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkAFKInfo", "Change")]
        private void chkAFKInfo_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkAutoAFK", "Change")]
        private void chkAutoAFK_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
            if (chkAutoAFK.Checked)
            {
                Host.Actions.AddChatText("MiniPK says, Auto PKAFK mode enabled after 10 minutes of minimal movement.", 1);
            }
        }

        [ControlEvent("chkAFKSpamHostiles", "Change")]
        private void chkAFKSpamHostiles_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkAFKLogFromSpam", "Change")]
        private void chkAFKLogFromSpam_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkGUID", "Change")]
        private void chkGUID_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("chkHomeTown", "Change")]
        private void chkHomeTown_Change(object sender, CheckBoxChangeEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("nbMiniPK", "Change")]
        private void nbMiniPK_Change(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        [ControlEvent("txtMonarchURL", "Click")]
        private void txtMonarchURL_Click(object sender, ControlEventArgs e)
        {
            AFKLastAction = DateTime.Now;
        }

        private void HotButtonWork(int MyRef)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                // Configuration Check...
                if (chkHotButtons.Checked == true)
                {
                    if (LastSpellCastID == 0)
                    {
                        WorldObject MyItem = Core.WorldFilter[Host.Actions.CurrentSelection];
                        HotButtons[MyRef].ButtonIcon = MyItem.Icon | 0x06000000;
                        HotButtons[MyRef].ButtonName = MyItem.Name.Trim();
                        HotButtons[MyRef].ButtonType = "I";
                        HotButtons[MyRef].SpellID = 0;
                    }
                    else
                    {
                        Spell MySpell = Core.Filter<FileService>().SpellTable.GetById(LastSpellCastID);

                        HotButtons[MyRef].SpellID = LastSpellCastID;
                        HotButtons[MyRef].ButtonIcon = MySpell.IconId | 0x06000000;
                        HotButtons[MyRef].ButtonType = "S";
                        HotButtons[MyRef].ButtonName = MySpell.Name;
                        LastSpellCastID = 0;
                    }
                    Host.Actions.AddChatText("Hot-Button " + MyRef.ToString().Trim() + " set to:" + HotButtons[MyRef].ButtonName.Trim(), 1);
                    chkHotButtons.Checked = false;
                    HotButtonSetIcons();
                }
                else
                {
                    if (HotButtons[MyRef].SpellID == 0)
                    {
                        UseItemByName(HotButtons[MyRef].ButtonName.Trim());
                    }
                    else
                    {
                        Host.Actions.CastSpell(HotButtons[MyRef].SpellID, Host.Actions.CurrentSelection);
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnHotButton1_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR btnHotButton1_Click: " + ex.Message);
            }
        }

        private void HotButtonSetIcons()
        {
            try
            {
                btnHotButton0.Background = iconBackground;
                btnHotButton0.SetImages(HotButtons[0].ButtonIcon, iconPressed);
                btnHotButton0.Matte = Color.Black;
                btnHotButton1.Background = iconBackground;
                btnHotButton1.SetImages(HotButtons[1].ButtonIcon, iconPressed);
                btnHotButton1.Matte = Color.Black;
                btnHotButton2.Background = iconBackground;
                btnHotButton2.SetImages(HotButtons[2].ButtonIcon, iconPressed);
                btnHotButton2.Matte = Color.Black;
                btnHotButton3.Background = iconBackground;
                btnHotButton3.SetImages(HotButtons[3].ButtonIcon, iconPressed);
                btnHotButton3.Matte = Color.Black;
                btnHotButton4.Background = iconBackground;
                btnHotButton4.SetImages(HotButtons[4].ButtonIcon, iconPressed);
                btnHotButton4.Matte = Color.Black;
                btnHotButton5.Background = iconBackground;
                btnHotButton5.SetImages(HotButtons[5].ButtonIcon, iconPressed);
                btnHotButton5.Matte = Color.Black;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in HotButtonSetIcons:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR HotButtonSetIcons: " + ex.Message);
            }
        }

        [ControlEvent("btnHotButton0", "Click")]
        private void btnHotButton0_Click(object sender, ControlEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                HotButtonWork(0);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnHotButton0_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("btnHotButton1", "Click")]
        private void btnHotButton1_Click(object sender, ControlEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                HotButtonWork(1);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnHotButton1_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("btnHotButton2", "Click")]
        private void btnHotButton2_Click(object sender, ControlEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                HotButtonWork(2);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnHotButton2_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("btnHotButton3", "Click")]
        private void btnHotButton3_Click(object sender, ControlEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                HotButtonWork(3);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnHotButton3_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("btnHotButton4", "Click")]
        private void btnHotButton4_Click(object sender, ControlEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                HotButtonWork(4);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnHotButton4_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        [ControlEvent("btnHotButton5", "Click")]
        private void btnHotButton5_Click(object sender, ControlEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                HotButtonWork(5);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in btnHotButton5_Click:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        private void UseItemByName(string MyItemName)
        {
            try
            {
                foreach (WorldObject item in Core.WorldFilter.GetByOwner(Core.CharacterFilter.Id))
                {
                    if (item.Name.IndexOf(MyItemName) < 0)
                    {
                        continue;
                    }

                    Host.Actions.ApplyItem(item.Id, Core.CharacterFilter.Id);
                    return;
                }
                // Nothing found to use, sound the alarm...
                SoundUhOh.Play();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in UseItemByName:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR UseItemByName: " + ex.Message);
            }
        }

        private void initWorldFilter()
        {
            Core.WorldFilter.ReleaseObject += new EventHandler<ReleaseObjectEventArgs>(WorldFilter_ReleaseObject);
            Core.WorldFilter.MoveObject += new EventHandler<MoveObjectEventArgs>(WorldFilter_MoveObject);
            Core.WorldFilter.CreateObject += new EventHandler<CreateObjectEventArgs>(WorldFilter_CreateObject);
            Core.WorldFilter.ChangeObject += new EventHandler<ChangeObjectEventArgs>(WorldFilter_ChangeObject);
        }

        private void destroyWorldFilter()
        {
            Core.WorldFilter.ReleaseObject -= new EventHandler<ReleaseObjectEventArgs>(WorldFilter_ReleaseObject);
            Core.WorldFilter.MoveObject -= new EventHandler<MoveObjectEventArgs>(WorldFilter_MoveObject);
            Core.WorldFilter.CreateObject -= new EventHandler<CreateObjectEventArgs>(WorldFilter_CreateObject);
            Core.WorldFilter.ChangeObject -= new EventHandler<ChangeObjectEventArgs>(WorldFilter_ChangeObject);
        }

        private void WorldFilter_CreateObject(object sender, CreateObjectEventArgs e)
        {
            try
            {
                if (e.New.Type == 1)
                {
                    bool AddingPlayer = false;
                    if (e.New.Id != Core.CharacterFilter.Id)
                    {
                        //check existing list...
                        //start from the bottom...
                        for (int i = lstPlayers.RowCount - 1; i > -1; i--)
                        {
                            ListRow existingPlayerRow = lstPlayers[i];
                            if (e.New.Id == Convert.ToInt32(existingPlayerRow[5][0]))
                            {
                                AddingPlayer = true;
                                UpdatelstPlayers(i, e.New, false);
                                break;
                            }
                        }

                        if (!AddingPlayer)
                        {
                            lstPlayers.Insert(0);
                            UpdatelstPlayers(0, e.New, true);
                        }
                    }
                    else
                    {
                        MyMonarchGUID = e.New.Values(LongValueKey.Monarch);
                        if (MyMonarchGUID == 0)
                        {
                            MyMonarchGUID = e.New.Id;
                        }
                        if (MonarchListLoaded == false)
                        {
                            LoadMonarchs();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("Error in WorldFilter_CreateObject:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR WorldFilter_CreateObject: " + ex.Message);
            }
        }

        private void WorldFilter_ReleaseObject(object sender, ReleaseObjectEventArgs e)
        {
            try
            {
                if (e.Released.Type == 1)
                {
                    if (e.Released.Id == intCalledTargetGUID)
                    {
                        intCalledTargetGUID = 0;
                    }

                    for (int i = lstPlayers.RowCount - 1; i > -1; i--)
                    {
                        ListRow existingPlayerRow = lstPlayers[i];
                        if (e.Released.Id == Convert.ToInt32(existingPlayerRow[5][0].ToString()))
                        {
                            Host.Actions.AddChatText("MiniPK says, Removing Character=" + existingPlayerRow[1][0].ToString().Trim() + "  MonarchGUID=" + existingPlayerRow[4][0].ToString().Trim() + "  MonarchName=" + existingPlayerRow[7][0].ToString().Trim(), 1);
                            lstPlayers.Delete(i);
                        }
                    }
                }
                else
                {
                    foreach (Vuln MyVuln in Vulns.ToArray())
                    {
                        if (MyVuln.VulnTargetGUID == e.Released.Id)
                        {
                            Vulns.Remove(MyVuln);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("Error in WorldFilter_ReleaseObject:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR WorldFilter_ReleaseObject: " + ex.Message);
            }
        }

        private void WorldFilter_ChangeObject(object sender, ChangeObjectEventArgs e)
        {
        }

        private void WorldFilter_MoveObject(object sender, MoveObjectEventArgs e)
        {
            if (e.Moved.Type == 1)
            {
            }
        }

        private void LogMeOut()
        {
            try
            {
                //Try to log out at most every 2 seconds until logging off has started.
                if (LoggingOff != true)
                {
                    TimeSpan MyLogOutTry = (DateTime.Now - LastLogOutTry);
                    if (MyLogOutTry.TotalMilliseconds > 2000)
                    {
                        Host.Actions.Logout();
                        LastLogOutTry = System.DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in LogMeOut:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR LogMeOut: " + ex.Message);
            }
        }

        private string RelativeCoordinates(CoordsObject ToCoordinates)
        {
            try
            {
                if (!Host.Actions.IsValidObject(Core.CharacterFilter.Id))
                {
                    return null;
                }

                // Refresh my player location before building the display string...
                WorldObject ToPlayer = Core.WorldFilter[Core.CharacterFilter.Id];
                CoordsObject CurrentLoc = ToPlayer.Coordinates();
                Decimal MyEW = Convert.ToDecimal(ToCoordinates.EastWest) - Convert.ToDecimal(CurrentLoc.EastWest);
                Decimal MyNS = Convert.ToDecimal(ToCoordinates.NorthSouth) - Convert.ToDecimal(CurrentLoc.NorthSouth);
                String MyLocation = "";
                if (MyNS < 0)
                {
                    MyNS = MyNS * -1;
                    MyLocation = MyLocation + MyNS.ToString("#0.0").Trim() + "s";
                }
                else
                {
                    MyLocation = MyLocation + MyNS.ToString("#0.0").Trim() + "n";
                }
                if (MyEW < 0)
                {
                    MyEW = MyEW * -1;
                    MyLocation = MyLocation + " " + MyEW.ToString("#0.0").Trim() + "w";
                }
                else
                {
                    MyLocation = MyLocation + " " + MyEW.ToString("#0.0").Trim() + "e";
                }

                if (MyEW > 9 | MyNS > 9)
                {
                    return "Distant";
                }
                else
                {
                    return MyLocation;
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in RelativeCoordinates:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR RelativeCoordinates: " + ex.Message);
                return null;
            }
        }

        private void ReviewPlayerList()
        {
            try
            {
                // Update the current player list rows.
                for (int i = lstPlayers.RowCount - 1; i > -1; i--)
                {
                    ListRow MyRow = lstPlayers[i];
                    WorldObject MyObj = Core.WorldFilter[Convert.ToInt32(MyRow[5][0].ToString())];
                    if (MyObj == null)
                    {
                        lstPlayers.Delete(i);
                    }
                    else
                    {
                        UpdatelstPlayers(i, MyObj, false);
                    }

                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in ReviewPlayerList:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR ReviewPlayerList: " + ex.Message);
            }
        }

        private bool SortlstPlayers()
        {
            try
            {
                Boolean MyChange = false;

                for (int i = lstPlayers.RowCount - 1; i > 0; i--)
                {
                    ListRow aListRow = lstPlayers[i];
                    ListRow aListRow2 = lstPlayers[i - 1];
                    if (Convert.ToDecimal(aListRow[11][0]) < Convert.ToDecimal(aListRow2[11][0]))
                    {
                        WorldObject aWO = Core.WorldFilter[Convert.ToInt32(aListRow[5][0].ToString())];
                        WorldObject aWO2 = Core.WorldFilter[Convert.ToInt32(aListRow2[5][0].ToString())];

                        UpdatelstPlayers(i - 1, aWO, false);
                        UpdatelstPlayers(i, aWO2, false);
                        MyChange = true;
                    }
                }
                return MyChange;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in SortlstPlayers:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR SortlstPlayers: " + ex.Message);
                return false;
            }
        }

        private void UpdatelstPlayers(int i, WorldObject lstCharacter, bool AddingPlayer)
        {
            try
            {
                ListRow MyRow = lstPlayers[i];

                // Clear field 0 to avoid multiple selection in following steps...
                MyRow[0][1] = null;
                MyRow[1][0] = lstCharacter.Name.Trim();

                // Clear the weapon icon before looking it up again...
                MyRow[2][1] = null;
                MyRow[3][0] = RelativeCoordinates(lstCharacter.Coordinates());
                MyRow[10][0] = "";
                Double MyDistance = Core.WorldFilter.Distance(Core.CharacterFilter.Id, lstCharacter.Id, true);
                MyRow[11][0] = MyDistance;

                //Find one of the equipped weapons from inventory each time to match list...
                foreach (WorldObject MyObject in Core.WorldFilter.GetByOwner(lstCharacter.Id))
                {
                    if (MyObject.Name.IndexOf("arrow", 0) >= 0)
                    {
                        continue;
                    }

                    string MyObjectClassName = MyObject.ObjectClass.ToString().Trim();
                    if (MyObjectClassName == "MeleeWeapon" || MyObjectClassName == "WandStaffOrb" || MyObjectClassName == "MissileWeapon")
                    {
                        MyRow[2][1] = MyObject.Icon | 0x06000000;
                        MyRow[10][0] = MyObject.Id.ToString().Trim();

                        //main hand...
                        if (MyObject.Id == Host.Actions.CurrentSelection)
                        {
                            MyRow[0][1] = MyObject.Icon | 0x06000000;
                        }

                        break;
                    }
                }

                bool MonarchLookup = AddingPlayer || Convert.ToInt32(MyRow[5][0]) != lstCharacter.Id || Convert.ToInt32(MyRow[4][0]) != lstCharacter.Values(LongValueKey.Monarch);
                MyRow[4][0] = lstCharacter.Values(LongValueKey.Monarch);
                MyRow[5][0] = lstCharacter.Id;
                MyRow[6][0] = Core.WorldFilter.Distance(Core.CharacterFilter.Id, Convert.ToInt32(MyRow[5][0]), true).ToString().Trim();
                if (MonarchLookup)
                {
                    MyRow[7][0] = "";
                    MyRow[8][0] = "";
                    MyRow[9][0] = "N";
                }
                playerMonarchName(lstCharacter, MyRow);
                if (AddingPlayer)
                {
                    playMiniPKSounds(MyRow[9][0].ToString().Trim());
                    TimeSpan initialAddInterval = DateTime.Now - MiniPKInitTime;
                    MyRow[12][0] = initialAddInterval.TotalMilliseconds.ToString().Trim();
                    WriteLogFile(0, "MiniPK: Player Found:" + MyRow[1][0].ToString().Trim() + "   Monarch Name:" + MyRow[7][0].ToString().Trim() + "   Monarch Status:" + MyRow[9][0].ToString().Trim());
                }

                switch (MyRow[9][0].ToString().Trim())
                {
                    case ("F"):
                        if (MyDistance < .3)
                        {
                            lstPlayers[i][1].Color = Color.LawnGreen;
                        }
                        else
                        {
                            lstPlayers[i][1].Color = Color.DarkGreen;
                        }
                        break;
                    case ("N"):
                        if (MyDistance < .3)
                        {
                            lstPlayers[i][1].Color = Color.AntiqueWhite;
                        }
                        else
                        {
                            lstPlayers[i][1].Color = Color.Gray;
                        }
                        break;
                    case ("W"):
                        if (MyDistance < .3)
                        {
                            lstPlayers[i][1].Color = Color.Yellow;
                        }
                        else
                        {
                            lstPlayers[i][1].Color = Color.DarkGoldenrod;
                        }
                        break;
                    case ("K"):
                        if (MyDistance < .3)
                        {
                            lstPlayers[i][1].Color = Color.Red;
                        }
                        else
                        {
                            lstPlayers[i][1].Color = Color.DarkRed;
                        }
                        break;
                    case ("S"):
                        if (MyDistance < .3)
                        {
                            lstPlayers[i][1].Color = Color.RoyalBlue;
                        }
                        else
                        {
                            lstPlayers[i][1].Color = Color.DarkBlue;
                        }
                        break;
                    default:
                        lstPlayers[i][1].Color = Color.Yellow;
                        break;
                }

                // log out if a hostile player comes close while AFK...
                if (AFKFlag)
                {
                    if (MonarchListLoaded && MyDistance < .6)
                    {
                        string MyHostileStatus = "KWN";
                        if (MyHostileStatus.IndexOf(MyRow[9][0].ToString().Trim()) > -1)
                        {
                            if (chkAFKSpamHostiles.Checked)
                            {
                                String MyPlayerInfo = "AFKTARGET=";
                                MyPlayerInfo += MyRow[1][0].ToString().Trim();
                                MyPlayerInfo += "   TGUID=";
                                MyPlayerInfo += MyRow[5][0].ToString().Trim();
                                MyPlayerInfo += "   MONARCH=";
                                MyPlayerInfo += MyRow[7][0].ToString().Trim();

                                Host.Actions.InvokeChatParser("/f " + MyPlayerInfo);
                            }
                            LogMeOut();
                        }
                    }
                }

                if (intCalledTargetGUID != 0 && AuthorizedUser && chkShowTarget3D.Checked)
                {
                    if (CalledArrowObject != null)
                    {
                        CalledArrowObject.Visible = false;
                        CalledArrowObject.Dispose();
                        CalledArrowObject = null;
                    }
                    if (Host.Actions.IsValidObject(intCalledTargetGUID))
                    {
                        CalledArrowObject = Core.D3DService.MarkObjectWithShape(intCalledTargetGUID, D3DShape.VerticalArrow, unchecked((int)0xFFBB0000));
                        CalledArrowObject.Color2 = unchecked((int)0xFFFFFFFF);
                        CalledArrowObject.PBounce = 2;
                        CalledArrowObject.HBounce = 1;
                        CalledArrowObject.OrientToCamera(true);
                        CalledArrowObject.Visible = true;
                    }
                }
                else
                {
                    if (CalledArrowObject != null)
                    {
                        CalledArrowObject.Visible = false;
                    }
                }

                // Monarch Status Codes...
                // N-Neutral, F-Friend, W-Wary, K-KoS, S-My Clannie
                if (lstCharacter.Id == Host.Actions.CurrentSelection)
                {
                    MyRow[0][1] = iconTarget;
                }
                else if (lstCharacter.Id == intCalledTargetGUID)
                {
                    MyRow[0][1] = iconCalledTarget;
                }

                ReviewVulns();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in UpdatelstPlayers:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR UpdatelstPlayers: " + ex.Message);
            }
        }

        [ControlEvent("lstPlayers", "Selected")]
        private void lstPlayers_Selected(object sender, ListSelectEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                ListRow MyRow = lstPlayers[e.Row];
                int MyGUID = Convert.ToInt32(MyRow[5][0].ToString());
                WorldObject MyCharacter = Core.WorldFilter[MyGUID];
                switch (e.Column)
                {
                    case 0:
                        Host.Actions.SelectItem(MyGUID);
                        intCalledTargetGUID = 0;
                        break;
                    case 1:
                        if (chkEchoPlayer.Checked)
                        {
                            Host.Actions.AddChatText("MiniPK says, Character=" + MyRow[1][0].ToString().Trim() + "  MonarchGUID=" + MyRow[4][0].ToString().Trim() + "  MonarchName=" + MyRow[7][0].ToString().Trim(), 1);
                        }
                        Host.Actions.SelectItem(MyGUID);
                        break;
                    case 2:
                        string WeaponID = MyRow[10][0].ToString().Trim();
                        if (WeaponID.Length > 1)
                        {
                            Host.Actions.SelectItem(Convert.ToInt32(WeaponID));
                        }
                        break;
                    case 3:
                        Host.Actions.SelectItem(MyGUID);

                        intCalledTargetGUID = MyGUID;
                        CoordsObject MyCoordinates = MyCharacter.Coordinates();
                        Decimal MyEW = Convert.ToDecimal(MyCoordinates.EastWest);
                        Decimal MyNS = Convert.ToDecimal(MyCoordinates.NorthSouth);
                        String MyLocation = "TARGET=";
                        MyLocation += MyRow[1][0].ToString().Trim();
                        MyLocation += "   TGUID=";
                        MyLocation += MyRow[5][0].ToString().Trim();
                        MyLocation += "   MONARCH=";
                        MyLocation += MyRow[7][0].ToString().Trim();
                        MyLocation += "  COORDS=";
                        if (MyNS < 0)
                        {
                            MyNS = MyNS * -1;
                            MyLocation = MyLocation + MyNS.ToString("#0.0").Trim() + "s";
                        }
                        else
                        {
                            MyLocation = MyLocation + MyNS.ToString("#0.0").Trim() + "n";
                        }
                        if (MyEW < 0)
                        {
                            MyEW = MyEW * -1;
                            MyLocation = MyLocation + " " + MyEW.ToString("#0.0").Trim() + "w";
                        }
                        else
                        {
                            MyLocation = MyLocation + " " + MyEW.ToString("#0.0").Trim() + "e";
                        }

                        if (intFellowLeaderGUID != 0)
                        {
                            Host.Actions.InvokeChatParser("/f " + MyLocation);
                        }
                        Host.Actions.InvokeChatParser("/a " + MyLocation);
                        break;
                    default:
                        break;
                }
                ReviewPlayerList();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in lstPlayers_Selected:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR lstPlayers_Selected: " + ex.Message);
            }
        }

        [ControlEvent("lstMonarchs", "Selected")]
        private void lstMonarchs_Selected(object sender, ListSelectEventArgs e)
        {
            try
            {
                ListRow MyRow = lstMonarchs[e.Row];
                ListRow MyPlayerRow;

                switch (MyRow[3][0].ToString().Trim())
                {
                    case ("S"):
                        MyRow[3][0] = "F";
                        MyRow[0][1] = iconFMonarch;
                        lstMonarchs[e.Row][1].Color = Color.LawnGreen;
                        lstMonarchs[e.Row][2].Color = Color.LawnGreen;
                        Host.Actions.AddChatText("MiniPK changed " + MyRow[2][0].ToString().Trim() + " to Friendly.", 1);
                        break;
                    case ("F"):
                        MyRow[3][0] = "N";
                        MyRow[0][1] = iconNMonarch;
                        lstMonarchs[e.Row][1].Color = Color.AntiqueWhite;
                        lstMonarchs[e.Row][2].Color = Color.AntiqueWhite;
                        Host.Actions.AddChatText("MiniPK changed " + MyRow[2][0].ToString().Trim() + " to Neutral.", 1);
                        break;
                    case ("N"):
                        MyRow[3][0] = "W";
                        MyRow[0][1] = iconWMonarch;
                        lstMonarchs[e.Row][1].Color = Color.Yellow;
                        lstMonarchs[e.Row][2].Color = Color.Yellow;
                        Host.Actions.AddChatText("MiniPK changed " + MyRow[2][0].ToString().Trim() + " to Wary.", 1);
                        break;
                    case ("W"):
                        MyRow[3][0] = "K";
                        MyRow[0][1] = iconKMonarch;
                        lstMonarchs[e.Row][1].Color = Color.Red;
                        lstMonarchs[e.Row][2].Color = Color.Red;
                        Host.Actions.AddChatText("MiniPK changed " + MyRow[2][0].ToString().Trim() + " to KoS.", 1);
                        break;
                    case ("K"):
                        MyRow[3][0] = "S";
                        MyRow[0][1] = iconSMonarch;
                        lstMonarchs[e.Row][1].Color = Color.RoyalBlue;
                        lstMonarchs[e.Row][2].Color = Color.RoyalBlue;
                        Host.Actions.AddChatText("MiniPK changed " + MyRow[2][0].ToString().Trim() + " to my clan.", 1);
                        break;
                    default:
                        MyRow[3][0] = "W";
                        MyRow[0][1] = iconWMonarch;
                        lstMonarchs[e.Row][1].Color = Color.Yellow;
                        lstMonarchs[e.Row][2].Color = Color.Yellow;
                        break;
                }

                for (int i = 0; i < lstPlayers.RowCount; i++)
                {
                    MyPlayerRow = lstPlayers[i];
                    if (MyPlayerRow[8][0].ToString().Trim() == MyRow[1][0].ToString().Trim())
                    {
                        MyPlayerRow[9][0] = MyRow[3][0];
                    }
                }

                MonarchsToArray(Convert.ToInt32(MyRow[1][0]), MyRow[2][0].ToString().Trim(), MyRow[3][0].ToString().Trim(), 0);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in lstMonarchs_Selected:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR lstMonarchs_Selected: " + ex.Message);
            }
        }

        private string trimMonarchName(string strMonarchName)
        {
            try
            {
                int strLen = strMonarchName.Length;

                if (strLen > 0)
                {
                    if (strLen > 10)
                    {
                        if (strMonarchName.Substring(0, 9) == "High King")
                        {
                            strMonarchName = strMonarchName.Substring(9, strLen - 9).Trim();
                            return strMonarchName;
                        }
                        else if (strMonarchName.Substring(0, 10) == "High Queen")
                        {
                            strMonarchName = strMonarchName.Substring(10, strLen - 10).Trim();
                            return strMonarchName;
                        }
                    }
                    int spacePos = strMonarchName.IndexOf(" ", 0, strLen);
                    strMonarchName = strMonarchName.Substring(spacePos, strLen - spacePos).Trim();
                }

                return strMonarchName;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in trimMonarchName:" + strMonarchName + "   " + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR trimMonarchName: " + ex.Message);
                return "";
            }
        }

        private void playerMonarchName(WorldObject objCharacter, ListRow playerRow)
        {
            try
            {
                if (!MonarchListLoaded)
                {
                    return;
                }
                // if player GUID and name already set reduce required compute.
                if (playerRow[7][0].ToString().Trim() != "" && playerRow[8][0].ToString().Trim() != "")
                {
                    return;
                }

                // Get player's monarch name from the monarch title...
                string monarch = objCharacter.Values(StringValueKey.MonarchName);
                monarch = trimMonarchName(monarch);

                //get monarch guid
                int monarchGUID = objCharacter.Values(LongValueKey.Monarch);
                if (monarchGUID == 0 || monarchGUID == objCharacter.Id)
                {
                    monarchGUID = objCharacter.Id;
                    monarch = objCharacter.Name.Trim();
                }

                // check internal list...
                foreach (Monarch myMonarch in Monarchs.ToArray())
                {
                    if (monarchGUID == myMonarch.MonarchGUID)
                    {
                        monarch = myMonarch.MonarchName;
                        playerRow[7][0] = monarch;
                        playerRow[8][0] = myMonarch.MonarchGUID.ToString().Trim();
                        playerRow[9][0] = myMonarch.MonarchStatus.Trim();
                        myMonarch.MonarchIDCount = myMonarch.MonarchIDCount + 1;
                        return;
                    }
                }

                // wasn't local, add unknown monarchs to list...
                if (monarch.Trim().Length > 0)
                {
                    ListRow MonarchRow = lstMonarchs.Insert(0);
                    MonarchRow[0][1] = iconWMonarch;
                    MonarchRow[1][0] = monarchGUID.ToString().Trim();
                    lstMonarchs[0][1].Color = Color.Yellow;
                    MonarchRow[2][0] = monarch;
                    lstMonarchs[0][2].Color = Color.Yellow;
                    MonarchRow[3][0] = "W";
                    playerRow[7][0] = monarch;
                    playerRow[8][0] = monarchGUID.ToString().Trim();
                    playerRow[9][0] = "W";
                    MonarchsToArray(monarchGUID, monarch.Trim(), "W", 0);
                }
                else
                {
                    playerRow[7][0] = "";
                    playerRow[8][0] = monarchGUID.ToString().Trim();
                    playerRow[9][0] = "W";

                    if (Convert.ToDecimal(playerRow[11][0]) < Convert.ToDecimal(.3) && objCharacter.LastIdTime == 0)
                    {
                        Host.Actions.AddChatText("Requesting ID from server for Monarch info for: " + objCharacter.Name, 1);
                        Host.Actions.RequestId(objCharacter.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in MonarchName:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR MonarchName: " + ex.Message);
            }
        }

        private void SaveMonarchs()
        {
            try
            {
                if (MonarchListLoaded == false)
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                XmlElement elem = (XmlElement)doc.AppendChild(doc.CreateElement("MONARCHINFO"));
                elem.SetAttribute("version", "3.0.1");
                foreach (Monarch aMonarch in Monarchs.ToArray())
                {
                    if (aMonarch.MonarchGUID != 0 && aMonarch.MonarchName != "")
                    {
                        elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("MON"));
                        elem.SetAttribute("n", aMonarch.MonarchName.Trim());
                        elem.SetAttribute("g", aMonarch.MonarchGUID.ToString().Trim());
                        elem.SetAttribute("s", aMonarch.MonarchStatus.Trim());
                        elem.SetAttribute("c", aMonarch.MonarchIDCount.ToString().Trim());
                    }
                }
                XmlWriterSettings MyXMLSettings = new XmlWriterSettings();
                MyXMLSettings.Indent = true;
                MyXMLSettings.IndentChars = ("    ");
                string MyFile = MyAppPath.Trim() + MyMonarchGUID.ToString().Trim() + ".xml";
                using (XmlWriter writer = XmlWriter.Create(MyFile, MyXMLSettings))
                {
                    doc.Save(writer);
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in SaveMonarchs:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR SaveMonarchs: " + ex.Message);
            }
        }

        private void LoadMonarchs()
        {
            string MUstr = "";
            try
            {
                // first load default monarch from website...
                if (txtMonarchURL.Text.ToString().Trim() != "" && txtMonarchURL.Text.ToString().Trim() != "Your Monarch URL")
                {
                    MUstr = "http://" + txtMonarchURL.Text.ToString().Trim() + MyMonarchGUID.ToString().Trim() + ".xml";
                    Host.Actions.AddChatText("MiniPK: Loading: " + MUstr, 1);
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(MUstr);
                    ParseMonarchs(doc);
                }
                else
                {
                    LoadMonarchsLocal();
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK: Failed monarch load from: " + MUstr + "   " + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR LoadMonarchs: " + ex.Message);
                // as last resort load monarchs from local disk...
                LoadMonarchsLocal();
            }
        }

        private void LoadMonarchsLocal()
        {
            try
            {
                string MyFile = MyAppPath.Trim() + MyMonarchGUID.ToString().Trim() + ".xml";
                Host.Actions.AddChatText("MiniPK: Loading local: " + MyFile, 1);
                FileInfo file = new FileInfo(MyFile);
                if (!file.Exists)
                {
                    //new file...
                    MonarchListLoaded = true;
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(file.FullName);
                ParseMonarchs(doc);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK: Error in LoadMonarchsLocal:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR LoadMonarchsLocal: " + ex.Message);
                MonarchListLoaded = false;
            }
        }

        private void ParseMonarchs(XmlDocument doc)
        {
            try
            {
                foreach (XmlElement MonarchNode in doc.DocumentElement.SelectNodes("MON"))
                {
                    //actually get insert location
                    int insertRow = lstMonarchs.RowCount;
                    for (int i = 0; i < lstMonarchs.RowCount; i++)
                    {
                        ListRow existingMonarchRow = lstMonarchs[i];
                        if (string.CompareOrdinal(MonarchNode.GetAttribute("n").Trim(), existingMonarchRow[2][0].ToString().Trim()) < 0)
                        {
                            insertRow = i;
                            break;
                        }
                    }

                    //insert row alpha sorted...
                    ListRow MonarchRow = lstMonarchs.Insert(insertRow);
                    MonarchRow[1][0] = MonarchNode.GetAttribute("g");
                    MonarchRow[2][0] = MonarchNode.GetAttribute("n");
                    MonarchRow[3][0] = MonarchNode.GetAttribute("s");
                    Int32 MIDCount = 0;
                    if (MonarchNode.HasAttribute("c"))
                    {
                        MIDCount = Convert.ToInt32(MonarchNode.GetAttribute("c"));
                    }

                    MonarchsToArray(Convert.ToInt32(MonarchNode.GetAttribute("g")), MonarchNode.GetAttribute("n").Trim(), MonarchNode.GetAttribute("s").Trim(), MIDCount);

                    switch (MonarchRow[3][0].ToString().Trim())
                    {
                        case ("F"):
                            MonarchRow[0][1] = iconFMonarch;
                            lstMonarchs[insertRow][1].Color = Color.LawnGreen;
                            lstMonarchs[insertRow][2].Color = Color.LawnGreen;
                            break;
                        case ("N"):
                            MonarchRow[0][1] = iconNMonarch;
                            lstMonarchs[insertRow][1].Color = Color.AntiqueWhite;
                            lstMonarchs[insertRow][2].Color = Color.AntiqueWhite;
                            break;
                        case ("W"):
                            MonarchRow[0][1] = iconWMonarch;
                            lstMonarchs[insertRow][1].Color = Color.Yellow;
                            lstMonarchs[insertRow][2].Color = Color.Yellow;
                            break;
                        case ("K"):
                            MonarchRow[0][1] = iconKMonarch;
                            lstMonarchs[insertRow][1].Color = Color.Red;
                            lstMonarchs[insertRow][2].Color = Color.Red;
                            break;
                        case ("S"):
                            MonarchRow[0][1] = iconSMonarch;
                            lstMonarchs[insertRow][1].Color = Color.RoyalBlue;
                            lstMonarchs[insertRow][2].Color = Color.RoyalBlue;
                            break;
                        default:
                            MonarchRow[3][0] = "W";
                            MonarchRow[0][1] = iconWMonarch;
                            lstMonarchs[insertRow][1].Color = Color.Yellow;
                            lstMonarchs[insertRow][2].Color = Color.Yellow;
                            break;
                    }
                }
                MonarchListLoaded = true;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK: Error in ParseMonarchs:" + ex.Message, 1);
                Host.Actions.AddChatText("MiniPK: You may have a corrupt Monarch file.", 1);
                WriteLogFile(0, "MiniPK ERROR ParseMonarchs: " + ex.Message);
                MonarchListLoaded = false;
            }
        }

        private void MonarchsToArray(int CheckMonarchGUID, string CheckMonarchName, string CheckMonarchStatus, int CheckMonarchIDCounter)
        {
            try
            {
                foreach (Monarch MyMonarch in Monarchs.ToArray())
                {
                    if (MyMonarch.MonarchGUID == CheckMonarchGUID)
                    {
                        MyMonarch.MonarchName = CheckMonarchName;
                        MyMonarch.MonarchStatus = CheckMonarchStatus;
                        return;
                    }
                }
                Monarch NewMonarch = new Monarch();
                NewMonarch.MonarchName = CheckMonarchName;
                NewMonarch.MonarchStatus = CheckMonarchStatus;
                NewMonarch.MonarchGUID = CheckMonarchGUID;
                NewMonarch.MonarchIDCount = CheckMonarchIDCounter;
                NewMonarch.MonarchIDTimer = DateTime.Now;
                Monarchs.Add(NewMonarch);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in MonarchsToArray:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR MonarchsToArray: " + ex.Message);
            }
        }

        private void OpenLogFile()
        {
            try
            {
                string MyLogFileName = MyAppPath.Trim() + "Log" + DateTime.Now.ToString("yyyyMMdd") + ".log";
                // create file if it doesn't exist...
                FileStream fs1 = new FileStream(MyLogFileName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                fs1.Close();

                LogFileWriter = new StreamWriter(MyLogFileName, true, System.Text.Encoding.ASCII);
                LogFileWriter.AutoFlush = true;
                LogFileOpen = true;

            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in OpenLogFile:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR OpenLogFile: " + ex.Message);
            }
        }

        private void WriteLogFile(int LogTextStatus, string strLogText)
        {
            try
            {
                if (!LogFileOpen)
                {
                    return;
                }

                // log the text...
                LogFileWriter.Write(DateTime.Now + ":" + strLogText.Trim() + "\r\n");
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in WriteLogFile:" + ex.Message, 1);
                LogFileOpen = false;
                WriteLogFile(0, "MiniPK ERROR WriteLogFile: " + ex.Message);
            }
        }

        private void CloseLogFile()
        {
            try
            {
                LogFileWriter.Flush();
                LogFileOpen = false;
                LogFileWriter.Close();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in CloseLogFile:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR CloseLogFile: " + ex.Message);
                // what the log file can't take is dropped, so its stream doesn't fail again when finalized...
                if (LogFileWriter != null && LogFileWriter.BaseStream != null)
                {
                    GC.SuppressFinalize(LogFileWriter.BaseStream);
                }
            }
        }

        private void SaveOptions()
        {
            try
            {
                if (MonarchListLoaded == false)
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                XmlElement elem = (XmlElement)doc.AppendChild(doc.CreateElement("MiniPK"));
                elem.SetAttribute("version", "3.0.1");

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "URL");
                elem.SetAttribute("v", txtMonarchURL.Text.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "SORT");
                elem.SetAttribute("v", chkSortPlayers.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "ECHO");
                elem.SetAttribute("v", chkEchoPlayer.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "KSound");
                elem.SetAttribute("v", chkPlayKSound.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "WSound");
                elem.SetAttribute("v", chkPlayWSound.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "NSound");
                elem.SetAttribute("v", chkPlayNSound.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "FSound");
                elem.SetAttribute("v", chkPlayFSound.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "SSound");
                elem.SetAttribute("v", chkPlaySSound.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "BuffSound");
                elem.SetAttribute("v", chkPlayBuffs.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "BufferSpellCast");
                elem.SetAttribute("v", chkBufferSpellCast.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "FilterTargets");
                elem.SetAttribute("v", chkFilterTargets.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "FilterVulns");
                elem.SetAttribute("v", chkFilterVulns.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "ShowTarget3D");
                elem.SetAttribute("v", chkShowTarget3D.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "LogGameText");
                elem.SetAttribute("v", chkLogGameText.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "IgnoreGeneral");
                elem.SetAttribute("v", chkIgnoreGeneral.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "IgnoreTrade");
                elem.SetAttribute("v", chkIgnoreTrade.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "IgnoreLFG");
                elem.SetAttribute("v", chkIgnoreLFG.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "IgnoreSpellWords");
                elem.SetAttribute("v", chkIgnoreSpellWords.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "IgnoreEvades");
                elem.SetAttribute("v", chkIgnoreEvades.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "FilterSpam");
                elem.SetAttribute("v", chkFilterSpam.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "Home");
                elem.SetAttribute("v", chkHome.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "House");
                elem.SetAttribute("v", chkHouse.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "Mansion");
                elem.SetAttribute("v", chkMansion.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "HomeTown");
                elem.SetAttribute("v", chkHomeTown.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "AFK");
                elem.SetAttribute("v", chkAFK.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "AFKPassword");
                elem.SetAttribute("v", txtAFKPassword.Text.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "LogOff");
                elem.SetAttribute("v", chkLogOff.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "AFKInfo");
                elem.SetAttribute("v", chkAFKInfo.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "AutoAFK");
                elem.SetAttribute("v", chkAutoAFK.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "AFKSpamHostiles");
                elem.SetAttribute("v", chkAFKSpamHostiles.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "AFKLogFromSpam");
                elem.SetAttribute("v", chkAFKLogFromSpam.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "GUID");
                elem.SetAttribute("v", chkGUID.Checked.ToString().Trim());

                elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                elem.SetAttribute("n", "FTPPolitics");
                elem.SetAttribute("d", txtDomain.Text.ToString().Trim());
                elem.SetAttribute("p", txtPath.Text.ToString().Trim());
                elem.SetAttribute("u", txtUserID.Text.ToString().Trim());
                elem.SetAttribute("v", txtPassword.Text.ToString().Trim());

                for (int i = 0; i < 6; i++)
                {
                    elem = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("OPT"));
                    elem.SetAttribute("n", "HotButton");
                    elem.SetAttribute("c", i.ToString().Trim());
                    elem.SetAttribute("y", HotButtons[i].ButtonType.Trim());
                    elem.SetAttribute("i", HotButtons[i].ButtonIcon.ToString().Trim());
                    elem.SetAttribute("t", HotButtons[i].ButtonName.Trim());
                    elem.SetAttribute("s", HotButtons[i].SpellID.ToString().Trim());
                }

                XmlWriterSettings MyXMLSettings = new XmlWriterSettings();
                MyXMLSettings.Indent = true;
                MyXMLSettings.IndentChars = ("    ");
                using (XmlWriter writer = XmlWriter.Create(MyConfigFile, MyXMLSettings))
                {
                    doc.Save(writer);
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in SaveOptions:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR SaveOptions: " + ex.Message);
            }
        }

        private void LoadOptions()
        {
            try
            {
                // Hotbutton defaults...
                HotButtons[0].ButtonName = "Health Philtre";
                HotButtons[1].ButtonName = "Stamina Philtre";
                HotButtons[2].ButtonName = "Healing Kit";
                HotButtons[3].ButtonName = "Heal Self 7";
                HotButtons[4].ButtonName = "Stamina to Health 3";
                HotButtons[5].ButtonName = "Life stone recall";
                HotButtons[0].ButtonIcon = iconHealthElixir;
                HotButtons[1].ButtonIcon = iconStamElixir;
                HotButtons[2].ButtonIcon = iconHealKit;
                HotButtons[3].ButtonIcon = iconHealSpell;
                HotButtons[4].ButtonIcon = iconStam2Health;
                HotButtons[5].ButtonIcon = iconRecallLS;
                HotButtons[0].ButtonType = "I";
                HotButtons[1].ButtonType = "I";
                HotButtons[2].ButtonType = "I";
                HotButtons[3].ButtonType = "S";
                HotButtons[4].ButtonType = "S";
                HotButtons[5].ButtonType = "S";
                HotButtons[0].SpellID = 0;
                HotButtons[1].SpellID = 0;
                HotButtons[2].SpellID = 0;
                HotButtons[3].SpellID = 2073;
                HotButtons[4].SpellID = 1665;
                HotButtons[5].SpellID = 1635;
                HotButtonSetIcons();

                // Option defaults...
                chkShowTarget3D.Checked = true;
                chkEchoPlayer.Checked = true;
                chkPlayKSound.Checked = true;
                chkPlayWSound.Checked = true;
                chkPlayNSound.Checked = true;
                chkPlayFSound.Checked = true;
                chkPlaySSound.Checked = true;

                FileInfo file = new FileInfo(MyConfigFile);
                if (!file.Exists)
                {
                    //first login, keep the defaults...
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(file.FullName);
                foreach (XmlElement node in doc.DocumentElement.SelectNodes("OPT"))
                {
                    switch (node.GetAttribute("n").Trim())
                    {
                        case ("URL"):
                            if (node.GetAttribute("v").Trim() == "")
                            {
                                txtMonarchURL.Text = "Your Monarch URL";
                            }
                            else
                            {
                                txtMonarchURL.Text = node.GetAttribute("v").Trim();
                            }
                            break;
                        case ("SORT"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkSortPlayers.Checked = false;
                            }
                            else
                            {
                                chkSortPlayers.Checked = true;
                            }
                            break;
                        case ("ECHO"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkEchoPlayer.Checked = false;
                            }
                            else
                            {
                                chkEchoPlayer.Checked = true;
                            }
                            break;
                        case ("KSound"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkPlayKSound.Checked = false;
                            }
                            else
                            {
                                chkPlayKSound.Checked = true;
                            }
                            break;
                        case ("WSound"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkPlayWSound.Checked = false;
                            }
                            else
                            {
                                chkPlayWSound.Checked = true;
                            }
                            break;
                        case ("NSound"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkPlayNSound.Checked = false;
                            }
                            else
                            {
                                chkPlayNSound.Checked = true;
                            }
                            break;
                        case ("FSound"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkPlayFSound.Checked = false;
                            }
                            else
                            {
                                chkPlayFSound.Checked = true;
                            }
                            break;
                        case ("SSound"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkPlaySSound.Checked = false;
                            }
                            else
                            {
                                chkPlaySSound.Checked = true;
                            }
                            break;
                        case ("BuffSound"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkPlayBuffs.Checked = false;
                            }
                            else
                            {
                                chkPlayBuffs.Checked = true;
                            }
                            break;
                        case ("BufferSpellCast"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkBufferSpellCast.Checked = false;
                            }
                            else
                            {
                                chkBufferSpellCast.Checked = true;
                            }
                            break;
                        case ("FilterTargets"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkFilterTargets.Checked = false;
                            }
                            else
                            {
                                chkFilterTargets.Checked = true;
                            }
                            break;
                        case ("FilterVulns"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkFilterVulns.Checked = false;
                            }
                            else
                            {
                                chkFilterVulns.Checked = true;
                            }
                            break;
                        case ("ShowTarget3D"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkShowTarget3D.Checked = false;
                            }
                            else
                            {
                                chkShowTarget3D.Checked = true;
                            }
                            break;
                        case ("LogGameText"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkLogGameText.Checked = false;
                            }
                            else
                            {
                                chkLogGameText.Checked = true;
                            }
                            break;
                        case ("IgnoreGeneral"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkIgnoreGeneral.Checked = false;
                            }
                            else
                            {
                                chkIgnoreGeneral.Checked = true;
                            }
                            break;
                        case ("IgnoreTrade"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkIgnoreTrade.Checked = false;
                            }
                            else
                            {
                                chkIgnoreTrade.Checked = true;
                            }
                            break;
                        case ("IgnoreLFG"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkIgnoreLFG.Checked = false;
                            }
                            else
                            {
                                chkIgnoreLFG.Checked = true;
                            }
                            break;
                        case ("IgnoreSpellWords"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkIgnoreSpellWords.Checked = false;
                            }
                            else
                            {
                                chkIgnoreSpellWords.Checked = true;
                            }
                            break;
                        case ("IgnoreEvades"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkIgnoreEvades.Checked = false;
                            }
                            else
                            {
                                chkIgnoreEvades.Checked = true;
                            }
                            break;
                        case ("FilterSpam"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkFilterSpam.Checked = false;
                            }
                            else
                            {
                                chkFilterSpam.Checked = true;
                            }
                            break;
                        case ("Home"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkHome.Checked = false;
                            }
                            else
                            {
                                chkHome.Checked = true;
                            }
                            break;
                        case ("House"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkHouse.Checked = false;
                            }
                            else
                            {
                                chkHouse.Checked = true;
                            }
                            break;
                        case ("Mansion"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkMansion.Checked = false;
                            }
                            else
                            {
                                chkMansion.Checked = true;
                            }
                            break;
                        case ("HomeTown"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkHomeTown.Checked = false;
                            }
                            else
                            {
                                chkHomeTown.Checked = true;
                            }
                            break;
                        case ("AFK"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkAFK.Checked = false;
                            }
                            else
                            {
                                chkAFK.Checked = true;
                            }
                            break;
                        case ("AFKPassword"):
                            txtAFKPassword.Text = node.GetAttribute("v").Trim();
                            break;
                        case ("LogOff"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkLogOff.Checked = false;
                            }
                            else
                            {
                                chkLogOff.Checked = true;
                            }
                            break;
                        case ("AFKInfo"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkAFKInfo.Checked = false;
                            }
                            else
                            {
                                chkAFKInfo.Checked = true;
                            }
                            break;
                        case ("AutoAFK"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkAutoAFK.Checked = false;
                            }
                            else
                            {
                                chkAutoAFK.Checked = true;
                            }
                            break;
                        case ("AFKSpamHostiles"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkAFKSpamHostiles.Checked = false;
                            }
                            else
                            {
                                chkAFKSpamHostiles.Checked = true;
                            }
                            break;
                        case ("AFKLogFromSpam"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkAFKLogFromSpam.Checked = false;
                            }
                            else
                            {
                                chkAFKLogFromSpam.Checked = true;
                            }
                            break;
                        case ("GUID"):
                            if (node.GetAttribute("v").Trim() == "False")
                            {
                                chkGUID.Checked = false;
                            }
                            else
                            {
                                chkGUID.Checked = true;
                            }
                            break;
                        case ("HotButton"):
                            int HBRef = Convert.ToInt32(node.GetAttribute("c"));
                            HotButtons[HBRef].SpellID = Convert.ToInt32(node.GetAttribute("s"));
                            HotButtons[HBRef].ButtonIcon = Convert.ToInt32(node.GetAttribute("i"));
                            HotButtons[HBRef].ButtonName = node.GetAttribute("t").Trim();
                            HotButtons[HBRef].ButtonType = node.GetAttribute("y");
                            break;
                        case ("FTPPolitics"):
                            txtDomain.Text = node.GetAttribute("d").Trim();
                            txtPath.Text = node.GetAttribute("p").Trim();
                            txtUserID.Text = node.GetAttribute("u").Trim();
                            txtPassword.Text = node.GetAttribute("v").Trim();
                            break;
                    }
                }
                HotButtonSetIcons();
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK: Error in LoadOptions:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR LoadOptions: " + ex.Message);
                MonarchListLoaded = false;
            }
        }

        private void initCharStats()
        {
            Core.CharacterFilter.StatusMessage += new EventHandler<StatusMessageEventArgs>(CharacterFilter_StatusMessage);
            Core.CharacterFilter.Logoff += new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
            Core.CharacterFilter.LoginComplete += new EventHandler(CharacterFilter_LoginComplete);
            Core.CharacterFilter.Login += new EventHandler<LoginEventArgs>(CharacterFilter_Login);
            Core.CharacterFilter.ChangePortalMode += new EventHandler<ChangePortalModeEventArgs>(CharacterFilter_ChangePortalMode);
            Core.CharacterFilter.ChangeFellowship += new EventHandler<ChangeFellowshipEventArgs>(CharacterFilter_ChangeFellowship);
            Core.CharacterFilter.ChangeEnchantments += new EventHandler<ChangeEnchantmentsEventArgs>(CharacterFilter_ChangeEnchantments);
            Core.CharacterFilter.SpellCast += new EventHandler<SpellCastEventArgs>(CharacterFilter_SpellCast);
            Core.CharacterFilter.ActionComplete += new EventHandler(CharacterFilter_ActionComplete);
        }

        private void destroyCharStats()
        {
            Core.CharacterFilter.StatusMessage -= new EventHandler<StatusMessageEventArgs>(CharacterFilter_StatusMessage);
            Core.CharacterFilter.Logoff -= new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
            Core.CharacterFilter.LoginComplete -= new EventHandler(CharacterFilter_LoginComplete);
            Core.CharacterFilter.Login -= new EventHandler<LoginEventArgs>(CharacterFilter_Login);
            Core.CharacterFilter.ChangePortalMode -= new EventHandler<ChangePortalModeEventArgs>(CharacterFilter_ChangePortalMode);
            Core.CharacterFilter.ChangeFellowship -= new EventHandler<ChangeFellowshipEventArgs>(CharacterFilter_ChangeFellowship);
            Core.CharacterFilter.ChangeEnchantments -= new EventHandler<ChangeEnchantmentsEventArgs>(CharacterFilter_ChangeEnchantments);
            Core.CharacterFilter.SpellCast -= new EventHandler<SpellCastEventArgs>(CharacterFilter_SpellCast);
            Core.CharacterFilter.ActionComplete -= new EventHandler(CharacterFilter_ActionComplete);
        }

        private void CharacterFilter_ChangePortalMode(object sender, ChangePortalModeEventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in CharacterFilter_ChangePortalMode:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR CharacterFilter_ChangePortalMode: " + ex.Message);
            }
        }

        private void CharacterFilter_StatusMessage(object sender, StatusMessageEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in CharacterFilter_StatusMessage:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR: " + ex.Message);
            }
        }

        private void CharacterFilter_ActionComplete(object sender, EventArgs e)
        {
            try
            {
                // recast the buffered spell once the previous action completes...
                if (MySpellBuffer.SpellID == 0)
                {
                    return;
                }

                if (chkBufferSpellCast.Checked)
                {
                    TimeSpan MySpellInterval = DateTime.Now - MySpellLastCast.SpellCastTime;
                    if (MySpellLastCast.SpellID == MySpellBuffer.SpellID && MySpellLastCast.TargetID == MySpellBuffer.TargetID && MySpellInterval.TotalMilliseconds < 1000)
                    {
                        MySpellBuffer.SpellID = 0;
                        return;
                    }
                    Host.Actions.CastSpell(MySpellBuffer.SpellID, MySpellBuffer.TargetID);
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in CharacterFilter_ActionComplete:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR CharacterFilter_ActionComplete: " + ex.Message);
            }
        }

        private void CharacterFilter_SpellCast(object sender, SpellCastEventArgs e)
        {
            try
            {
                // Keep track of user-casted spells in the buffer...
                MySpellBuffer.SpellID = e.SpellId;
                MySpellBuffer.SpellCastTime = DateTime.Now;
                MySpellBuffer.TargetID = e.TargetId;
                LastSpellCastID = e.SpellId;
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in CharacterFilter_SpellCast:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR CharacterFilter_SpellCast: " + ex.Message);
            }
        }

        private void CharacterFilter_LoginComplete(object sender, EventArgs e)
        {
            try
            {
                AFKLastAction = DateTime.Now;
                Host.Actions.AddChatText("MiniPK by Kestrel (Darktide) www.pvpguild.example", 1);
                AuthorizedJustice = false;
                AuthorizedUser = true;
                if (MyMonarchGUID == 1343665996 || Core.CharacterFilter.Id == 1342331739)
                {
                    AuthorizedJustice = true;
                    AuthorizedUser = true;
                }

                if (AuthorizedUser)
                {
                    mRefreshTimer.Start();
                }
                else
                {
                    Host.Actions.AddChatText("MiniPK : Your Monarch is not authorized for the use of MiniPK.", 1);
                }

            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in CharacterFilter_LoginComplete:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR CharacterFilter_LoginComplete: " + ex.Message);
            }
        }

        private void CharacterFilter_Login(object sender, EventArgs e)
        {
            try
            {
                MyConfigFile = MyAppPath.Trim() + Core.CharacterFilter.Server.Trim() + "-" + Core.CharacterFilter.Name.Trim() + ".xml";
                LoadOptions();

                btnImperil.Background = iconBackground;
                btnImperil.SetImages(iconImperil, iconPressed);
                btnImperil.Matte = Color.Chocolate;
                btnBludgeon.Background = iconBackground;
                btnBludgeon.SetImages(iconBludgeon, iconPressed);
                btnBludgeon.Matte = Color.Chocolate;
                btnBlade.Background = iconBackground;
                btnBlade.SetImages(iconBlade, iconPressed);
                btnBlade.Matte = Color.Black;
                btnPierce.Background = iconBackground;
                btnPierce.SetImages(iconPierce, iconPressed);
                btnPierce.Matte = Color.Black;
                btnAcid.Background = iconBackground;
                btnAcid.SetImages(iconAcid, iconPressed);
                btnAcid.Matte = Color.Black;
                btnLight.Background = iconBackground;
                btnLight.SetImages(iconLight, iconPressed);
                btnLight.Matte = Color.Black;
                btnFire.Background = iconBackground;
                btnFire.SetImages(iconFire, iconPressed);
                btnFire.Matte = Color.Black;
                btnCold.Background = iconBackground;
                btnCold.SetImages(iconCold, iconPressed);
                btnCold.Matte = Color.Black;
                btnSortPlayers.Background = iconBackground;
                btnSortPlayers.SetImages(iconSortPlayers, iconPressed);
                btnSortPlayers.Matte = Color.Black;
                OpenLogFile();
                WriteLogFile(0, "MiniPK : Character Login: " + Core.CharacterFilter.Name.Trim());
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in CharacterFilter_Login:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR CharacterFilter_Login: " + ex.Message);
            }
        }

        private void CharacterFilter_Logoff(object sender, EventArgs e)
        {
            // if loaded...
            if (AuthorizedUser == false)
            {
                return;
            }

            SaveMonarchs();
            SaveOptions();
            WriteLogFile(0, "MiniPK : Character LogOff: " + Core.CharacterFilter.Name.Trim());
        }

        private void CharacterFilter_ChangeFellowship(object sender, ChangeFellowshipEventArgs e)
        {
            intFellowLeaderGUID = e.Id;
        }

        private void CharacterFilter_ChangeEnchantments(object sender, ChangeEnchantmentsEventArgs e)
        {
            try
            {
                if (!chkPlayBuffs.Checked)
                {
                    return;
                }

                string spellidbuffs = "2215 2067 2091 2267 2249 2061 2059 2081 2087 2323 2053 2161 2153 2151 2157 2149 2155 2159 2263 2195 2301 2245 2316 2309 2281 2243 2241";
                if ((" " + spellidbuffs + " ").IndexOf(" " + e.Enchantment.SpellId.ToString().Trim() + " ", 0) < 0)
                {
                    return;
                }

                TimeSpan MyBuffWarn = DateTime.Now - LastBuffSound;
                if (MyBuffWarn.TotalMilliseconds < 15000)
                {
                    return;
                }

                // Only warn when a positive buff is about to wear out and no longer copy of it remains...
                if (e.Enchantment.Adjustment > 0 && e.Enchantment.TimeRemaining < 10)
                {
                    for (int i = 0; i < Core.CharacterFilter.Enchantments.Count; i++)
                    {
                        EnchantmentWrapper MyEnchantment = Core.CharacterFilter.Enchantments[i];
                        if (MyEnchantment.SpellId == e.Enchantment.SpellId && MyEnchantment.TimeRemaining > 60)
                        {
                            return;
                        }
                    }
                    SoundChime.Play();
                    Host.Actions.AddChatText("MiniPK says, Your buffs may be dropping!!!", 1);
                    LastBuffSound = System.DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in CharacterFilter_ChangeEnchantments:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR CharacterFilter_ChangeEnchantments: " + ex.Message);
            }
        }

        private void initChatEvents()
        {
            Core.ChatBoxMessage += new EventHandler<ChatTextInterceptEventArgs>(Core_ChatBoxMessage);
            Core.CommandLineText += new EventHandler<ChatParserInterceptEventArgs>(Core_CommandLineText);
        }

        private void destroyChatEvents()
        {
            Core.ChatBoxMessage -= new EventHandler<ChatTextInterceptEventArgs>(Core_ChatBoxMessage);
            Core.CommandLineText -= new EventHandler<ChatParserInterceptEventArgs>(Core_CommandLineText);
        }

        private void Core_CommandLineText(object sender, ChatParserInterceptEventArgs e)
        {
            // check for known keywords...
            try
            {
                // change /mansion to /house mansion_recall...
                if (e.Text.ToLower().Trim() == "/mansion" && chkMansion.Checked == true)
                {
                    Host.Actions.AddChatText("MiniPK Shortcut invoked for /house mansion_recall", 1);
                    Host.Actions.InvokeChatParser("/house mansion_recall");
                    e.Eat = true;
                }

                // change /town to /allegiance hometown...
                if (e.Text.ToLower().Trim() == "/town" && chkHomeTown.Checked == true)
                {
                    Host.Actions.AddChatText("MiniPK Shortcut invoked for /allegience hometown", 1);
                    Host.Actions.InvokeChatParser("/allegiance hometown");
                    e.Eat = true;
                }

                // change /home to /house recall...
                if (e.Text.ToLower().Trim() == "/home" && chkHome.Checked == true)
                {
                    Host.Actions.AddChatText("MiniPK Shortcut invoked for /house recall", 1);
                    Host.Actions.InvokeChatParser("/house recall");
                    e.Eat = true;
                }

                // change /house to /house recall...
                if (e.Text.ToLower().Trim() == "/house" && chkHouse.Checked == true)
                {
                    Host.Actions.AddChatText("MiniPK Shortcut invoked for /house recall", 1);
                    Host.Actions.InvokeChatParser("/house recall");
                    e.Eat = true;
                }

                // show the GUID of the current selection...
                if (e.Text.ToLower().Trim() == "/guid" && chkGUID.Checked == true)
                {
                    Host.Actions.AddChatText("MiniPK Target GUID=" + Host.Actions.CurrentSelection.ToString().Trim(), 1);
                    e.Eat = true;
                }

                // PK AFK
                if (e.Text.ToLower().Trim() == "/pkafk" && chkAFK.Checked)
                {
                    PKafkToggle();
                    e.Eat = true;
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in Core_CommandLineText:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR Core_CommandLineText: " + ex.Message);
            }
        }

        private void PKafkCommands(string afkCommandText)
        {
            try
            {
                //Command cycle for remote tasks...
                int tellStart = afkCommandText.IndexOf(">") + 1;
                int tellEnd = afkCommandText.IndexOf("<\\");
                if (!(tellStart < tellEnd))
                {
                    return;
                }

                // return chat teller name...
                string tellName = afkCommandText.Substring(tellStart, (tellEnd - tellStart));

                string chkCommand = afkCommandText.ToUpper();
                if (chkCommand.IndexOf("LOGOFF") > -1 && chkLogOff.Checked)
                {
                    Host.Actions.Logout();
                    Host.Actions.InvokeChatParser("/t " + tellName.Trim() + ", Logging Off...");
                }

                if (chkCommand.IndexOf("AFKINFO") > -1 && chkAFKInfo.Checked)
                {
                    int taperTotal = 0;
                    int platTotal = 0;
                    foreach (WorldObject MyObj in Core.WorldFilter.GetByOwner(Core.CharacterFilter.Id))
                    {
                        if (MyObj.Name.IndexOf("Taper") >= 0)
                        {
                            taperTotal = taperTotal + MyObj.Values(LongValueKey.StackCount);
                        }
                        if (MyObj.Name.IndexOf("Platinum Scarab") >= 0)
                        {
                            platTotal = platTotal + MyObj.Values(LongValueKey.StackCount);
                        }
                    }

                    Host.Actions.InvokeChatParser("/t " + tellName.Trim() + ", Plats:" + platTotal.ToString().Trim() + "  Tapers:" + taperTotal.ToString().Trim());
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in PKafkCommands:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR PKafkCommands: " + ex.Message);
            }
        }

        private void PKafkToggle()
        {
            try
            {
                if (AFKD3DText != null)
                {
                    AFKD3DText.Visible = false;
                    AFKD3DText.Dispose();
                    AFKD3DText = null;
                }

                if (!AFKFlag)
                {
                    // show 3d text above my character...
                    AFKD3DText = Core.D3DService.MarkObjectWith3DText(Core.CharacterFilter.Id, "PKafk", "Times New Roman", 0);
                    AFKD3DText.OrientToCamera(true);
                    AFKD3DText.PBounce = 2;
                    AFKD3DText.HBounce = 1;
                    AFKD3DText.Visible = true;
                    AFKFlag = true;
                    Host.Actions.AddChatText("MiniPK:You are now in PKafk mode, which means:", 1);
                    Host.Actions.AddChatText("MiniPK:You will log from KoS, Wary & Neutral players.", 1);
                    Host.Actions.AddChatText("MiniPK:You will log if you drop below 50 tapers.", 1);
                    Host.Actions.AddChatText("MiniPK:You will log if you die.", 1);
                    WriteLogFile(0, "MiniPK: PKafk Enabled.");
                }
                else
                {
                    AFKFlag = false;
                    Host.Actions.AddChatText("MiniPK:PKafk mode disabled.", 1);
                    WriteLogFile(0, "MiniPK: PKafk Disabled.");
                    AFKLastAction = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in PKafkToggle:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR PKafkToggle: " + ex.Message);
            }
        }

        private void ParseChatText(string InText, ref string ChatTeller, ref string ChatText, ref string ChatChannel)
        {
            try
            {
                int ChatStart = InText.IndexOf(">") + 1;
                int ChatEnd = InText.IndexOf("<\\");
                if (ChatEnd > ChatStart)
                {
                    ChatTeller = InText.Substring(ChatStart, (ChatEnd - ChatStart)).Trim();
                    int CTextStart = ChatEnd + 7;
                    ChatText = InText.Substring(CTextStart, InText.Length - CTextStart).Trim();
                    int CBracketStart = InText.IndexOf("[");
                    int CBracketEnd = InText.IndexOf("]");
                    if (CBracketEnd > CBracketStart && CBracketStart == 0)
                    {
                        ChatChannel = InText.Substring(1, CBracketEnd - 1).Trim();
                    }
                }
                else
                {
                    ChatText = InText;
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in ParseChatText:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR ParseChatText: " + ex.Message);
            }
        }

        private void ChatTextLog(int ChatColor, string ChatTeller, string ChatText, string ChatChannel)
        {
            try
            {
                //Don't log unless logfile enabled...
                if (!chkLogGameText.Checked || !LogFileOpen)
                {
                    return;
                }

                //Ignore by specific chatchannel...
                if (chkIgnoreGeneral.Checked && ChatChannel == "General")
                {
                    return;
                }

                if (chkIgnoreTrade.Checked && ChatChannel == "Trade")
                {
                    return;
                }

                if (chkIgnoreLFG.Checked && ChatChannel == "LFG")
                {
                    return;
                }

                //Ignore you say (SpellWords)...
                if (chkIgnoreSpellWords.Checked && ChatColor == 17)
                {
                    return;
                }

                //Ignore Evades...
                if (chkIgnoreEvades.Checked && ChatText.IndexOf("You evade") == 0)
                {
                    return;
                }

                //Ignore any gear messages...
                if (ChatText.IndexOf("The spell") == 0)
                {
                    if (ChatText.IndexOf("has expired.") > 0 || ChatText.IndexOf("consumed the following components") > 0)
                    {
                        return;
                    }
                }

                WriteLogFile(ChatColor, "Channel:" + ChatChannel + "  Speaker:" + ChatTeller + "  Text:" + ChatText);
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in ChatTextLog:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR ChatTextLog: " + ex.Message);
            }
        }

        private void Core_ChatBoxMessage(object sender, ChatTextInterceptEventArgs e)
        {
            try
            {
                string ChatTeller = "";
                string ChatText = "";
                string ChatChannel = "";
                ParseChatText(e.Text, ref ChatTeller, ref ChatText, ref ChatChannel);

                if (chkFilterSpam.Checked == true)
                {
                    if (ChatChannel == "General" || ChatChannel == "Trade")
                    {
                        foreach (string SpamText in SpamArray.ToArray())
                        {
                            if (ChatText == SpamText.Trim())
                            {
                                e.Eat = true;
                                return;
                            }
                        }
                        SpamArray.Insert(0, ChatText);
                        if (SpamArray.Count > 10)
                        {
                            SpamArray.RemoveAt(10);
                        }
                    }
                }

                ChatTextLog(e.Color, ChatTeller, ChatText, ChatChannel);
                if (e.Text.IndexOf("Varek Solenn") > 0 && e.Color == 17)
                {
                    if (AuthorizedJustice == true && e.Text.IndexOf("You say") < 0)
                    {
                        SoundNLD.Play();
                    }
                }

                if (e.Text.IndexOf("You say,") == 0 && e.Color == 17)
                {
                    MySpellLastCast = MySpellBuffer;
                    MySpellBuffer.SpellID = 0;
                }

                if (e.Text.IndexOf("Logging off...") == 0)
                {
                    LoggingOff = true;
                    return;
                }

                if (e.Color == 3 && AFKFlag && txtAFKPassword.Text.Trim() != "" && e.Text.IndexOf(txtAFKPassword.Text.Trim()) > -1)
                {
                    PKafkCommands(e.Text);
                }

                if (e.Text.IndexOf("Taper") > 0 && AFKFlag == true && e.Color == 7)
                {
                    // should handle all messages on taper stack count...
                    int taperTotal = 0;
                    foreach (WorldObject MyObj in Core.WorldFilter.GetByOwner(Core.CharacterFilter.Id))
                    {
                        if (MyObj.Name.IndexOf("Taper") >= 0)
                        {
                            taperTotal = taperTotal + MyObj.Values(LongValueKey.StackCount);
                        }
                    }
                    if (taperTotal < 50 )
                    {
                        LogMeOut();
                    }
                    return;
                }

                // *****************************************
                // Read monarch-supplied message triggers...
                // *****************************************
                int URLStr = e.Text.IndexOf("MiniPKURL=", 0);
                if (URLStr == 1)
                {
                    int URLEnd = e.Text.LastIndexOf('/');
                    if (URLEnd > 11)
                    {
                        string NewURL = e.Text.Substring(11, (URLEnd - 10)).Trim();

                        // URL changed on /r from Monarch, notify player, save value.
                        if (txtMonarchURL.Text.ToString().Trim() != NewURL)
                        {
                            txtMonarchURL.Text = NewURL.Trim();
                            Host.Actions.AddChatText("MiniPK Your Monarch has updated your MiniPK URL.", 1);
                            Host.Actions.AddChatText("MiniPK This change will take effect on logoff.", 1);
                        }
                    }
                    else
                    {
                        Host.Actions.AddChatText("MiniPK Your monarch MiniPKURL variable is not correctly defined.", 1);
                        Host.Actions.AddChatText("MiniPKURL=pvpguild.example/MiniPK/ is the correct syntax.", 1);
                    }
                }

                if (AFKFlag && chkAFKLogFromSpam.Checked && e.Text.IndexOf("AFKTARGET=") > -1 && e.Color == 19)
                {
                    WriteLogFile(0, "MiniPK Logoff from fellowship spam:" + e.Text.Trim());
                    LogMeOut();
                }


                // Primary kill target for fellowship...
                int tStr = e.Text.IndexOf("TGUID=", 1);
                if (tStr > 0)
                {
                    intCalledTargetGUID = Convert.ToInt32(e.Text.Substring(tStr + 6, 10));
                    if (chkFilterTargets.Checked == true)
                    {
                        e.Eat = true;
                    }
                    return;
                }

                // Primary debuff and target for fellowship...
                int vStr = e.Text.IndexOf("VGUID=", 1);
                if (vStr > 0)
                {
                    Vuln NewVuln = new Vuln();
                    NewVuln.VulnStartTimer = DateTime.Now;
                    NewVuln.VulnTargetGUID = Convert.ToInt32(e.Text.Substring(vStr + 6, 10));
                    int vNStr = e.Text.IndexOf("VNAME=", 1);
                    if (vNStr > 0)
                    {
                        NewVuln.VulnSpellName = e.Text.Substring(vNStr + 6, ((e.Text.Trim().Length) - (vNStr + 7)));
                        Vulns.Add(NewVuln);
                        ReviewVulns();
                    }
                    if (chkFilterVulns.Checked == true)
                    {
                        e.Eat = true;
                    }
                    return;
                }

                // catch my own debuff casts...
                if (e.Text.IndexOf("You cast") == 0 && e.Color == 7)
                {
                    int spellCastStr = e.Text.IndexOf(" on ", 0);
                    if (spellCastStr > 0)
                    {
                        string spellName = e.Text.Substring(9, spellCastStr - 9).Trim();
                        string spellTarget = e.Text.Substring(spellCastStr + 4, e.Text.Length - (spellCastStr + 4));
                        switch (spellName.Trim())
                        {
                            case ("Olthoi's Gift"):
                                break;
                            case ("Swordsman's Gift"):
                                break;
                            case ("Tusker's Gift"):
                                break;
                            case ("Gelidite's Gift"):
                                break;
                            case ("Inferno's Gift"):
                                break;
                            case ("Gossamer Flesh"):
                                break;
                            case ("Astyrrian's Gift"):
                                break;
                            case ("Archer's Gift"):
                                break;
                            default:
                                return;
                        }
                        Vuln NewVuln = new Vuln();
                        NewVuln.VulnSpellName = spellName;
                        NewVuln.VulnStartTimer = DateTime.Now;
                        NewVuln.VulnTargetGUID = Host.Actions.CurrentSelection;
                        Vulns.Add(NewVuln);
                        ReviewVulns();
                        if (intFellowLeaderGUID != 0)
                        {
                            String MyVuln = ("VGUID=" + NewVuln.VulnTargetGUID.ToString("0000000000") + " VNAME=" + NewVuln.VulnSpellName.Trim());
                            Host.Actions.InvokeChatParser("/f " + MyVuln);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in Core_ChatBoxMessage:" + ex.Message + "  " + e.Text, 1);
                WriteLogFile(0, "MiniPK ERROR Core_ChatBoxMessage: " + ex.Message + "  " + e.Text);
            }
        }
        ///<summary>
        /// Expired vulns are cleaned up here; this also runs from RefreshTimer_Tick(), so
        /// check that the timer is still running if fellowship updates are not timely.
        /// </summary>
        private void ReviewVulns()
        {
            try
            {
                DateTime VulnTimerNow = DateTime.Now;
                //clear selected spell backgrounds...
                if (VulnChangeBackground)
                {
                    btnImperil.Background = iconBackground;
                    btnBludgeon.Background = iconBackground;
                    btnBlade.Background = iconBackground;
                    btnPierce.Background = iconBackground;
                    btnAcid.Background = iconBackground;
                    btnLight.Background = iconBackground;
                    btnFire.Background = iconBackground;
                    btnCold.Background = iconBackground;
                    VulnChangeBackground = false;
                }

                TimeSpan MyCheck;

                foreach (Vuln MyVuln in Vulns.ToArray())
                {
                    MyCheck = VulnTimerNow - MyVuln.VulnStartTimer;
                    // Ability timers were wearing out well before 245.
                    if (MyCheck.TotalMilliseconds > 239000)
                    {
                        Vulns.Remove(MyVuln);
                        continue;
                    }

                    if (Host.Actions.CurrentSelection == MyVuln.VulnTargetGUID)
                    {
                        VulnChangeBackground = true;
                        switch (MyVuln.VulnSpellName)
                        {
                            case ("Olthoi's Gift"):
                                btnAcid.Background = iconBackgroundVuln;
                                break;
                            case ("Swordsman's Gift"):
                                btnBlade.Background = iconBackgroundVuln;
                                break;
                            case ("Tusker's Gift"):
                                btnBludgeon.Background = iconBackgroundVuln;
                                break;
                            case ("Gelidite's Gift"):
                                btnCold.Background = iconBackgroundVuln;
                                break;
                            case ("Inferno's Gift"):
                                btnFire.Background = iconBackgroundVuln;
                                break;
                            case ("Gossamer Flesh"):
                                btnImperil.Background = iconBackgroundVuln;
                                break;
                            case ("Astyrrian's Gift"):
                                btnLight.Background = iconBackgroundVuln;
                                break;
                            case ("Archer's Gift"):
                                btnPierce.Background = iconBackgroundVuln;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Host.Actions.AddChatText("MiniPK Error in ReviewVulns:" + ex.Message, 1);
                WriteLogFile(0, "MiniPK ERROR ReviewVulns: " + ex.Message);
            }
        }
    }
}
