using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using System.Drawing;
using System.Linq;

namespace Game.Scenes.Game
{
    /// <summary>
    /// A row of one icon per active buff along the top right of the screen, left of the mini map
    /// while that is shown. An icon's hint names the buff and the time it has left; timed buffs
    /// count down here between the server's duration updates.
    /// </summary>
    public class BuffWindow : DXControl
    {
        private const int IconSize = 24;

        public GameScene Scene { get; }

        public Dictionary<Buff, DXImageControl> Buffs { get; } = new Dictionary<Buff, DXImageControl>();

        private DateTime LastTick;

        public BuffWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            XPercent = 1F;
            XPivot = 1F;
            Y = 5;
            Height = IconSize;
            IsInteractable = false;
            PassThrough = true;

            LastTick = Scene.GameTime;
            UpdateLocation();
        }

        public void AddBuff(Buff buff)
        {
            // A buff type shows once; a newer buff of the same type takes its place.
            RemoveBuff(buff.BuffType);

            DXImageControl icon = new DXImageControl(this)
            {
                Library = Scene.Envir.GetLibrary(DXImageFile.Interface),
                Index = -1,
                Width = IconSize,
                Height = IconSize,
                BorderColour = buff.BuffType is BuffType.Curse or BuffType.Fear ? Color.IndianRed : Color.Gold,
                BackColour = Color.FromArgb(150, Color.Black),
            };

            new DXLabelControl(icon)
            {
                Text = Scene.Envir.Language.GetEnumDescription(buff.BuffType).Substring(0, 1),
                XPercent = 0.5F,
                XPivot = 0.5F,
                YPercent = 0.5F,
                YPivot = 0.5F,
                IsInteractable = false,
            };

            Buffs[buff] = icon;
            UpdateHint(buff, icon);
            LayoutIcons();
        }

        public void RemoveBuff(BuffType type)
        {
            foreach (Buff buff in Buffs.Keys.Where(x => x.BuffType == type).ToList())
            {
                Buffs[buff].Dispose();
                Buffs.Remove(buff);
            }

            LayoutIcons();
        }

        public void ClearBuffs()
        {
            foreach (DXImageControl icon in Buffs.Values)
                icon.Dispose();

            Buffs.Clear();
            LayoutIcons();
        }

        /// <summary>
        /// Keeps the row beside the mini map: against the screen's right edge when the map is
        /// hidden, left of it when shown.
        /// </summary>
        public void UpdateLocation()
        {
            MiniMapWindow map = Scene.Children.OfType<MiniMapWindow>().FirstOrDefault();

            X = map is { FinalVisible: true } ? -(map.Width + 10) : -5;
        }

        public override void Process()
        {
            base.Process();

            if (Scene.GameTime < LastTick.AddSeconds(1)) return;

            TimeSpan elapsed = Scene.GameTime - LastTick;
            LastTick = Scene.GameTime;

            foreach (KeyValuePair<Buff, DXImageControl> pair in Buffs)
            {
                if (pair.Key.Duration != TimeSpan.MaxValue)
                    pair.Key.Duration = pair.Key.Duration > elapsed ? pair.Key.Duration - elapsed : TimeSpan.Zero;

                UpdateHint(pair.Key, pair.Value);
            }
        }

        private void UpdateHint(Buff buff, DXImageControl icon)
        {
            string name = Scene.Envir.Language.GetEnumDescription(buff.BuffType);

            icon.Hint = buff.Duration == TimeSpan.MaxValue ? name : $"{name}\n{(int)buff.Duration.TotalHours}:{buff.Duration.Minutes:00}:{buff.Duration.Seconds:00}";
        }

        private void LayoutIcons()
        {
            int i = 0;
            foreach (DXImageControl icon in Buffs.Values)
                icon.X = (i++) * (IconSize + 2);

            Width = Math.Max(IconSize, i * (IconSize + 2));
        }
    }
}
