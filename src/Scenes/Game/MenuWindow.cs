/*
 * A popup menu of buttons shown over the game scene. Each button opens or closes one of the
 * scene's windows and then hides the menu. The buttons are stacked 30 pixels apart from a shared
 * template. Three of them carry alert icons, which UpdateDisplay shows or hides from mail,
 * collection and achievement data. When an icon's visibility changes, the main UI is refreshed.
 */
using System;
using System.Linq;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.DbModels;
using Shared.Enums;

namespace Game.Scenes.Game
{
    public class MenuWindow : DXWindowControl
    {
        #region Properties
        public GameScene Scene { get; }
        /// <summary>
        /// Alert icons drawn on the Quest, Mail and Collect buttons. They are set only through
        /// UpdateDisplay and start hidden.
        /// </summary>
        public DXImageControl AchivementAlertIcon, MailAlertIcon, CollectionAlertIcon;
        #endregion

        public MenuWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            // Alpha 100 of 255 gives a semi-transparent black backdrop.
            BackColour = System.Drawing.Color.FromArgb(100, System.Drawing.Color.Black);

            IsVisible = false;

            // The close button is given zero size and the header and footer are hidden, so the
            // window shows only its border and the button list.
            CloseButton.Width = 0;
            CloseButton.Height = 0;
            Header.IsVisible = false;
            Footer.IsVisible = false;

            Border.Index = 3;
            // Pivot and percent are 1 on both axes. The offsets of -10 and -140 are measured from
            // that anchor rather than from the top-left.
            XPivot = 1F;
            XPercent = 1F;
            YPivot = 1F;
            YPercent = 1F;
            X = -10;
            Y = -140;

            // The running vertical position for the next button. It starts at 5 and grows by 30
            // per button, so Craft is at 5, Store at 35, Mail at 65 and Hero at 275.
            int y = 5;
            // The Craft button doubles as the template. Every later button copies it and then
            // changes only Y, the two translation keys and the click handler.
            DXButtonControl baseButton = new DXButtonControl(ClientArea)
            {
                X = 5,
                Y = y,
                Width = 120,
                Index = 13,
                Slice = new DXSlice(10),
                TranslationKey = LanguageKey.Game_Menu_CraftButton,
                LabelTranslationKey = LanguageKey.Craft
            };
            baseButton.MouseClick += (o, e) =>
            {
                Scene.CraftWindow.Toggle();
                Hide();
            };

            y += 30;

            DXButtonControl button = new DXButtonControl(ClientArea);
            // CopyFrom brings across width, index, slice and keys. The overrides below must come
            // after it, or the copy would replace them.
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.Store;
            button.TranslationKey = LanguageKey.Game_Menu_StoreButton;
            button.MouseClick += (o, e) =>
            {
                Scene.MarketWindow.Toggle();
                Hide();
            };

            y += 30;

            button = new DXButtonControl(ClientArea);
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.Mail;
            button.TranslationKey = LanguageKey.Game_Menu_MailButton;
            button.MouseClick += (o, e) =>
            {
                Scene.MailWindow.Toggle();
                Hide();
            };

            y += 30;

            // The icon is a child of the Mail button and sits at that button's right edge. It is
            // not interactable, and hidden until UpdateDisplay finds mail with attached items.
            MailAlertIcon = new DXImageControl(button)
            {
                Y = 2,
                XPivot = 1,
                XPercent = 1,
                Index = 73,
                IsVisible = false,
                IsInteractable = false
            };

