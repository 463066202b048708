/*
 * Draws the add-on's panel beside the game's inventory window. It is built in code from Unity's UI
 * components, on an overlay canvas under a hidden object that survives scene changes. Tick shows it
 * only while the inventory handed over by Patches is open, places it beside that window and, when
 * marked dirty or forced, rebuilds its rows: the title that collapses it, one button per stat, the
 * best-build profiles, the custom weights, the status line and the tooltip of the control under
 * the pointer. Every equip button starts a BuildLogic run whose report becomes the status line.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AutoBuild
{
    internal static class Panel
    {
        private const float Width = 300f, RowHeight = 26f, Pad = 8f;

        /// <summary>
        /// Set by Patches whenever the game refreshes an inventory, so it is always the one last
        /// shown.
        /// </summary>
        internal static InventoryController Controller;

        /// <summary>Set by PanelTooltip while the pointer is over a control that has a tooltip.</summary>
        internal static string HoverTip;

        private static GameObject _canvas;
        private static RectTransform _frame;
        private static Text _tooltip;
        private static Font _font;
        private static readonly List<Button> _buttons = new List<Button>();
        private static bool _dirty = true, _showTip, _showCustom;
        private static string _status = "";

        /// <summary>Profile key, icon and tooltip key of each best-build button, in display order.</summary>
        private static readonly (string key, System.Func<Texture2D> icon, string tip)[] Profiles =
        {
            ("balanced", () => Icons.Balance, "balancedTip"),
            ("offensive", () => Icons.Sword, "offensiveTip"),
            ("defensive", () => Icons.Shield, "defensiveTip"),
        };

        public static void MarkDirty() => _dirty = true;

        public static void Tick(bool force)
        {
            // Unity's null check also covers a controller the game has destroyed.
            if (Controller == null || !Controller.isActiveAndEnabled)
            {
                if (_canvas != null) _canvas.SetActive(false);
                return;
            }
            if (_canvas == null) Build();
            _canvas.SetActive(true);
            Place();
            if (force || _dirty)
            {
                _dirty = false;
                Rebuild();
            }
            // A run starting or ending, or the game's own rules, can change this without a
            // redraw, so it is checked every frame.
            bool usable = !BuildLogic.IsBusy && BuildLogic.CanUse(Controller, BuildLogic.GetCharacter(Controller));
            foreach (Button button in _buttons) button.interactable = usable;
            _tooltip.text = HoverTip ?? "";
            _tooltip.gameObject.SetActive(!string.IsNullOrEmpty(HoverTip));
        }

        private static void Build()
        {
            _canvas = new GameObject("AutoBuild_Panel", typeof(RectTransform));
            _canvas.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(_canvas);
            var canvas = _canvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Above the game's own windows, so the inventory never covers the panel.
            canvas.sortingOrder = 100;
            // Without a raycaster on its canvas, the game's event system sends the panel no clicks.
            _canvas.AddComponent<GraphicRaycaster>();
            _font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            _frame = NewRect("Frame", _canvas.transform, 0, 0, Width, RowHeight);
            // Anchored to the screen's bottom-left corner, so Place can use screen coordinates.
            _frame.anchorMin = _frame.anchorMax = new Vector2(0, 0);
            _frame.gameObject.AddComponent<Image>().color = new Color(0.06f, 0.06f, 0.08f, 0.9f);
            _dirty = true;
        }

        // The panel's top-left corner sits InventoryGap pixels right of the window's top-right one.
        private static void Place()
        {
            var corners = new Vector3[4];
            ((RectTransform)Controller.transform).GetWorldCorners(corners);
            _frame.anchoredPosition = new Vector2(corners[2].x + Plugin.InventoryGap.Value, corners[2].y);
        }

        /// <summary>
        /// Replaces every row, so the texts follow the language, the weights and the character
        /// shown. The pointer's control goes with them, and so does its tooltip.
        /// </summary>
        private static void Rebuild()
        {
            for (int i = _frame.childCount - 1; i >= 0; i--) Object.Destroy(_frame.GetChild(i).gameObject);
            _buttons.Clear();
            HoverTip = null;
            float inner = Width - 2 * Pad, y = Pad;

            AddButton(_frame, Loc.T("title"), null, null, Pad, y, inner, () =>
            {
                Plugin.Collapsed.Value = !Plugin.Collapsed.Value;
                MarkDirty();
            });
            y += RowHeight;

            if (!Plugin.Collapsed.Value)
            {
                // The stat buttons take two columns, filled left to right.
                float half = inner / 2;
                for (int i = 0; i < BuildLogic.Stats.Length; i++)
                {
                    eCharacterStats stat = BuildLogic.Stats[i];
                    string name = Loc.Stat(stat);
                    AddButton(_frame, name, null, Loc.T("tooltip", name), Pad + i % 2 * half, y + i / 2 * RowHeight, half - 2,
                              () => ApplyStat(stat));
                }
                y += (BuildLogic.Stats.Length + 1) / 2 * RowHeight + Pad;

                AddTip(AddText(_frame, Loc.T("best"), Pad, y, inner, RowHeight, TextAnchor.MiddleLeft).gameObject, Loc.T("bestTooltip"));
                y += RowHeight;
                foreach (var (key, icon, tip) in Profiles)
                {
                    AddButton(_frame, Loc.T(key), icon(), Loc.T(tip), Pad, y, inner, () => ApplyBest(key));
                    y += RowHeight;
                }
                AddButton(_frame, Loc.T("settings"), Icons.Gear, Loc.T("settingsTip"), Pad, y, inner, () =>
                {
                    _showCustom = !_showCustom;
                    MarkDirty();
                });
                y += RowHeight;
                if (_showCustom) y = AddCustomRows(y, inner);

                // Reports can run to two lines, and so can the tip under them.
                if (_status != "")
                {
                    AddText(_frame, _status, Pad, y, inner, 2 * RowHeight, TextAnchor.UpperLeft);
                    y += 2 * RowHeight;
                }
                if (_showTip)
                {
                    AddText(_frame, Loc.T("tip"), Pad, y, inner, 2 * RowHeight, TextAnchor.UpperLeft);
                    y += 2 * RowHeight;
                }
            }

            _frame.sizeDelta = new Vector2(Width, y + Pad);
            // Just under the panel, hidden by Tick until the pointer rests on a control.
            _tooltip = AddText(_frame, "", 0, y + 2 * Pad, Width, 3 * RowHeight, TextAnchor.UpperLeft);
        }

        // One row per custom weight, in BestBuild.CustomEntries order, then the custom equip button.
        private static float AddCustomRows(float y, float inner)
        {
            string[] labels =
            {
                Loc.T("wDamage"), Loc.Stat(eCharacterStats.DEF), Loc.Stat(eCharacterStats.RES),
                Loc.Stat(eCharacterStats.EVD), Loc.Stat(eCharacterStats.MXHP), Loc.T("wMinGain"),
            };
            var entries = BestBuild.CustomEntries;
            for (int i = 0; i < entries.Length; i++)
            {
                var entry = entries[i];
                RectTransform row = NewRect(labels[i], _frame, Pad, y, inner, RowHeight);
                Text label = AddText(row, labels[i], 0, 0, inner - 130, RowHeight, TextAnchor.MiddleLeft);
                if (i == entries.Length - 1) AddTip(label.gameObject, Loc.T("minGainTip"));
                AddText(row, entry.Value.ToString("0.00", CultureInfo.InvariantCulture), inner - 130, 0, 60, RowHeight, TextAnchor.MiddleRight);
                AddButton(row, "−", null, null, inner - 64, 0, 30, () => { BestBuild.Step(entry, -0.25f); MarkDirty(); });
                AddButton(row, "+", null, null, inner - 32, 0, 30, () => { BestBuild.Step(entry, 0.25f); MarkDirty(); });
                y += RowHeight;
            }
            AddButton(_frame, Loc.T("applyCustom"), null, null, Pad, y, inner, () => ApplyBest("custom"));
            return y + RowHeight;
        }

        private static void ApplyStat(eCharacterStats stat)
        {
            Report(Loc.T("working", Loc.Stat(stat)), false);
            BuildLogic.Apply(Controller, BuildLogic.GetCharacter(Controller), stat, msg => Report(msg, false));
        }

        private static void ApplyBest(string key)
        {
            Report(Loc.T("bestWorking", Loc.T(key)), false);
            BuildLogic.ApplyBest(Controller, BuildLogic.GetCharacter(Controller), key, msg => Report(msg, true));
        }

        // The tip on saving the build only follows a best-build result, not the "working" line.
        private static void Report(string status, bool showTip)
        {
            _status = status;
            _showTip = showTip;
            MarkDirty();
        }

        /// <summary>A rectangle placed from its parent's top-left corner, y counting downwards.</summary>
        private static RectTransform NewRect(string name, Transform parent, float x, float y, float w, float h)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(w, h);
            return rect;
        }

        private static Text AddText(Transform parent, string text, float x, float y, float w, float h, TextAnchor alignment)
        {
            var label = NewRect("Text", parent, x, y, w, h).gameObject.AddComponent<Text>();
            label.font = _font;
            label.fontSize = 13;
            label.alignment = alignment;
            label.text = text;
            return label;
        }

        private static void AddButton(Transform parent, string label, Texture2D icon, string tip,
                                      float x, float y, float w, UnityAction onClick)
        {
            RectTransform rect = NewRect(label, parent, x, y, w, RowHeight - 2);
            rect.gameObject.AddComponent<Image>().color = new Color(0.22f, 0.22f, 0.28f, 1f);
            var button = rect.gameObject.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            _buttons.Add(button);
            // An icon takes the left of the button and pushes its label right.
            float textX = 4;
            if (icon != null)
            {
                NewRect("Icon", rect, 4, 4, 16, 16).gameObject.AddComponent<RawImage>().texture = icon;
                textX = 24;
            }
            AddText(rect, label, textX, 0, w - textX - 4, RowHeight - 2, icon != null ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter);
            if (tip != null) AddTip(rect.gameObject, tip);
        }

        private static void AddTip(GameObject control, string tip) => control.AddComponent<PanelTooltip>().Tip = tip;
    }

    /// <summary>Shows its control's tooltip in the panel while the pointer is over it.</summary>
    internal class PanelTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        internal string Tip;

        public void OnPointerEnter(PointerEventData eventData) => Panel.HoverTip = Tip;

        public void OnPointerExit(PointerEventData eventData)
        {
            // Another control may already have taken over the tooltip.
            if (Panel.HoverTip == Tip) Panel.HoverTip = null;
        }
    }
}
