// Stand-in for the game: keyed translations, the mod classes and the settings window's listing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public struct TaggedString
    {
        private readonly string rawText;

        public TaggedString(string rawText)
        {
            this.rawText = rawText;
        }

        public string RawText => rawText ?? "";

        public static implicit operator string(TaggedString s) => s.RawText;

        public static implicit operator TaggedString(string s) => new TaggedString(s);

        public static TaggedString operator +(TaggedString a, string b) => new TaggedString(a.RawText + b);

        public static TaggedString operator +(string a, TaggedString b) => new TaggedString(a + b.RawText);

        public static TaggedString operator +(TaggedString a, TaggedString b) => new TaggedString(a.RawText + b.RawText);

        public override string ToString() => RawText;
    }

    public struct NamedArgument
    {
        public object arg;
        public string label;

        public NamedArgument(object arg, string label)
        {
            this.arg = arg;
            this.label = label;
        }

        public static implicit operator NamedArgument(int value) => new NamedArgument(value, null);

        public static implicit operator NamedArgument(float value) => new NamedArgument(value, null);

        public static implicit operator NamedArgument(string value) => new NamedArgument(value, null);

        public static implicit operator NamedArgument(Thing value) => new NamedArgument(value, null);

        public override string ToString() => arg is Thing t ? t.LabelShort : arg is Hediff h ? h.Label : arg?.ToString() ?? "";
    }

    public static class NamedArgumentUtility
    {
        public static NamedArgument Named(this object arg, string label) => new NamedArgument(arg, label);
    }

    public static class Translator
    {
        public static readonly Dictionary<string, string> Keyed = new();

        public static TaggedString Translate(this string key, params NamedArgument[] args)
        {
            if (!Keyed.TryGetValue(key, out string text))
            {
                Log.Warning("Translation not found: " + key);
                text = key;
            }
            for (int i = 0; i < args.Length; i++)
            {
                text = text.Replace("{" + i + "}", args[i].ToString());
                if (args[i].label != null)
                {
                    text = text.Replace("{" + args[i].label + "}", args[i].ToString());
                }
            }
            return new TaggedString(text);
        }

        /// <summary>
        /// Only the English Keyed folder is read here, whatever language is set. RimWorld loads the
        /// active language.
        /// </summary>
        public static void LoadKeyed(string folder)
        {
            string keyedFolder = Path.Combine(folder, "Languages", "English", "Keyed");
            if (!Directory.Exists(keyedFolder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(keyedFolder, "*.xml"))
            {
                foreach (var el in System.Xml.Linq.XDocument.Load(file).Root.Elements())
                {
                    Keyed[el.Name.LocalName] = el.Value;
                }
            }
        }
    }

    public static class ModsConfig
    {
        /// <summary>
        /// This stub always returns true. RimWorld reports whether the Anomaly expansion is
        /// actually active.
        /// </summary>
        public static bool AnomalyActive => true;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public class ModContentPack
    {
        public string RootDir;
        public string Name;
        public string PackageId;
        public List<System.Reflection.Assembly> assemblies = new();
    }

    public abstract class Mod
    {
        private readonly ModContentPack intContent;
        private ModSettings modSettings;

        protected Mod(ModContentPack content)
        {
            intContent = content;
        }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                string path = SettingsPath();
                modSettings = File.Exists(path) ? Scribe.LoadFromXml<T>(File.ReadAllText(path)) : new T();
                modSettings.Mod = this;
            }
            return (T)modSettings;
        }

        public virtual void WriteSettings()
        {
            if (modSettings == null)
            {
                return;
            }
            Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
            File.WriteAllText(SettingsPath(), Scribe.SaveToXml(modSettings, "SettingsBlock"));
        }

        private string SettingsPath() => Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{intContent.PackageId}_{GetType().Name}.xml");

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }

        public virtual string SettingsCategory() => "";
    }

    public abstract class ModSettings : IExposable
    {
        public Mod Mod;

        public virtual void ExposeData()
        {
        }
    }

    public static class GenFilePaths
    {
        /// <summary>The stand-in's config folder: RIMWORLD_CONFIG_DIR, else a folder under the user's home.</summary>
        public static string ConfigFolderPath => Environment.GetEnvironmentVariable("RIMWORLD_CONFIG_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rimworld-standin", "Config");
    }

    public enum GameFont
    {
        Tiny,
        Small,
        Medium
    }

    public static class Text
    {
        public static GameFont Font { get; set; }
    }

    public class Listing_Standard
    {
        /// <summary>The rows drawn, label and value, and the label a caller clicks on the next draw.</summary>
        public static readonly List<(string label, bool value)> Rows = new();
        public static string PendingClick;

        public float ColumnWidth { get; set; }

        public void Begin(Rect rect)
        {
            Rows.Clear();
        }

        public void End()
        {
        }

        public void GapLine(float gapHeight = 12f)
        {
        }

        /// <summary>
        /// Nothing is drawn in this stub. checkOn flips only when PendingClick equals this label,
        /// which is then cleared, and the row is recorded in Rows. In RimWorld this method draws a
        /// clickable checkbox.
        /// </summary>
        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null, float height = 0f, float labelPct = 1f)
        {
            if (PendingClick == label)
            {
                checkOn = !checkOn;
                PendingClick = null;
            }
            Rows.Add((label, checkOn));
        }
    }
}
