/*
 * Stand-in for the game the plug-in runs in, which can't be had here: its entities, items, stats,
 * translations and inventory window, with only the members the plug-in and its example host call.
 * The host fills the item tables, the translations and the character; the inventory equips for
 * real into the character's slots, and draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum eCharacterStats { STR, VIT, INT, AWR, TAL, SPD, LCK, DEF, RES, EVD, FIND, MXHP }
public enum eEquipmentSlots { LeftHand, RightHand, Head, Body, Hands, Feet, Ring, Amulet }
public enum eInventoryOptions { Equip }

public class Entity
{
    private readonly Dictionary<Type, object> _components = new Dictionary<Type, object>();
    public Entity(params object[] components) { foreach (object c in components) _components[c.GetType()] = c; }
    public T Get<T>() where T : class => _components.TryGetValue(typeof(T), out object c) ? (T)c : null;
    public bool Has<T>() => _components.ContainsKey(typeof(T));
}

public class Thing
{
    public string Id;
    public string ConfigName;
    public Dictionary<string, int> BaseStatModifiers;
}

public class CharacterComponent
{
    public List<Thing> Things = new List<Thing>();
    /// <summary>Slot to the id of the thing worn there; a two-handed thing sits in both hands.</summary>
    public Dictionary<eEquipmentSlots, string> Equipped = new Dictionary<eEquipmentSlots, string>();
    public Dictionary<eCharacterStats, int> Stats = new Dictionary<eCharacterStats, int>();
}

/// <summary>An item kind that can be worn: the slots it fits and the stats it lists.</summary>
public class EquippableConfig
{
    public eEquipmentSlots[] Slots;
    public Dictionary<string, int> Stats;
}

/// <summary>An item kind's abilities: each key's damage roll, and the bag they are drawn from.</summary>
public class InteractableConfig
{
    public Dictionary<string, AbilityRoll> Abilities;
    public List<string> AbilityBag;
}

public class AbilityRoll
{
    public int MinValue, MaxValue, ACC;
    public string Stat;
}

public static class InventoryHelper
{
    public static readonly Dictionary<string, EquippableConfig> Equippables = new Dictionary<string, EquippableConfig>();
    public static readonly Dictionary<string, InteractableConfig> Interactables = new Dictionary<string, InteractableConfig>();

    public static bool TryGetEquippable(string configName, out EquippableConfig equippable) =>
        Equippables.TryGetValue(configName ?? "", out equippable);

    public static InteractableConfig GetInteractable(string configName) =>
        Interactables.TryGetValue(configName ?? "", out var interactable) ? interactable : null;

    /// <summary>The item kind's listed value plus the thing's own modifier.</summary>
    public static int GetThingStat(Thing thing, string stat)
    {
        int listed = TryGetEquippable(thing.ConfigName, out var eq) && eq.Stats != null && eq.Stats.TryGetValue(stat, out int v) ? v : 0;
        return listed + (thing.BaseStatModifiers != null && thing.BaseStatModifiers.TryGetValue(stat, out int m) ? m : 0);
    }

    public static int GetThingStat(Thing thing, eCharacterStats stat) => GetThingStat(thing, stat.ToString());
}

public static class EquipmentHelper
{
    public static bool CanEquip(string configName, Entity character) =>
        character != null && character.Has<CharacterComponent>()
        && InventoryHelper.TryGetEquippable(configName, out var eq) && eq.Slots != null && eq.Slots.Length > 0;

    public static bool IsEquipped(Thing thing, CharacterComponent comp) => thing != null && comp.Equipped.ContainsValue(thing.Id);
}

public static class CharacterHelper
{
    /// <summary>The base stat, plus what the worn gear adds unless baseOnly.</summary>
    public static int GetStat(Entity character, eCharacterStats stat, bool baseOnly)
    {
        var comp = character.Get<CharacterComponent>();
        int value = comp.Stats.TryGetValue(stat, out int b) ? b : 0;
        if (!baseOnly) value += comp.Things.Where(t => EquipmentHelper.IsEquipped(t, comp)).Sum(t => InventoryHelper.GetThingStat(t, stat));
        return value;
    }
}

public static class Lang
{
    public static string CURRENT_LANG = "en";
    /// <summary>Language code to its table of key to text.</summary>
    public static readonly Dictionary<string, Dictionary<string, string>> Translations = new Dictionary<string, Dictionary<string, string>>();

    public static string __t(string key) =>
        Translations.TryGetValue(CURRENT_LANG ?? "", out var table) && table.TryGetValue(key, out string text) ? text : key;
}

/// <summary>The inventory window. Open shows it for a character; its context menu equips.</summary>
public class InventoryController : MonoBehaviour
{
    public class ContextStateData
    {
        public Thing Thing;
    }

    private Entity _currentCharacter;
    private ContextStateData _contextState = new ContextStateData();

    /// <summary>A closed window, 640 × 720 pixels, left of the screen's centre.</summary>
    public static InventoryController Create()
    {
        var go = new GameObject("Inventory", typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = new Vector2(-360, 0);
        rect.sizeDelta = new Vector2(640, 720);
        go.SetActive(false);
        return go.AddComponent<InventoryController>();
    }

    public void Open(Entity character)
    {
        _currentCharacter = character;
        gameObject.SetActive(true);
        Refresh(true);
    }

    public void Close() => gameObject.SetActive(false);

    /// <summary>Redraws the window in the game; here there is nothing to draw.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Refresh(bool force) { }

    private bool _canInteractWithItems(Entity character) =>
        isActiveAndEnabled && character != null && character.Has<CharacterComponent>();

    private bool _isValidInventoryOption(eInventoryOptions option)
    {
        Thing thing = _contextState.Thing;
        if (option != eInventoryOptions.Equip || thing == null || _currentCharacter == null) return false;
        var comp = _currentCharacter.Get<CharacterComponent>();
        return comp.Things.Contains(thing) && EquipmentHelper.CanEquip(thing.ConfigName, _currentCharacter)
            && !EquipmentHelper.IsEquipped(thing, comp);
    }

    private void _contextMenuCallback(eInventoryOptions option)
    {
        if (option != eInventoryOptions.Equip) return;
        var comp = _currentCharacter.Get<CharacterComponent>();
        Thing thing = _contextState.Thing;
        InventoryHelper.TryGetEquippable(thing.ConfigName, out var eq);
        eEquipmentSlots[] slots = eq.Slots.Contains(eEquipmentSlots.LeftHand) && eq.Slots.Contains(eEquipmentSlots.RightHand)
            ? new[] { eEquipmentSlots.LeftHand, eEquipmentSlots.RightHand } : new[] { eq.Slots[0] };
        // What sat in those slots comes off whole, so a displaced two-handed item leaves both hands.
        foreach (string old in slots.Where(comp.Equipped.ContainsKey).Select(s => comp.Equipped[s]).ToList())
            foreach (eEquipmentSlots s in comp.Equipped.Where(kv => kv.Value == old).Select(kv => kv.Key).ToList())
                comp.Equipped.Remove(s);
        foreach (eEquipmentSlots s in slots) comp.Equipped[s] = thing.Id;
        Refresh(false);
    }
}
