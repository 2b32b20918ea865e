using DXLibrary.Controls;
using Game.Models;
using System.Drawing;

namespace Game.Scenes.Game
{
    /// <summary>
    /// A small panel at the top centre of the screen about the current target: the one the user
    /// or the auto attack picked, else the monster, player or NPC under the mouse. It shows the
    /// name, level and health, and hides while there is no such target.
    /// </summary>
    public class TargetWindow : DXControl
    {
        public GameScene Scene { get; }

        public MapObject Target { get; private set; }

        public DXLabelControl NameLabel { get; }
        public DXLabelControl LevelLabel { get; }
        public DXControl HealthBar { get; }
        public DXLabelControl HealthLabel { get; }

        public TargetWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            XPercent = 0.5F;
            XPivot = 0.5F;
            Y = 5;
            Width = 220;
            Height = 48;
            BackColour = Color.FromArgb(150, Color.Black);
            BorderColour = Color.FromArgb(99, 99, 99);
            IsVisible = false;
            IsInteractable = false;

            NameLabel = new DXLabelControl(this) { X = 5, Y = 3, FontColour = Color.White, IsInteractable = false };
            LevelLabel = new DXLabelControl(this) { X = -5, XPercent = 1F, XPivot = 1F, Y = 3, FontColour = Color.Gold, IsInteractable = false };

            HealthBar = new DXControl(this) { X = 5, Y = 26, Width = Width - 10, Height = 16, BackColour = Color.DarkRed, IsInteractable = false };
            HealthLabel = new DXLabelControl(this)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = 26,
                FontColour = Color.White,
                IsInteractable = false,
            };
        }

        /// <summary>
        /// Picks the target again and redraws; called whenever one of the targets changes.
        /// </summary>
        public void UpdateDisplay()
        {
            MapObject target = Scene.AutoAttack?.UserTarget ?? Scene.AutoAttack?.Target ?? Scene.MapControl?.MouseObject;

            Target = target is MonsterObject or PlayerObject or NPCObject ? target : null;

            IsVisible = Target != null;
            if (Target == null) return;

            NameLabel.Text = Target.Name;
            LevelLabel.Text = Target is NPCObject ? string.Empty : $"Lv. {Target.Level}";

            UpdateHealth();
        }

        private void UpdateHealth()
        {
            bool hasHealth = Target is not NPCObject && Target.MaxHealth > 0;

            HealthBar.IsVisible = hasHealth;
            HealthLabel.IsVisible = hasHealth;
            if (!hasHealth) return;

            int health = Target.Dead ? 0 : Math.Max(0, Math.Min(Target.Health, Target.MaxHealth));

            HealthBar.Width = Math.Max(1, (Width - 10) * health / Target.MaxHealth);
            HealthLabel.Text = $"{health:n0} / {Target.MaxHealth:n0}";
        }

        /// <summary>
        /// Health changes without telling anyone, so it is read again every frame.
        /// </summary>
        public override void Process()
        {
            base.Process();

            if (Target != null && IsVisible) UpdateHealth();
        }
    }
}
