/*
 * Shows a dropped item on the map as a non-blocking object. Load copies the server packet and sets
 * the name and its colour. UpdateLibraries picks the image and scale and stores one Standing frame
 * for SetAnimation to find. CalculateArea centres the scaled image in the cell, and BeginDraw
 * skips drawing when that area is empty or the texture is unavailable.
 */
using System.Drawing;
using DXLibrary.Envir;
using Game.Scenes;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Server;

namespace Game.Models
{
    public class ItemObject : MapObject
    {
        public UserItem Item;

        public string OwnerName { get; set; } = string.Empty;

        public DXImageLibrary Library;

        public override bool Blocking => false;
        public DateTime OwnerTime { get; set; }
        public bool PlayerDropped { get; set; }

        public Dictionary<MirAnimation, Frame> Frames = new();
        public float Scale = 1F;

        public ItemObject(GameScene scene) : base(scene)
        {
        }

        public void Load(ObjectItem p)
        {
            Id = p.Id;
            Item = p.Item;

            string name = Scene.Envir.Language.GetName(Item.Info);

            // Stacks show their amount, so an amount of 5 gives "name [x5]"; a single item shows
            // the plain name.
            Name = Item.Amount > 1 ? $"{name} [x{Item.Amount}]" : name;


            MapInfo = p.MapInfo;
            Location = p.Location;
            FinalLocation = p.Location;
            OwnerName = p.OwnerName;
            OwnerTime = p.OwnerTime;
            PlayerDropped = p.PlayerDropped;

            // Any extra stats take precedence over rarity; common items are white and other
            // rarities use the shared rarity colour table.
            if (Item.Stats.Count > 0)
                NameColour = Color.Yellow;
            else if (Item.Info.Rarity == ItemRarity.Common)
                NameColour = Color.White;
            else 
                NameColour = Globals.RarityColours[Item.Info.Rarity];

            // Fills the Standing entry in Frames first; without it SetAnimation would fall back to
            // Frame.Empty.
            UpdateLibraries();

            SetAction(new ActionInformation { Action = MirAction.Standing, MapInfo = MapInfo, Location = FinalLocation, Direction = Direction });

            // Starts the animation at a random point within the frame's total delay so items
            // loaded together are out of step; for Frame.Empty the shift is zero.
            FrameStartTime -= TimeSpan.FromTicks(Random.Shared.NextInt64(CurrentFrame.TotalDelay.Ticks));
        }

        public void UpdateLibraries()
        {
            // Chosen by the local user's gender, not the dropper's: female uses AlternateImage
            // when it is positive, otherwise DefaultImage, and any other gender gets index 0.
            int imageIndex = Scene.User.Gender switch
            {
                MirGender.Male => Item.Info.DefaultImage,
                MirGender.Female => Item.Info.AlternateImage > 0 ? Item.Info.AlternateImage : Item.Info.DefaultImage,
                _ => 0,
            };
            Library = Scene.Envir.GetLibrary(DXImageFile.ItemNew);

            Scale = (Item.Info.Type == ItemType.Potion ? 1 : 0.5F);

            // One image with a one-hour delay, so the item effectively shows a still picture.
            Frames[MirAnimation.Standing] = new Frame(imageIndex, 1, 0, TimeSpan.FromHours(1));

            AreaValid = false;
        }

        protected override void SetAnimation()
        {
            MirAnimation animation = MirAnimation.None;

            // item status
            switch (CurrentAction.Action)
            {
                case MirAction.Standing:
                    animation = MirAnimation.Standing;
                    break;
            }

            // if frame isn't valid, set to empty frame
            if (animation == MirAnimation.None || !Frames.TryGetValue(animation, out CurrentFrame))
                CurrentFrame = Models.Frame.Empty;

            CurrentAnimation = animation;
        }

        protected override void CalculateArea()
        {
            base.CalculateArea();

            Rectangle area = DXImageLibrary.GetArea(Library, RenderFrameIndex, false);
            Rectangle rectArea = Rectangle.Empty;

            if (!area.IsEmpty)
                rectArea = area;

            // Scales the image bounds and centres them in the cell: a 40-pixel-wide image at scale
            // 0.5 becomes 20 wide and moves right by (CellWidth - 20) / 2. A missing image leaves
            // a zero-size area, which makes BeginDraw skip the item.
            rectArea.Width  = (int)(rectArea.Width * Scale);
            rectArea.Height = (int)(rectArea.Height * Scale);
            rectArea.X += (CellWidth - rectArea.Width) / 2;
            rectArea.Y += (CellHeight - rectArea.Height) / 2;

            ObjectArea = rectArea;
        }
        public override void DrawName()
        {
            DrawLabel(Name, FontStyle.Regular, 11, -10, NameColour);
        }

        public override void BeginDraw(bool blend = false)
        {
            if (ObjectArea.Size == Size.Empty || Library == null || !Library.TryGetImage(RenderFrameIndex, out DXImage image) || !image.TryGetTexture(out DXTexture texture)) return;

            if (blend)
            {
                Manager.Graphics.SetBlend(true, 1F);
            }

            // Scaling comes before translation, so the sprite shrinks about its own origin and
            // then moves to DrawX, DrawY.
            Manager.Graphics.Sprite.Transform = SlimDX.Matrix.Scaling(Scale, Scale, 1F) * SlimDX.Matrix.Translation(DrawX, DrawY, 0);

            Manager.Graphics.Sprite.Draw(texture, Color.White);

            if (blend)
            {
                Manager.Graphics.SetBlend(false, 1F);
            }
        }

        public override bool MouseOver(int x, int y)
        {
            return false;
        }
    }
}
