using System;
using System.IO;
using System.Reflection;
using DecalHost;
using Xunit;

namespace MiniPK.Tests
{
    // Plays typed lines through the host program's own session, against the MiniPK.dll beside the tests.
    public static class Plugin
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public const string Login = "login Test Kestrel 10 20";
        public const int Me = 0x60000001;

        // The files the plug-in writes beside its DLL: options, monarch lists and logs.
        public static void Clean()
        {
            foreach (string pattern in new[] { "Test-*.xml", "16*.xml", "Log*.log" })
            {
                foreach (string file in Directory.GetFiles(Folder, pattern)) File.Delete(file);
            }
        }

        // The id the host gives the n-th name it meets (my character is the first).
        public static int Id(int n)
        {
            return 0x60000000 + n;
        }

        public static Session Open(StringWriter output)
        {
            return new Session(Path.Combine(Folder, "MiniPK.dll"), output);
        }

        public static string Run(params string[] lines)
        {
            StringWriter output = new StringWriter();
            Open(output).Run(new StringReader(string.Join("\n", lines)));
            return output.ToString();
        }

        // The cells of the last shown list row whose second cell starts with the name.
        public static string[] Row(string output, string name)
        {
            string[] found = null;
            foreach (string line in output.Split('\n'))
            {
                string[] cells = line.Split(new[] { " ; " }, StringSplitOptions.None);
                if (cells.Length < 2 || !cells[1].StartsWith(name + " ")) continue;
                cells[0] = cells[0].Substring(cells[0].IndexOf(": ") + 2);
                found = cells;
            }
            return found;
        }

        public static void Before(string output, string first, string second)
        {
            Assert.Contains(first, output);
            Assert.Contains(second, output);
            Assert.True(output.IndexOf(first) < output.IndexOf(second), first + " before " + second);
        }

        // A private field of the plug-in, for what a test must set itself.
        public static FieldInfo Field(Session session, string name)
        {
            return session.Plugin.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public static void Monarchs(params string[] entries)
        {
            File.WriteAllText(Path.Combine(Folder, Me + ".xml"), "<MONARCHINFO version=\"3.0.1\">" + string.Concat(entries) + "</MONARCHINFO>");
        }

        public static string Monarch(string name, int id, string status)
        {
            return "<MON n=\"" + name + "\" g=\"" + id + "\" s=\"" + status + "\" c=\"0\" />";
        }
    }
}