            // The handler reacts only to IsVisible changes, so other property updates on the icon
            // don't trigger a main UI refresh.
            MailAlertIcon.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(MailAlertIcon.IsVisible)) return;
                Scene.MainUI.UpdateDisplay();
            };


            button = new DXButtonControl(ClientArea);
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.Ranking;
            button.TranslationKey = LanguageKey.Game_Menu_RankingButton;
            button.MouseClick += (o, e) =>
            {
                Scene.RankingWindow.Toggle();
                Hide();
            };

            y += 30;

            button = new DXButtonControl(ClientArea);
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.Guild;
            button.TranslationKey = LanguageKey.Game_Menu_GuildButton;
            button.MouseClick += (o, e) =>
            {
                Scene.GuildWindow.Toggle();
                Hide();
            };

            y += 30;

            button = new DXButtonControl(ClientArea);
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.Quest;
            button.TranslationKey = LanguageKey.Game_Menu_QuestButton;
            button.MouseClick += (o, e) =>
            {
                Scene.AchievementWindow.Toggle();
                Hide();
            };
            // This icon is attached to the Quest button, which opens the achievement window.
            AchivementAlertIcon = new DXImageControl(button)
            {
                Y = 2,
                XPivot = 1,
                XPercent = 1,
                Index = 73,
                IsVisible = false,
                IsInteractable = false
            };

            AchivementAlertIcon.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(AchivementAlertIcon.IsVisible)) return;
                Scene.MainUI.UpdateDisplay();
            };
            y += 30;

            button = new DXButtonControl(ClientArea);
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.Storage;
            button.TranslationKey = LanguageKey.Game_Menu_StorageButton;
            button.MouseClick += (o, e) =>
            {
                Scene.StorageWindow.Toggle();
                Hide();
            };

            y += 30;

            button = new DXButtonControl(ClientArea);
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.Collect;
            button.TranslationKey = LanguageKey.Game_Menu_CollectionButton;
            button.MouseClick += (o, e) =>
            {
                Scene.CollectionWindow.Toggle();
                Hide();
            };

            y += 30;
            // The Y step happens before this icon is built. The Collect button's position is
            // already fixed, so the icon still belongs to that button, and the Hunting Log button
            // below uses the advanced y.
            CollectionAlertIcon = new DXImageControl(button)
            {
                Y = 2,
                XPivot = 1,
                XPercent = 1,
                Index = 73,
                IsVisible = false,
                IsInteractable = false
            };

            CollectionAlertIcon.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(CollectionAlertIcon.IsVisible)) return;
                Scene.MainUI.UpdateDisplay();
            };
            button = new DXButtonControl(ClientArea);
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.HuntingLog;
            button.TranslationKey = LanguageKey.HuntingLog;
            button.MouseClick += (o, e) =>
            {
                Scene.HuntingLogWindow.Toggle();
                Hide();
            };
            y += 30;

            // Hero Window
            button = new DXButtonControl(ClientArea);
            button.CopyFrom(baseButton);
            button.Y = y;
            button.LabelTranslationKey = LanguageKey.Hero;
            button.TranslationKey = LanguageKey.Hero;
            button.Hint = "View hero stats and summon/dismiss (level 40+).";
            button.MouseClick += (o, e) =>
            {
                // This uses the constructor parameter, which is the same object stored in Scene.
                scene.HeroWindow.Toggle();
                Hide();
            };
            y += 30;

            // Called after every button exists, so the window's client size accounts for all of
            // them.
            AutoSetClientWidth(5, 0);
            AutoSetClientHeight(5, 0);
        }

        /// <summary>
        /// Recomputes all three alert icons. Each one is shown only if at least one matching entry
        /// exists, and an empty source hides it.
        /// </summary>
        public void UpdateDisplay()
        {
            // Mail alert: at least one entry in the mail list box has a non-empty Items
            // collection.
            MailAlertIcon.IsVisible = Scene.MailWindow.MailListBox.Items.Any(x => x.Items.Count > 0);
            // Collection alert: at least one CollectionInfo reports HasItem.
            CollectionAlertIcon.IsVisible = Scene.Envir.Context.GetItems<CollectionInfo>().Any(x => x.HasItem);
            // Achievement alert: an unachieved entry whose progress has reached its target. For
            // example, progress 10 against a target of 10 shows the icon, while 9 does not.
            AchivementAlertIcon.IsVisible = Scene.Envir.Context.GetItems<AchievementInfo>().Any(x => !x.Achieved && Functions.GetProgress(x, Scene.AchievementStats) >= x.TargetAmount);
        }
    }
}
