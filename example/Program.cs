/*
 * The example host: does the game's and BepInEx's part around the plug-in, and no more. As the
 * game, it loads the items, the character and the game's language from a world file and opens the
 * inventory; as BepInEx, it adds Plugin to a hidden object. It runs frames, clicks each panel
 * button named on the command line by its text, and prints what the panel shows and the gear worn
 * once the inventory is open and after each click. The plug-in's log goes to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace AutoBuild.Example
{
    /// <summary>The world file: the game's language and translations, its items and the character.</summary>
    public class World
    {
        public string Language;
        public Dictionary<string, Dictionary<string, string>> Translations;
        public Dictionary<string, EquippableConfig> Equippables;
        public Dictionary<string, InteractableConfig> Interactables;
        public CharacterComponent Character;
    }

    public static class Host
    {
        /// <summary>As BepInEx does: the plug-in on a hidden object that survives scene changes.</summary>
        public static void StartPlugin()
        {
            var go = new GameObject("BepInEx_Manager");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<Plugin>();
        }

        /// <summary>As the game does on load: its language, translations and item tables.</summary>
        public static World Load(string path)
        {
            var options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
            var world = JsonSerializer.Deserialize<World>(File.ReadAllText(path), options);
            Lang.CURRENT_LANG = world.Language;
            Fill(Lang.Translations, world.Translations);
            Fill(InventoryHelper.Equippables, world.Equippables);
            Fill(InventoryHelper.Interactables, world.Interactables);
            return world;
        }

        private static void Fill<T>(Dictionary<string, T> table, Dictionary<string, T> from)
        {
            table.Clear();
            foreach (var kv in from) table[kv.Key] = kv.Value;
        }

        /// <summary>Opens a new inventory window for the character, then runs a frame.</summary>
        public static InventoryController Open(CharacterComponent character)
        {
            var inventory = InventoryController.Create();
            inventory.Open(new Entity(character));
            Frames.Run();
            return inventory;
        }

        /// <summary>
        /// Clicks the visible button with this text, or a custom row's sign given after its label,
        /// as in "Armor +", then runs frames until the run it started has reported. False when no
        /// button matches.
        /// </summary>
        public static bool Click(string name)
        {
            Button button = FindButton(name);
            if (button == null) return false;
            button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData());
            // A run holds BuildLogic's lock until it reports, and the lock lets go after 20 s at most.
            while (BuildLogic.IsBusy) Frames.Run();
            Frames.Run();
            return true;
        }

        private static Button FindButton(string name)
        {
            List<Text> texts = Texts();
            Button ButtonOf(Text t) => t.transform.parent.GetComponent<Button>();
            Text direct = texts.FirstOrDefault(t => t.text == name && ButtonOf(t) != null);
            if (direct != null) return ButtonOf(direct);
            int cut = name.LastIndexOf(' ');
            if (cut < 0) return null;
            // A plain hyphen stands for the minus sign, which is awkward to type.
            string label = name.Substring(0, cut), sign = name.Substring(cut + 1).Replace('-', '−');
            return texts.Where(t => ButtonOf(t) != null && t.text == sign && texts.Any(l =>
                    l.text == label && l.transform.parent == ButtonOf(t).transform.parent))
                .Select(ButtonOf).FirstOrDefault();
        }

        /// <summary>The visible, non-empty texts of every open canvas, top of the hierarchy first.</summary>
        public static List<Text> Texts()
        {
            var found = new List<Text>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                var text = t.GetComponent<Text>();
                if (text != null && text.enabled && text.text != "") found.Add(text);
                for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i));
            }
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>()) Walk(canvas.transform);
            return found;
        }

        /// <summary>Each slot and the game's name of what is worn there.</summary>
        public static string Worn(CharacterComponent character) =>
            string.Join(", ", Enum.GetValues<eEquipmentSlots>().Select(slot => $"{slot} = " +
                (character.Equipped.TryGetValue(slot, out string id) ? Lang.__t(character.Things.First(t => t.Id == id).ConfigName) : "—")));

        /// <summary>The panel's texts a screen line at a time, with buttons in brackets.</summary>
        public static void Print(CharacterComponent character)
        {
            var corners = new Vector3[4];
            foreach (var line in Texts().GroupBy(text =>
                     {
                         ((RectTransform)text.transform).GetWorldCorners(corners);
                         return corners[1].y;
                     }))
                Console.WriteLine("  " + string.Join("  ", line.Select(text =>
                    text.transform.parent.GetComponent<Button>() != null ? $"[{text.text}]" : text.text)));
            Console.WriteLine("  Worn: " + Worn(character));
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- WORLD.json [BUTTON ...]");
                return 2;
            }
            Host.StartPlugin();
            World world = Host.Load(args[0]);
            Host.Open(world.Character);
            Console.WriteLine("== Inventory open");
            Host.Print(world.Character);
            foreach (string name in args.Skip(1))
            {
                Console.WriteLine($"== Click \"{name}\"");
                if (!Host.Click(name)) Console.WriteLine($"  No button \"{name}\" on the panel.");
                Host.Print(world.Character);
            }
            return 0;
        }
    }
}
