// Stand-in host for Decal, not Decal itself: loads a plug-in, builds its view, sets its control fields, joins its
// control events and starts it, then plays game events, one a line, through the Decal stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace DecalHost
{
    public class Session
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly TextWriter output;
        private readonly CoreManager core;
        private readonly PluginHost host;
        private readonly Dictionary<string, ControlWrapper> controls = new Dictionary<string, ControlWrapper>();
        private readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private int lastId = 0x60000000;

        public Session(string pluginPath, TextWriter output)
        {
            this.output = output;
            Assembly assembly = Assembly.LoadFrom(pluginPath);
            // Decal loads the plug-in class its registration names, while this stub takes the
            // first non-abstract PluginBase subclass in the assembly, and First throws when there
            // is none.
            Type type = assembly.GetTypes().First(t => typeof(PluginBase).IsAssignableFrom(t) && !t.IsAbstract);
            Plugin = (PluginBase)Activator.CreateInstance(type);

            using (Stream view = assembly.GetManifestResourceStream(type.GetCustomAttribute<ViewAttribute>().Resource))
            {
                BuildView(XDocument.Load(view));
            }
            foreach (FieldInfo field in type.GetFields(Members))
            {
                ControlReferenceAttribute reference = field.GetCustomAttribute<ControlReferenceAttribute>();
                if (reference != null) field.SetValue(Plugin, controls[reference.Control]);
            }
            foreach (MethodInfo method in type.GetMethods(Members))
            {
                foreach (ControlEventAttribute joined in method.GetCustomAttributes<ControlEventAttribute>())
                {
                    ControlWrapper control = controls[joined.Control];
                    EventInfo controlEvent = control.GetType().GetEvent(joined.EventName);
                    controlEvent.AddEventHandler(control, Delegate.CreateDelegate(controlEvent.EventHandlerType, Plugin, method));
                }
            }

            core = new CoreManager(output);
            host = new PluginHost(output, core);
            Plugin.Start(host, core);
        }

        public PluginBase Plugin { get; private set; }

        private void BuildView(XDocument view)
        {
            foreach (XElement element in view.Descendants("control"))
            {
                ControlWrapper control;
                switch ((string)element.Attribute("progid"))
                {
                    case "DecalControls.Button": control = new ButtonWrapper(); break;
                    case "DecalControls.PushButton": control = new PushButtonWrapper(); break;
                    case "DecalControls.Checkbox": control = new CheckBoxWrapper(); break;
                    case "DecalControls.Edit": control = new TextBoxWrapper { Text = (string)element.Attribute("text") ?? "" }; break;
                    case "DecalControls.List": control = new ListWrapper(element.Elements("column").Count()); break;
                    case "DecalControls.Notebook": control = new NotebookWrapper(); break;
                    default: throw new InvalidDataException("unknown control " + element.Attribute("progid"));
                }
                control.Name = (string)element.Attribute("name");
                controls[control.Name] = control;
            }
        }

        // Plays every line, then stops the plug-in at the end of input.
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                Play(line);
            }
            Plugin.Stop();
        }

        public void Play(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            output.WriteLine("> " + line.Trim());
            try
            {
                Do(words, Rest(line, words[0] == "chat" ? 2 : 1));
            }
            catch (Exception ex)
            {
                output.WriteLine("host: cannot play '" + line.Trim() + "': " + ex.Message);
            }
        }

        private void Do(string[] w, string rest)
        {
            WorldFilter world = core.WorldFilter;
            CharacterFilter me = core.CharacterFilter;
            switch (w[0])
            {
                case "login":
                    me.Server = w[1];
                    me.Name = w[2];
                    me.Id = IdOf(w[2]);
                    me.RaiseLogin();
                    world.Create(Character(w.Skip(2).ToArray()));
                    me.RaiseLoginComplete();
                    break;
                case "player":
                    world.Create(Character(w.Skip(1).ToArray()));
                    break;
                case "item":
                    string name = Rest(rest, 4);
                    ids[name] = ++lastId;
                    output.WriteLine("object " + name + " = " + lastId);
                    world.Create(new WorldObject
                    {
                        Id = lastId, Name = name, Owner = IdOf(w[1]), Icon = Number(w[3]), StackCount = Number(w[4]),
                        ObjectClass = (ObjectClass)Enum.Parse(typeof(ObjectClass), w[2])
                    });
                    break;
                case "move":
                    world.Move(world[IdOf(w[1])], new CoordsObject(Coordinate(w[2]), Coordinate(w[3])));
                    break;
                case "release":
                case "vanish":
                    world.Remove(world[IdOf(rest)], w[0] == "release");
                    break;
                case "select":
                    host.Actions.CurrentSelection = IdOf(rest);
                    Plugin.RaiseItemSelected(host.Actions.CurrentSelection);
                    break;
                case "spell":
                    core.Filter<FileService>().SpellTable.Add(new Spell { Id = Number(w[1]), IconId = Number(w[2]), Name = Rest(rest, 2) });
                    break;
                case "cast":
                    me.RaiseSpellCast(Number(w[1]), w.Length > 2 ? IdOf(Rest(rest, 1)) : host.Actions.CurrentSelection);
                    break;
                case "complete":
                    me.RaiseActionComplete();
                    break;
                case "enchant":
                    me.RaiseChangeEnchantments(new EnchantmentWrapper { SpellId = Number(w[1]), Adjustment = Coordinate(w[2]), TimeRemaining = Number(w[3]) });
                    break;
                case "fellowship":
                    me.RaiseChangeFellowship(IdOf(rest));
                    break;
                case "chat":
                    if (core.RaiseChatBoxMessage(rest, Number(w[1]))) output.WriteLine("eaten: " + rest);
                    break;
                case "type":
                    if (core.RaiseCommandLineText(rest)) output.WriteLine("eaten: " + rest);
                    break;
                case "server":
                    Dictionary<string, string> fields = w.Skip(2).Select(f => f.Split('='))
                        .ToDictionary(f => f[0], f => ids.ContainsKey(f[1]) ? ids[f[1]].ToString() : f[1]);
                    Plugin.RaiseServerDispatch(new Decal.Adapter.Message(Number(w[1]), fields));
                    break;
                case "click":
                    controls[w[1]].DoClick();
                    break;
                case "edit":
                    ((TextBoxWrapper)controls[w[1]]).Text = Rest(rest, 1);
                    break;
                case "pick":
                    ((ListWrapper)controls[w[1]]).Pick(Number(w[2]), Number(w[3]));
                    break;
                case "show":
                    output.WriteLine(w[1] + ": " + controls[w[1]].State());
                    break;
                case "wait":
                    DateTime until = DateTime.Now.AddSeconds(Coordinate(w[1]));
                    while (DateTime.Now < until)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    break;
                case "portal":
                    me.RaiseChangePortalMode();
                    break;
                case "logoff":
                    me.RaiseLogoff();
                    break;
                default:
                    throw new InvalidDataException("unknown event");
            }
        }

        // name ns ew [monarch [monarch title...]]
        private WorldObject Character(string[] w)
        {
            WorldObject character = new WorldObject
            {
                Id = IdOf(w[0]), Name = w[0], Type = 1, ObjectClass = ObjectClass.Player,
                Location = new CoordsObject(Coordinate(w[1]), Coordinate(w[2])),
                Monarch = w.Length > 3 ? IdOf(w[3]) : 0,
                MonarchName = string.Join(" ", w.Skip(4))
            };
            output.WriteLine("object " + character.Name + " = " + character.Id);
            return character;
        }

        // A name's id (a new one for a new name); a number is an id only when it is 0 or one given already.
        private int IdOf(string word)
        {
            int id;
            if (ids.TryGetValue(word, out id)) return id;
            if (int.TryParse(word, out id) && (id == 0 || ids.ContainsValue(id))) return id;
            ids[word] = ++lastId;
            return lastId;
        }

        private static string Rest(string line, int skip)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, skip + 1, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > skip ? parts[skip] : "";
        }

        private static int Number(string word)
        {
            return word.StartsWith("0x") ? int.Parse(word.Substring(2), NumberStyles.HexNumber) : int.Parse(word);
        }

        private static double Coordinate(string word)
        {
            return double.Parse(word, CultureInfo.InvariantCulture);
        }
    }
}
