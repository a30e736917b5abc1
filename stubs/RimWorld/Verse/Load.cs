// Stand-in for the game: saving and loading through Scribe, the def XML loader and the start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars,
        ResolvingCrossRefs,
        PostLoadInit
    }

    /// <summary>
    /// This stub has only three look modes, while RimWorld also has others such as Reference and
    /// LocalTargetInfo.
    /// </summary>
    public enum LookMode
    {
        Value,
        Deep,
        Def
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static readonly Stack<XElement> nodes = new();
        private static readonly List<(IExposable obj, XElement node)> loaded = new();

        internal static XElement Cur => nodes.Peek();

        public static string SaveToXml(IExposable obj, string rootName = "savegame")
        {
            var root = new XElement(rootName);
            mode = LoadSaveMode.Saving;
            nodes.Push(root);
            try
            {
                obj.ExposeData();
            }
            finally
            {
                nodes.Pop();
                mode = LoadSaveMode.Inactive;
            }
            return root.ToString();
        }

        public static T LoadFromXml<T>(string xml, params object[] ctorArgs) where T : IExposable
        {
            XElement root = XElement.Parse(xml);
            var obj = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ctorArgs, null);
            loaded.Clear();
            try
            {
                mode = LoadSaveMode.LoadingVars;
                nodes.Push(root);
                obj.ExposeData();
                nodes.Pop();
                loaded.Add((obj, root));
                foreach (LoadSaveMode pass in new[] { LoadSaveMode.ResolvingCrossRefs, LoadSaveMode.PostLoadInit })
                {
                    mode = pass;
                    foreach ((IExposable o, XElement node) in loaded)
                    {
                        nodes.Push(node);
                        o.ExposeData();
                        nodes.Pop();
                    }
                }
            }
            finally
            {
                nodes.Clear();
                mode = LoadSaveMode.Inactive;
            }
            return obj;
        }

        internal static XElement SaveDeep(IExposable obj, string label, Type declared)
        {
            var el = new XElement(label);
            if (obj.GetType() != declared)
            {
                el.SetAttributeValue("Class", obj.GetType().FullName);
            }
            nodes.Push(el);
            obj.ExposeData();
            nodes.Pop();
            return el;
        }

        internal static object LoadDeep(XElement el, Type declared, object[] ctorArgs)
        {
            Type type = el.Attribute("Class") != null ? GenTypes.GetTypeInAnyAssembly(el.Attribute("Class").Value) : declared;
            var obj = (IExposable)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ctorArgs, null);
            nodes.Push(el);
            obj.ExposeData();
            nodes.Pop();
            loaded.Add((obj, el));
            return obj;
        }

        /// <summary>
        /// Only factions, things listed on loaded maps and world pawns can be found here, by a
        /// linear search on their load ID. RimWorld instead looks IDs up among every referenceable
        /// object registered while loading.
        /// </summary>
        internal static ILoadReferenceable ResolveReference(string id)
        {
            IEnumerable<ILoadReferenceable> all = Find.FactionManager.AllFactionsListForReading.Cast<ILoadReferenceable>()
                .Concat(Find.Maps.SelectMany(m => m.listerThings.AllThings)).Concat(Find.WorldPawns.AllPawns);
            return all.FirstOrDefault(r => r.GetUniqueLoadID() == id);
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (forceSave || !EqualityComparer<T>.Default.Equals(value, defaultValue))
                {
                    Scribe.Cur.Add(new XElement(label, ParseHelper.ToXmlString(value)));
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement el = Scribe.Cur.Element(label);
                value = el == null ? defaultValue : (T)ParseHelper.FromString(el.Value, typeof(T));
            }
        }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (value != null)
                {
                    Scribe.Cur.Add(new XElement(label, value.defName));
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                value = (T)GenDefDatabase.GetDefSilentFail(typeof(T), Scribe.Cur.Element(label)?.Value);
            }
        }
    }

    public static class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (target != null)
                {
                    Scribe.Cur.Add(Scribe.SaveDeep((IExposable)target, label, typeof(T)));
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement el = Scribe.Cur.Element(label);
                target = el == null ? default : (T)Scribe.LoadDeep(el, typeof(T), ctorArgs);
            }
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>
        /// lookMode is ignored in this stub: every item is saved and loaded as a deep IExposable,
        /// and a null list is not checked before saving. RimWorld honours the look mode for values,
        /// defs and references, and saves a null list as a null node.
        /// </summary>
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Deep, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.Cur.Add(new XElement(label, list.Select(item => Scribe.SaveDeep((IExposable)item, "li", typeof(T)))));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement el = Scribe.Cur.Element(label);
                list = el == null ? new List<T>() : el.Elements("li").Select(li => (T)Scribe.LoadDeep(li, typeof(T), ctorArgs)).ToList();
            }
        }
    }

    public static class Scribe_References
    {
        public static void Look<T>(ref T refee, string label) where T : class, ILoadReferenceable
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (refee != null)
                {
                    Scribe.Cur.Add(new XElement(label, refee.GetUniqueLoadID()));
                }
            }
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
            {
                string id = Scribe.Cur.Element(label)?.Value;
                refee = id == null ? null : Scribe.ResolveReference(id) as T;
            }
        }
    }

    public static class Scribe_TargetInfo
    {
        public static void Look(ref LocalTargetInfo value, string label)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.Cur.Add(new XElement(label, value.HasThing ? value.Thing.GetUniqueLoadID() : ParseHelper.ToXmlString(value.Cell)));
            }
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
            {
                string text = Scribe.Cur.Element(label)?.Value;
                if (text != null)
                {
                    value = text.StartsWith("(") ? new LocalTargetInfo((IntVec3)ParseHelper.FromString(text, typeof(IntVec3))) : new LocalTargetInfo(Scribe.ResolveReference(text) as Thing);
                }
            }
        }
    }

    public static class GenTypes
    {
        private static readonly string[] Namespaces = { "", "Verse.", "RimWorld.", "RimWorld.Planet.", "RimWorld.QuestGen.", "Verse.AI.", "Verse.AI.Group." };

        public static Type GetTypeInAnyAssembly(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (string ns in Namespaces)
                {
                    Type type = assembly.GetType(ns + name);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            return null;
        }
    }

    public static class ParseHelper
    {
        public static string ToXmlString(object value)
        {
            return value switch
            {
                float f => f.ToString(CultureInfo.InvariantCulture),
                IntVec3 c => $"({c.x}, {c.y}, {c.z})",
                _ => value?.ToString()
            };
        }

        public static object FromString(string str, Type type)
        {
            str = str.Trim();
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return FromString(str, underlying);
            }
            if (type == typeof(string))
            {
                return str;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, str);
            }
            if (type == typeof(Type))
            {
                return GenTypes.GetTypeInAnyAssembly(str);
            }
            if (type == typeof(IntRange))
            {
                string[] parts = str.Split('~');
                return new IntRange(int.Parse(parts[0]), int.Parse(parts[parts.Length - 1]));
            }
            if (type == typeof(IntVec3) || type == typeof(Vector2))
            {
                float[] n = str.Trim('(', ')').Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return type == typeof(Vector2) ? new Vector2(n[0], n[1]) : new IntVec3((int)n[0], (int)n[1], (int)n[2]);
            }
            return Convert.ChangeType(str, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Reads def XML into objects: element name = type, Class= for subclasses, li for lists, defs by defName.</summary>
    public static class DirectXmlLoader
    {
        private static readonly List<Action> crossRefs = new();

        /// <summary>
        /// In this stub MayRequire passes only for a fixed set of package IDs, whichever mods are
        /// running. RimWorld checks each ID against the active mods.
        /// </summary>
        public static bool MayRequireMet(XElement el)
        {
            string mayRequire = el.Attribute("MayRequire")?.Value;
            return mayRequire == null || mayRequire.Split(',').All(id => id.Trim().ToLowerInvariant() is "ludeon.rimworld.anomaly" or "ludeon.rimworld.biotech" or "ludeon.rimworld");
        }

        public static void LoadDefsFromFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories).OrderBy(f => f))
            {
                // ParentName and Abstract are not read here, so no XML inheritance is applied.
                // RimWorld merges parent nodes into children and skips abstract nodes before it
                // makes defs.
                foreach (XElement el in XDocument.Load(file).Root.Elements().Where(MayRequireMet))
                {
                    Type type = GenTypes.GetTypeInAnyAssembly(el.Attribute("Class")?.Value ?? el.Name.LocalName);
                    if (type == null || !typeof(Def).IsAssignableFrom(type))
                    {
                        Log.Error($"Could not find def type {el.Name.LocalName} in {file}.");
                        continue;
                    }
                    GenDefDatabase.AddDef((Def)ObjectFromXml(el, type));
                }
            }
        }

        public static void ResolveAllCrossReferences()
        {
            foreach (Action resolve in crossRefs)
            {
                resolve();
            }
            crossRefs.Clear();
        }

        public static object ObjectFromXml(XElement el, Type type)
        {
            if (el.Attribute("Class") != null)
            {
                type = GenTypes.GetTypeInAnyAssembly(el.Attribute("Class").Value);
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                Type itemType = type.GetGenericArguments()[0];
                if (itemType == typeof(StatModifier))
                {
                    foreach (XElement child in el.Elements())
                    {
                        var modifier = new StatModifier { value = float.Parse(child.Value, CultureInfo.InvariantCulture) };
                        string statName = child.Name.LocalName;
                        crossRefs.Add(() => modifier.stat = DefDatabase<StatDef>.GetNamed(statName));
                        list.Add(modifier);
                    }
                    return list;
                }
                foreach (XElement li in el.Elements("li").Where(MayRequireMet))
                {
                    if (typeof(Def).IsAssignableFrom(itemType))
                    {
                        int index = list.Add(null);
                        string name = li.Value.Trim();
                        crossRefs.Add(() => list[index] = GenDefDatabase.GetDefSilentFail(itemType, name) ?? ReportMissing(itemType, name));
                    }
                    else
                    {
                        list.Add(ObjectFromXml(li, itemType));
                    }
                }
                return list;
            }
            if (!el.HasElements && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Type) || type.IsValueType || Nullable.GetUnderlyingType(type) != null))
            {
                return ParseHelper.FromString(el.Value, type);
            }
            object obj = Activator.CreateInstance(type, true);
            foreach (XElement child in el.Elements())
            {
                FieldInfo field = type.GetField(child.Name.LocalName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null)
                {
                    Log.Error($"{type.Name} has no field {child.Name.LocalName}.");
                    continue;
                }
                if (typeof(Def).IsAssignableFrom(field.FieldType) && child.Attribute("Class") == null && !child.HasElements)
                {
                    string name = child.Value.Trim();
                    crossRefs.Add(() => field.SetValue(obj, GenDefDatabase.GetDefSilentFail(field.FieldType, name) ?? ReportMissing(field.FieldType, name)));
                }
                else
                {
                    field.SetValue(obj, ObjectFromXml(child, field.FieldType));
                }
            }
            return obj;
        }

        private static Def ReportMissing(Type type, string name)
        {
            Log.Error($"Could not resolve cross-reference to {type.Name} named {name}.");
            return null;
        }
    }

    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningMods = new();
        public static readonly List<Mod> ModHandles = new();

        public static List<ModContentPack> RunningModsListForReading => RunningMods;
    }

    /// <summary>The start, in the game's order, over one mod folder.</summary>
    public static class PlayDataLoader
    {
        public static string CoreFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Core");

        public static bool Loaded { get; private set; }

        public static void LoadAllPlayData(string modFolder)
        {
            XElement about = XDocument.Load(Path.Combine(modFolder, "About", "About.xml")).Root;
            var pack = new ModContentPack { RootDir = modFolder, Name = about.Element("name")?.Value, PackageId = about.Element("packageId")?.Value };
            string assembliesFolder = Path.Combine(modFolder, "Assemblies");
            foreach (string dll in Directory.Exists(assembliesFolder) ? Directory.GetFiles(assembliesFolder, "*.dll") : new string[0])
            {
                string name = AssemblyName.GetAssemblyName(dll).Name;
                pack.assemblies.Add(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(dll));
            }
            LoadedModManager.RunningMods.Add(pack);

            Translator.LoadKeyed(CoreFolder);
            Translator.LoadKeyed(modFolder);

            foreach (Type type in pack.assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(Mod).IsAssignableFrom(t) && !t.IsAbstract))
            {
                LoadedModManager.ModHandles.Add((Mod)Activator.CreateInstance(type, pack));
            }

            DirectXmlLoader.LoadDefsFromFolder(Path.Combine(CoreFolder, "Defs"));
            DirectXmlLoader.LoadDefsFromFolder(Path.Combine(modFolder, "Defs"));
            DirectXmlLoader.ResolveAllCrossReferences();

            IEnumerable<Type> allTypes = AppDomain.CurrentDomain.GetAssemblies().Where(a => a == typeof(Def).Assembly || pack.assemblies.Contains(a)).SelectMany(a => a.GetTypes());
            foreach (Type defOf in allTypes.Where(t => t.IsDefined(typeof(DefOf), false)))
            {
                foreach (FieldInfo field in defOf.GetFields(BindingFlags.Static | BindingFlags.Public))
                {
                    Def def = GenDefDatabase.GetDefSilentFail(field.FieldType, field.Name);
                    if (def == null)
                    {
                        Log.Error($"Failed to find {field.FieldType.Name} named {field.Name} for {defOf.Name}.");
                    }
                    field.SetValue(null, def);
                }
            }

            foreach (Type type in allTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            Loaded = true;
        }
    }
}
