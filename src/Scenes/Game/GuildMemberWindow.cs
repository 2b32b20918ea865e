/*
 * Edits one guild member: assigning Member fills in the name and rank fields, Save sends the
 * chosen rank and Remove asks for confirmation before sending a removal. Saving and removing both
 * identify the member by the name shown in NameTextBox, not by the Member object. The removal
 * prompt keeps its Yes button disabled for three seconds and updates a countdown each frame
 * through the message box's ProcessAction.
 */
using Game.Envir;
using Game.Scenes;
using System.Collections.Generic;
using DXLibrary.Controls;
using DXLibrary.Envir;
using System;
using Shared.Models;
using Shared.Network;
using Shared.Helpers;
using Shared.Enums;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    public class GuildMemberWindow : DXWindowControl
    {
        public GameScene Scene { get; }
        /// <summary>
        /// Setting this refreshes the name and rank controls in OnPropertyChanged. Null clears the
        /// name and selects GuildRank.None.
        /// </summary>
        public UserGuildMember? Member { get => field; set => SetProperty(ref field, value); }
        public DXLabelControl NameTextBox { get; }
        public DXComboBoxControl<GuildRank> RankComboBox { get; }
        public DXButtonControl SaveButton { get; }
        public DXButtonControl RemoveButton { get; }

        public GuildMemberWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.EditMember;

            Footer.IsVisible = false;
            IsVisible = false;
            IsLayer = false;

            DXLabelControl nameLabel = new DXLabelControl(ClientArea)
            {
                X = 80,
                Y = 10,
                Height = 25,
                XPivot = 1,

                TranslationKey = LanguageKey.NameTextBox
            };
            NameTextBox = new DXLabelControl(ClientArea)
            {
                X = nameLabel.Area.Right + 5,
                Y = nameLabel.Y,
                Width = 150,
                Height = nameLabel.Height,

                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            DXLabelControl rankLabel = new DXLabelControl(ClientArea);
            rankLabel.CopyFrom(nameLabel);
            rankLabel.Y = nameLabel.Area.Bottom + 5;
            rankLabel.TranslationKey = LanguageKey.RankComboBox;

            RankComboBox = new DXComboBoxControl<GuildRank>(ClientArea)
            {
                X = NameTextBox.X,
                Y = rankLabel.Y,
                Width = NameTextBox.Width,
                Height = rankLabel.Height,
            };
            RankComboBox.List.AddItems(Enum.GetValues<GuildRank>());
            // None, RankLeader and RankOfficial are removed from the choices, so those ranks
            // cannot be picked here.
            RankComboBox.List.RemoveItem(GuildRank.None, GuildRank.RankLeader, GuildRank.RankOfficial);

            SaveButton = new DXButtonControl(ClientArea)
            {
                X = RankComboBox.X,
                Y = RankComboBox.Area.Bottom + 15,
                Width = 100,
                Height = 25,

                LabelTranslationKey = LanguageKey.Save,
                Index = 13,
                Slice = new DXSlice(10),
            };
            // Sends the displayed name with the selected rank, then clears Member and hides the
            // window.
            SaveButton.MouseClick += (o, e) =>
            {
                Scene.Envir.Enqueue(new GuildEditMember
                {
                    Name = NameTextBox.Text,
                    Rank = RankComboBox.SelectedItem,
                });

                Member = null;

                Hide();
            };

            RemoveButton = new DXButtonControl(ClientArea);
            RemoveButton.CopyFrom(SaveButton);
            RemoveButton.X += SaveButton.Width + 15;
            RemoveButton.LabelTranslationKey = LanguageKey.Remove;
            RemoveButton.MouseClick += (o, e) =>
            {
                // The name is captured when the button is clicked, so the confirmation still uses
                // it even if Member changes before Yes is pressed.
                string memberName = NameTextBox.Text;

                var box = new DXMessageBoxControl(scene, LanguageKey.GuildRemoveMemberTitle, LanguageKey.GuildRemoveMember, DXLibrary.Enums.DXMessageButton.Cancel)
                {
                    YesAction = () => scene.Envir.Enqueue(new GuildRemove { Name = memberName })
                };
                // The starting message shows the name and 3, matching the 3-second delay below.
                box.Message.TranslationParameters = [memberName, 3];

                box.YesButton.IsEnabled = false;
                DateTime expiry = Manager.GameTime.AddSeconds(3);

                // Runs each frame until the delay ends. It enables Yes, switches to the ready
                // message and sets ProcessAction to null so it stops running. Before that, the
                // remaining seconds are truncated: 2.7 seconds left shows 2.
                box.ProcessAction = () =>
                {
                    if (Manager.GameTime > expiry)
                    {
                        box.YesButton.IsEnabled = true;
                        box.ProcessAction = null;
                        box.Message.TranslationKey = LanguageKey.GuildRemoveMemberReady;
                        box.Message.TranslationParameters = [memberName];
                    }
                    else
                    {
                        var timeLeft = expiry - Manager.GameTime;
                        box.Message.TranslationParameters = [memberName, (int)timeLeft.TotalSeconds];
                    }
                };
            };


            AutoSetClientWidth(10, 0);
            AutoSetClientHeight(10, 0);
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Member):
                    NameTextBox.Text = Member?.Name ?? string.Empty;
                    RankComboBox.SelectedItem = Member?.Rank ?? GuildRank.None;
                    break;
            }
        }
    }
}
