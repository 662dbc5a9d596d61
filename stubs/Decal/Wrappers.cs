// Stand-in for Decal's wrappers and the game client's world (namespace Decal.Adapter.Wrappers), not Decal itself:
// the actions a plug-in asks of the client print what was asked; the world holds the objects the host creates.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Decal.Adapter.Wrappers
{
    public class PluginHost
    {
        public PluginHost(TextWriter output, CoreManager core)
        {
            Actions = new HooksWrapper(output, core.WorldFilter);
        }

        public HooksWrapper Actions { get; private set; }
    }

    public class HooksWrapper
    {
        private readonly TextWriter output;
        private readonly WorldFilter world;

        public HooksWrapper(TextWriter output, WorldFilter world)
        {
            this.output = output;
            this.world = world;
        }

        public int CurrentSelection { get; set; }

        /// <summary>
        /// The color is ignored and the text goes to the output writer in this stub, whereas Decal
        /// writes the line into the game's chat window in that color.
        /// </summary>
        public void AddChatText(string text, int color)
        {
            output.WriteLine("chat: " + text);
        }

        public void InvokeChatParser(string text)
        {
            output.WriteLine("command: " + text);
        }

        public void CastSpell(int spellId, int targetId)
        {
            output.WriteLine("cast spell " + spellId + " on " + world.Describe(targetId));
        }

        public void ApplyItem(int itemId, int targetId)
        {
            output.WriteLine("use " + world.Describe(itemId) + " on " + world.Describe(targetId));
        }

        public void SelectItem(int id)
        {
            CurrentSelection = id;
            output.WriteLine("select " + world.Describe(id));
        }

        public void Logout()
        {
            output.WriteLine("logout");
        }

        public void RequestId(int id)
        {
            output.WriteLine("request id " + world.Describe(id));
        }

        public bool IsValidObject(int id)
        {
            return world[id] != null;
        }
    }

    /// <summary>
    /// Only two keys exist in this stub, while Decal's LongValueKey has many more.
    /// </summary>
    public enum LongValueKey
    {
        Monarch,
        StackCount
    }

    public enum StringValueKey
    {
        MonarchName
    }

    public enum ObjectClass
    {
        Unknown,
        MeleeWeapon,
        MissileWeapon,
        WandStaffOrb,
        Player,
        Misc
    }

    public class CoordsObject
    {
        public CoordsObject(double northSouth, double eastWest)
        {
            NorthSouth = northSouth;
            EastWest = eastWest;
        }

        public double NorthSouth { get; private set; }
        public double EastWest { get; private set; }

        public double DistanceToCoords(CoordsObject other)
        {
            double ns = NorthSouth - other.NorthSouth, ew = EastWest - other.EastWest;
            return Math.Sqrt(ns * ns + ew * ew);
        }
    }

    public class WorldObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int Icon { get; set; }
        public ObjectClass ObjectClass { get; set; }
        public int LastIdTime { get; set; }
        public int Owner { get; set; }
        public int Monarch { get; set; }
        public int StackCount { get; set; }
        public string MonarchName { get; set; }
        public CoordsObject Location { get; set; }

        /// <summary>
        /// Any key but Monarch gives StackCount in this stub, unlike Decal, which returns the value
        /// stored under the key asked for.
        /// </summary>
        public int Values(LongValueKey key)
        {
            return key == LongValueKey.Monarch ? Monarch : StackCount;
        }

        /// <summary>
        /// The key is ignored and MonarchName always comes back in this stub, whereas Decal returns
        /// the string stored under the key given.
        /// </summary>
        public string Values(StringValueKey key)
        {
            return MonarchName;
        }

        public CoordsObject Coordinates()
        {
            return Location;
        }
    }

    public class CreateObjectEventArgs : EventArgs
    {
        public CreateObjectEventArgs(WorldObject created) { New = created; }
        public WorldObject New { get; private set; }
    }

    public class ReleaseObjectEventArgs : EventArgs
    {
        public ReleaseObjectEventArgs(WorldObject released) { Released = released; }
        public WorldObject Released { get; private set; }
    }

    public class MoveObjectEventArgs : EventArgs
    {
        public MoveObjectEventArgs(WorldObject moved) { Moved = moved; }
        public WorldObject Moved { get; private set; }
    }

    public class ChangeObjectEventArgs : EventArgs
    {
        public ChangeObjectEventArgs(WorldObject changed) { Changed = changed; }
        public WorldObject Changed { get; private set; }
    }

    public class WorldFilter
    {
        private readonly Dictionary<int, WorldObject> objects = new Dictionary<int, WorldObject>();

        public event EventHandler<CreateObjectEventArgs> CreateObject;
        public event EventHandler<ReleaseObjectEventArgs> ReleaseObject;
        public event EventHandler<MoveObjectEventArgs> MoveObject;
        public event EventHandler<ChangeObjectEventArgs> ChangeObject;

        public WorldObject this[int id]
        {
            get
            {
                WorldObject found;
                return objects.TryGetValue(id, out found) ? found : null;
            }
        }

        // What that id carries or wields.
        public IEnumerable<WorldObject> GetByOwner(int owner)
        {
            return objects.Values.Where(o => o.Owner == owner && o.Id != owner).ToList();
        }

        public double Distance(int first, int second, bool flat)
        {
            return this[first].Coordinates().DistanceToCoords(this[second].Coordinates());
        }

        public string Describe(int id)
        {
            WorldObject found = this[id];
            return found == null ? id.ToString() : found.Name + " (" + id + ")";
        }

        public void Create(WorldObject created)
        {
            objects[created.Id] = created;
            if (CreateObject != null) CreateObject(this, new CreateObjectEventArgs(created));
        }

        public void Move(WorldObject moved, CoordsObject to)
        {
            moved.Location = to;
            if (MoveObject != null) MoveObject(this, new MoveObjectEventArgs(moved));
            if (ChangeObject != null) ChangeObject(this, new ChangeObjectEventArgs(moved));
        }

        // Gone from the world; with release, the client also tells of it.
        public void Remove(WorldObject gone, bool release)
        {
            objects.Remove(gone.Id);
            if (release && ReleaseObject != null) ReleaseObject(this, new ReleaseObjectEventArgs(gone));
        }
    }

    public class EnchantmentWrapper
    {
        public int SpellId { get; set; }
        public double Adjustment { get; set; }
        public int TimeRemaining { get; set; }
    }

    public class LoginEventArgs : EventArgs
    {
    }

    public class LogoffEventArgs : EventArgs
    {
    }

    public class StatusMessageEventArgs : EventArgs
    {
    }

    public class ChangePortalModeEventArgs : EventArgs
    {
    }

    public class ChangeFellowshipEventArgs : EventArgs
    {
        public ChangeFellowshipEventArgs(int id) { Id = id; }
        public int Id { get; private set; }
    }

    public class ChangeEnchantmentsEventArgs : EventArgs
    {
        public ChangeEnchantmentsEventArgs(EnchantmentWrapper enchantment) { Enchantment = enchantment; }
        public EnchantmentWrapper Enchantment { get; private set; }
    }

    public class SpellCastEventArgs : EventArgs
    {
        public SpellCastEventArgs(int spellId, int targetId) { SpellId = spellId; TargetId = targetId; }
        public int SpellId { get; private set; }
        public int TargetId { get; private set; }
    }

    public class CharacterFilter
    {
        public CharacterFilter()
        {
            Enchantments = new List<EnchantmentWrapper>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public List<EnchantmentWrapper> Enchantments { get; private set; }

        public event EventHandler<StatusMessageEventArgs> StatusMessage;
        public event EventHandler<LogoffEventArgs> Logoff;
        public event EventHandler LoginComplete;
        public event EventHandler<LoginEventArgs> Login;
        public event EventHandler<ChangePortalModeEventArgs> ChangePortalMode;
        public event EventHandler<ChangeFellowshipEventArgs> ChangeFellowship;
        public event EventHandler<ChangeEnchantmentsEventArgs> ChangeEnchantments;
        public event EventHandler<SpellCastEventArgs> SpellCast;
        public event EventHandler ActionComplete;

        public void RaiseLogin()
        {
            if (Login != null) Login(this, new LoginEventArgs());
        }

        public void RaiseLoginComplete()
        {
            if (LoginComplete != null) LoginComplete(this, EventArgs.Empty);
        }

        public void RaiseLogoff()
        {
            if (Logoff != null) Logoff(this, new LogoffEventArgs());
        }

        public void RaiseChangePortalMode()
        {
            if (ChangePortalMode != null) ChangePortalMode(this, new ChangePortalModeEventArgs());
        }

        public void RaiseChangeFellowship(int leader)
        {
            if (ChangeFellowship != null) ChangeFellowship(this, new ChangeFellowshipEventArgs(leader));
        }

        public void RaiseChangeEnchantments(EnchantmentWrapper enchantment)
        {
            Enchantments.Add(enchantment);
            if (ChangeEnchantments != null) ChangeEnchantments(this, new ChangeEnchantmentsEventArgs(enchantment));
        }

        public void RaiseSpellCast(int spellId, int targetId)
        {
            if (SpellCast != null) SpellCast(this, new SpellCastEventArgs(spellId, targetId));
        }

        public void RaiseActionComplete()
        {
            if (ActionComplete != null) ActionComplete(this, EventArgs.Empty);
        }
    }

    public enum D3DShape
    {
        VerticalArrow
    }

    // A mark the client would draw over an object; here it prints when it is shown or hidden.
    public class D3DObj
    {
        private readonly TextWriter output;
        private readonly string what;
        private bool visible;

        public D3DObj(TextWriter output, string what)
        {
            this.output = output;
            this.what = what;
        }

        public int Color2 { get; set; }
        public float PBounce { get; set; }
        public float HBounce { get; set; }

        /// <summary>
        /// The empty body leaves the mark as it was in this stub, whereas Decal's D3DObj turns the
        /// object to face the camera.
        /// </summary>
        public void OrientToCamera(bool orient)
        {
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                output.WriteLine("3D " + what + (value ? " shown" : " hidden"));
            }
        }

        public void Dispose()
        {
            output.WriteLine("3D " + what + " disposed");
        }
    }

    public class D3DService
    {
        private readonly TextWriter output;
        private readonly WorldFilter world;

        public D3DService(TextWriter output, WorldFilter world)
        {
            this.output = output;
            this.world = world;
        }

        /// <summary>
        /// The color is not kept in this stub, so no mark carries it, whereas Decal draws the shape
        /// in that color.
        /// </summary>
        public D3DObj MarkObjectWithShape(int id, D3DShape shape, int color)
        {
            return new D3DObj(output, shape + " over " + world.Describe(id));
        }

        /// <summary>
        /// The font and options are ignored in this stub, while Decal draws the text with them.
        /// </summary>
        public D3DObj MarkObjectWith3DText(int id, string text, string font, int options)
        {
            return new D3DObj(output, "text '" + text + "' over " + world.Describe(id));
        }
    }
}
