/*
 * Builds and caches a 1024 by 768 light mask. GDI+ draws a radial gradient straight into a
 * Direct3D texture, white at the centre and fading to black at the ellipse edge. The texture adds
 * itself to the manager's DXObjects list when created and carries an ExpireTime that each use
 * extends. Resource_Dispose releases it, so the next CreateTexture rebuilds it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using DXLibrary.Envir;
using SlimDX.Direct3D9;

namespace Game.Models
{
    public class LightTexture : IDXObject
    {
        public DXTexture Texture { get; private set; }
        public Surface Surface { get; private set; }

        public bool TextureValid { get; private set; }

        public const int Width = 1024, Height = 768;

        public DXManager Manager { get; }

        public DateTime ExpireTime { get; private set; }

        public LightTexture(DXManager manager)
        {
            Manager = manager;
        }

        public void CreateTexture()
        {
            if (TextureValid) return;

            // Drawing is skipped once the texture is valid, and the texture object is created only
            // when none exists.
            if (Texture == null)
            {
                Texture = new DXTexture(Manager.Graphics.Device, Width, Height, 1, 0, Format.A8R8G8B8, Pool.Managed);
                Surface = Texture.GetSurfaceLevel(0);

                Resource_Created();
            }

            DataRectangle box = Texture.LockRectangle(0, LockFlags.Discard);

            // Wraps the locked texture memory in a bitmap; the stride of 4096 is Width times 4
            // bytes per 32-bit pixel.
            using (Bitmap image = new(Width, Height, 4096, PixelFormat.Format32bppPArgb, box.Data.DataPointer))
            using (Graphics graphics = Graphics.FromImage(image))
            using (var p = new GraphicsPath())
            {
                p.AddEllipse(new Rectangle(0, 0, Width, Height));
                using (PathGradientBrush b = new(p))
                {
                    graphics.Clear(Color.FromArgb(255, 0, 0, 0));
                    b.SurroundColors = new[] { Color.FromArgb(255, 0, 0, 0) };
                    b.CenterColor = Color.FromArgb(255, 255, 255, 255);
                    // The white centre colour covers a quarter-scale core before fading to the
                    // edge colour.
                    b.FocusScales = new PointF(0.25f, 0.25f);
                    graphics.FillPath(b, p);

                    graphics.Save();

                    // The rectangle is unlocked only after drawing finishes, and only then is the
                    // texture marked valid.
                    Texture.UnlockRectangle(0);

                    box.Data.Dispose();
                    TextureValid = true;
                }
            }
        }

        public virtual void Resource_Dispose()
        {
            ExpireTime = DateTime.MinValue;

            Texture?.Dispose();
            Surface?.Dispose();

            Texture = null;
            Surface = null;
            TextureValid = false;

            Manager.DXObjects.Remove(this);
        }

        public virtual void Resource_Used()
        {
            // An ExpireTime of MaxValue is left unchanged; any other value is pushed out by the
            // cache duration.
            if (ExpireTime != DateTime.MaxValue)
            {
                ExpireTime = Manager.GameTime.Add(Manager.Settings.MemoryCacheDuration);
            }
        }

        public virtual void Resource_Created()
        {
            ExpireTime = Manager.GameTime.Add(Manager.Settings.MemoryCacheDuration);
            Manager.DXObjects.Add(this);
        }
    }
}
