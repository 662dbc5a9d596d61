// Stand-in for Decal's adapter (namespace Decal.Adapter), not Decal itself: the plug-in base, the core with its
// filters and chat events, the attributes a plug-in is wired by, and the event args. The host program drives it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace Decal.Adapter
{
    public abstract class PluginBase
    {
        protected PluginHost Host { get; private set; }
        protected CoreManager Core { get; private set; }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NetworkMessageEventArgs> ServerDispatch;
        public event EventHandler<NetworkMessageEventArgs> ClientDispatch;

        protected abstract void Startup();
        protected abstract void Shutdown();

        // What Decal does for a plug-in it loads.
        public void Start(PluginHost host, CoreManager core)
        {
            Host = host;
            Core = core;
            Startup();
        }

        public void Stop()
        {
            Shutdown();
        }

        public void RaiseItemSelected(int id)
        {
            if (ItemSelected != null) ItemSelected(this, new ItemSelectedEventArgs(id));
        }

        public void RaiseServerDispatch(Message message)
        {
            if (ServerDispatch != null) ServerDispatch(this, new NetworkMessageEventArgs(message));
        }
    }

    public class CoreManager
    {
        private readonly FileService files = new FileService();

        public CoreManager(TextWriter output)
        {
            WorldFilter = new WorldFilter();
            CharacterFilter = new CharacterFilter();
            D3DService = new D3DService(output, WorldFilter);
        }

        public WorldFilter WorldFilter { get; private set; }
        public CharacterFilter CharacterFilter { get; private set; }
        public D3DService D3DService { get; private set; }

        public event EventHandler<ChatTextInterceptEventArgs> ChatBoxMessage;
        public event EventHandler<ChatParserInterceptEventArgs> CommandLineText;

        /// <summary>
        /// Only the FileService can come back here, and any other T gives null in this stub,
        /// whereas Decal hands back whichever of its loaded filters has the type asked for.
        /// </summary>
        public T Filter<T>() where T : class
        {
            return files as T;
        }

        // Returns whether a handler ate the line.
        public bool RaiseChatBoxMessage(string text, int color)
        {
            ChatTextInterceptEventArgs e = new ChatTextInterceptEventArgs(text, color);
            if (ChatBoxMessage != null) ChatBoxMessage(this, e);
            return e.Eat;
        }

        public bool RaiseCommandLineText(string text)
        {
            ChatParserInterceptEventArgs e = new ChatParserInterceptEventArgs(text);
            if (CommandLineText != null) CommandLineText(this, e);
            return e.Eat;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WireUpBaseEventsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewAttribute : Attribute
    {
        public ViewAttribute(string resource) { Resource = resource; }
        public string Resource { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ControlReferenceAttribute : Attribute
    {
        public ControlReferenceAttribute(string control) { Control = control; }
        public string Control { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ControlEventAttribute : Attribute
    {
        public ControlEventAttribute(string control, string eventName) { Control = control; EventName = eventName; }
        public string Control { get; private set; }
        public string EventName { get; private set; }
    }

    public class ControlEventArgs : EventArgs
    {
        public ControlEventArgs(string control) { Control = control; }
        public string Control { get; private set; }
    }

    public class CheckBoxChangeEventArgs : ControlEventArgs
    {
        public CheckBoxChangeEventArgs(string control, bool isChecked) : base(control) { Checked = isChecked; }
        public bool Checked { get; private set; }
    }

    public class ListSelectEventArgs : ControlEventArgs
    {
        public ListSelectEventArgs(string control, int row, int column) : base(control) { Row = row; Column = column; }
        public int Row { get; private set; }
        public int Column { get; private set; }
    }

    public class ChatTextInterceptEventArgs : EventArgs
    {
        public ChatTextInterceptEventArgs(string text, int color) { Text = text; Color = color; }
        public string Text { get; private set; }
        public int Color { get; private set; }
        public bool Eat { get; set; }
    }

    public class ChatParserInterceptEventArgs : EventArgs
    {
        public ChatParserInterceptEventArgs(string text) { Text = text; }
        public string Text { get; private set; }
        public bool Eat { get; set; }
    }

    public class ItemSelectedEventArgs : EventArgs
    {
        public ItemSelectedEventArgs(int itemGuid) { ItemGuid = itemGuid; }
        public int ItemGuid { get; private set; }
    }

    public class NetworkMessageEventArgs : EventArgs
    {
        public NetworkMessageEventArgs(Message message) { Message = message; }
        public Message Message { get; private set; }
    }

    // A game message: its type and its named fields, kept as the text they were given in.
    public class Message
    {
        private readonly Dictionary<string, string> fields;

        public Message(int type, Dictionary<string, string> fields)
        {
            Type = type;
            this.fields = fields;
        }

        public int Type { get; private set; }

        public T Value<T>(string name)
        {
            string text;
            if (!fields.TryGetValue(name, out text)) return default(T);
            long number = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.Parse(text.Substring(2), NumberStyles.HexNumber)
                : long.Parse(text, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(number, typeof(T));
        }
    }
}
