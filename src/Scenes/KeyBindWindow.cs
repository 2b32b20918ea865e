/*
 * A modal window that lists every key binding from Envir.KeyBinds, with one KeyBindListItem row
 * for each. Typing in the search box rebuilds the list so that it holds only the bindings whose
 * localized action name contains the text. Refresh reloads the bindings from Envir and reset sets
 * every binding back to its default, and both then rebuild the list. Apply saves the bindings and
 * hides the window.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Game.Envir;
using Shared.Enums;
using System;
using System.Collections.Generic;

namespace Game.Scenes
{
    public class KeyBindWindow : DXWindowControl
    {
        public GEnvir Envir { get; }

        public DXTextBoxControl SearchBox { get; set; }
        public DXButtonControl ReloadButton;
        public DXButtonControl DefaultButton;
        public DXListBoxControl<KeyBindInfo> KeyBindList { get; set; }
        public DXButtonControl SaveButton;

        public KeyBindWindow(DXSceneControl scene, GEnvir envir) : base(scene)
        {
            Envir = envir;

            Title.TranslationKey = LanguageKey.Configuration;
            Footer.IsVisible = false;
            Modal = true;
            IsVisible = false;

            // The inherited close button is hidden and replaced with a visible copy whose click
            // only hides the window.
            CloseButton.IsVisible = false;
            DXButtonControl closeButton = new DXButtonControl(this);
            closeButton.CopyFrom(CloseButton);
            CloseButton = closeButton;
            CloseButton.IsVisible = true;
            CloseButton.MouseClick += (o, e) => Hide();

            DXLabelControl searchLabel = new DXLabelControl(ClientArea)
            {
                X = 15,
                Y = 15,
                Height = 25,
                TranslationKey = LanguageKey.Search,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F
            };

            SearchBox = new DXTextBoxControl(ClientArea)
            {
                X = searchLabel.Area.Right + 5,
                Y = searchLabel.Y,
                Width = 250,
                Height = 25
            };
            // Every edit to the search text rebuilds the list right away. Other property changes
            // on the box are ignored.
            SearchBox.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(SearchBox.Text)) return;

                UpdateDisplay();
            };

            // Each list entry is drawn by a KeyBindListItem that shares this window's Envir.
            KeyBindList = new DXListBoxControl<KeyBindInfo>(ClientArea, p => new KeyBindListItem(p, Envir))
            {
                X = 15,
                Y = searchLabel.Area.Bottom + 15,
                Width = 510,
                Height = 300,
                FullItemWidth = true
            };

            ReloadButton = new DXButtonControl(ClientArea)
            {
                X = KeyBindList.X,
                Y = KeyBindList.Area.Bottom + 10,
                Width = 100,
                Height = 25,
                LabelTranslationKey = LanguageKey.Refresh,
                Index = 13,
                Slice = new DXSlice(10)
            };
            // The list is rebuilt after reloading so that it shows the collection Envir now holds,
            // with the current search filter applied.
            ReloadButton.MouseClick += (o, e) =>
            {
                Envir.LoadKeyBinds();
                UpdateDisplay();
            };

            DefaultButton = new DXButtonControl(ClientArea);
            DefaultButton.CopyFrom(ReloadButton);
            DefaultButton.X = ReloadButton.Area.Right + 10;
            DefaultButton.LabelTranslationKey = LanguageKey.ResetToDefault;
            DefaultButton.MouseClick += (o, e) =>
            {
                Envir.ResetAllKeys();
                UpdateDisplay();
            };

            // XPercent and XPivot of 1 place this button against the right side, 15 in, on the
            // same row as the other buttons.
            SaveButton = new DXButtonControl(ClientArea)
            {
                X = -15,
                Y = DefaultButton.Y,
                XPivot = 1F,
                XPercent = 1F,
                Width = 100,
                Height = 25,
                LabelTranslationKey = LanguageKey.Apply,
                Index = 13,
                Slice = new DXSlice(10)
            };
            SaveButton.MouseClick += (o, e) =>
            {
                Envir.SaveKeyBinds();
                Hide();
            };

            KeyBindList.AddItems(envir.KeyBinds);
            AutoSetClientWidth(15, 0);
            AutoSetClientHeight(15, 0);
        }

        /// <summary>
        /// Clears the list and adds the bindings back. Empty search text adds all of them.
        /// Otherwise only bindings whose localized action description contains the text are added,
        /// ignoring case, so "move" matches "Move Left".
        /// </summary>
        private void UpdateDisplay()
        {
            KeyBindList.ClearItems();

            if (string.IsNullOrEmpty(SearchBox.Text))
            {
                KeyBindList.AddItems(Envir.KeyBinds);
                return;
            }

            List<KeyBindInfo> keybinds = new List<KeyBindInfo>();

            foreach (KeyBindInfo info in Envir.KeyBinds)
            {
                if (Envir.Language.GetEnumDescription(info.Action).Contains(SearchBox.Text, StringComparison.OrdinalIgnoreCase))
                    keybinds.Add(info);
            }

            KeyBindList.AddItems(keybinds);
        }
    }
}
