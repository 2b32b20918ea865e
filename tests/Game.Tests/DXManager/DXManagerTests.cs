/*
 * Drives DXManager through a fixed 400x300 windowed setting and checks five of its paths: reading
 * .Dxl image libraries and their offsets, sizing image controls, releasing textures after the
 * cache duration, routing window mouse and key events to controls, and drawing frames and opacity
 * into a screenshot. A final test checks scaling of wave samples by volume. Each test gets a new
 * instance, so the manager, the exception list and a unique temp folder are fresh per test and are
 * disposed and deleted afterwards. Libraries are written to that folder by WriteLibrary, and time
 * advances only when a test changes _time before calling Process.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared.Enums;
using Xunit;

namespace Game.Tests.DX;

public sealed class DXManagerTests : IDisposable
{
    /// <summary>
    /// Fixed settings for the manager; the one-minute MemoryCacheDuration is the limit the
    /// texture-release test steps its clock around.
    /// </summary>
    private sealed class TestSettings : IDXSettings
    {
        public ScreenMode ScreenMode => ScreenMode.Windowed_Decorated;
        public bool Resizable => false;
        public bool VSync => false;
        public int ScreenWidth => 400;
        public int ScreenHeight => 300;
        public TimeSpan MemoryCacheDuration => TimeSpan.FromMinutes(1);
        public string DefaultFontName => "Tahoma";
        public float FontScale => 1F;
        public bool UseTextRenderer => false;
        public bool ShowDebugLabel => false;
        public bool ClipMouse => false;
        public bool SoundInBackground => true;
    }

    /// <summary>
    /// A scene child that records the mouse presses and keys it receives, so tests can see which
    /// control an event reached.
    /// </summary>
    private sealed class RecordingControl : DXControl
    {
        public List<string> Events { get; } = new();
        public bool TakesKeys { get; set; }
        public bool ThrowOnKey { get; set; }

        public RecordingControl(DXControl parent) : base(parent) { }

        public override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Events.Add($"down {e.X},{e.Y}");
        }

        /// <summary>
        /// When TakesKeys is false the key is left unhandled; ThrowOnKey lets a test check how the
        /// manager copes with a failing handler.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            if (ThrowOnKey) throw new InvalidOperationException("key failed");
            if (!TakesKeys) return;
            Events.Add($"key {e.KeyCode}");
            e.Handled = true;
        }
    }

    private readonly List<Exception> _exceptions = new();
    /// <summary>
    /// A GUID-named folder keeps parallel tests from writing over each other's Test.Dxl.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "dxm-" + Guid.NewGuid().ToString("N"));
    private DateTime _time = new DateTime(2026, 1, 1);
    private readonly DXManager _manager;

    public DXManagerTests()
    {
        Directory.CreateDirectory(_folder);
        // The lambda reads _time each time it runs, so a test moves the manager's clock just by
        // assigning _time; every exception the manager passes to the last callback is collected in
        // _exceptions.
        _manager = new DXManager(new TestSettings(), m => m.GameTime = _time, _ => { }, _exceptions.Add);
    }

    public void Dispose()
    {
        _manager.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Writes a library in the .Dxl layout; a null entry leaves that index without an image. Each image
    /// is transparent except the pixels listed.
    /// </summary>
    private string WriteLibrary(params (short Width, short Height, short OffsetX, short OffsetY, Point[] Opaque)?[] images)
    {
        string path = Path.Combine(_folder, "Test.Dxl");
        using BinaryWriter writer = new(File.Create(path));

        // Header is the signature, the image count, then one int offset per index; an empty index
        // gets offset 0.
        writer.Write(DxlCompat.Signature.ToCharArray());
        writer.Write(images.Length);
        // Offsets allow 4 bytes for the signature, 4 for the count and 4 per index; each image
        // then takes 8 bytes of four shorts plus 4 bytes a pixel. With a 4x3 image and a null one
        // the image starts at 4+4+2*4 = 16, and a next image would start at 16+8+48 = 72.
        int position = 4 + 4 + images.Length * 4;
        foreach (var image in images)
        {
            writer.Write(image == null ? 0 : position);
            if (image != null) position += 8 + image.Value.Width * image.Value.Height * 4;
        }

        foreach (var image in images)
        {
            if (image == null) continue;
            var (width, height, offsetX, offsetY, opaque) = image.Value;
            writer.Write(width); writer.Write(height); writer.Write(offsetX); writer.Write(offsetY);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    writer.Write(opaque.Contains(new Point(x, y)) ? unchecked((int)0xFFFF0000) : 0);
        }

        return path;
    }

    [Fact]
    public void LibraryReadsSizesOffsetsAndPixelsAndMissingIndexesAreEmpty()
    {
        string path = WriteLibrary((4, 3, 5, -2, [new Point(1, 1)]), null);
        DXImageLibrary library = new(_manager, DxlCompat.EnsureMarbleCompatible(path));

        // GetArea with true places the rectangle at the image's offset (5,-2); without it the
        // rectangle starts at 0,0. The null index, an index past the count and a null library all
        // give an empty rectangle.
        Assert.Equal(new Rectangle(5, -2, 4, 3), DXImageLibrary.GetArea(library, 0, true));
        Assert.Equal(new Rectangle(0, 0, 4, 3), DXImageLibrary.GetArea(library, 0));
        Assert.Equal(Rectangle.Empty, DXImageLibrary.GetArea(library, 1, true));
        Assert.Equal(Rectangle.Empty, DXImageLibrary.GetArea(library, 9, true));
        Assert.Equal(Rectangle.Empty, DXImageLibrary.GetArea(null, 0, true));
        Assert.False(library.TryGetImage(1, out _));

        // Points are given with the offset, as the map objects pass them.
        Assert.True(library.VisiblePixel(0, 6, -1));
        // Subtracting the offset (5,-2): (6,-1) is pixel (1,1), the opaque one, and (8,0) is pixel
        // (3,2), which is transparent.
        Assert.False(library.VisiblePixel(0, 8, 0));
        // (7,0) is pixel (2,2), one step diagonally from the opaque pixel; with the extra argument
        // 1 it still counts as visible.
        Assert.True(library.VisiblePixel(0, 7, 0, 1));

        Assert.True(library.TryGetImage(0, out DXImage image));
        Assert.True(image.TryGetTexture(out DXTexture texture));
        Assert.Equal(new Size(4, 3), new Size(texture.Width, texture.Height));
    }

    [Fact]
    public void ImageControlSizedByAShareOfItsParentKeepsThatSizeAndAnotherTakesItsImages()
    {
        DXImageLibrary library = new(_manager, WriteLibrary((4, 3, 0, 0, [])));
        DXControl parent = new(new DXSceneControl(_manager)) { Size = new Size(100, 80) };
        // With 1F shares of both axes the control takes its parent's whole 100x80; the control
        // with no shares set takes the 4x3 size of its image instead.
        DXImageControl shared = new(parent) { WidthPercent = 1F, HeightPercent = 1F, Library = library, Index = 0 };
        DXImageControl fitted = new(parent) { Library = library, Index = 0 };

        Assert.Equal(new SizeF(100, 80), shared.Area.Size);
        Assert.Equal(new SizeF(4, 3), fitted.Area.Size);
    }

    [Fact]
    public void FileOfAnotherLayoutGivesALibraryThatDrawsNothing()
    {
        string path = Path.Combine(_folder, "Other.Dxl");
        // Eight bytes in some other layout; the library loads without throwing but has no images.
        File.WriteAllBytes(path, [0x52, 0x49, 0x46, 0x46, 0, 0, 0, 0]);

        DXImageLibrary library = new(_manager, DxlCompat.EnsureMarbleCompatible(path));

        Assert.False(library.TryGetImage(0, out _));
        Assert.Equal(Rectangle.Empty, DXImageLibrary.GetArea(library, 0, true));
    }

    [Fact]
    public void ImageUnusedForTheCacheDurationIsReleasedByTheFrame()
    {
        DXImageLibrary library = new(_manager, WriteLibrary((2, 2, 0, 0, [new Point(0, 0)])));
        // The first frame and first texture use happen at the starting time.
        _manager.Process();
        library.TryGetImage(0, out DXImage image);
        image.TryGetTexture(out _);

        // Used again in a frame 59 seconds later, so it is kept for another minute from then.
        _time = _time.AddSeconds(59);
        _manager.Process();
        image.TryGetTexture(out _);
        // Two seconds after the last use the texture is still kept.
        _time = _time.AddSeconds(2);
        _manager.Process();
        Assert.True(image.TextureValid);

        // This frame comes 61 seconds after the last use, beyond the one-minute duration, so the
        // texture is released and the image leaves DXObjects.
        _time = _time.AddSeconds(59);
        _manager.Process();
        Assert.False(image.TextureValid);
        Assert.DoesNotContain(image, _manager.DXObjects);
    }

    /// <summary>
    /// Calls Control's protected On* handler on the render control by reflection, choosing the
    /// overload whose parameter matches the argument's type, so window input can be raised without
    /// a real window message.
    /// </summary>
    private void Raise(string method, EventArgs e)
    {
        typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, [e.GetType()], null)
            .Invoke(_manager.RenderControl, [e]);
    }

    [Fact]
    public void WindowInputReachesTheControlUnderTheMouseAndTheSceneTakesTheKeys()
    {
        DXSceneControl scene = new(_manager);
        _manager.Scene = scene;
        RecordingControl left = new(scene) { Location = new Point(0, 0), Size = new Size(100, 100) };
        RecordingControl right = new(scene) { Location = new Point(200, 0), Size = new Size(100, 100), TakesKeys = true };

        // (250,50) falls inside the right control, which spans 200 to 300 across.
        Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 250, 50, 0));
        Assert.Same(right, _manager.MouseControl);
        Assert.Equal(new Point(250, 50), _manager.MouseLocation);

        // The control the button goes down on takes the press and holds the focus until release.
        Raise("OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 50, 50, 0));
        Assert.Same(left, _manager.FocusControl);
        Assert.Equal(["down 50,50"], left.Events);
        Assert.Empty(right.Events);
        Raise("OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 50, 50, 0));
        Assert.Null(_manager.FocusControl);

        // KeyCode is F with Shift as a modifier; only the right control handles keys, and the
        // manager's Shift flag reflects the modifier.
        Raise("OnKeyDown", new KeyEventArgs(Keys.F | Keys.Shift));
        Assert.Equal(["key F"], right.Events);
        Assert.True(_manager.Shift);
        Assert.False(_manager.Ctrl);

        // A control that fails on input is logged instead of breaking the window's message loop.
        right.ThrowOnKey = true;
        Raise("OnKeyDown", new KeyEventArgs(Keys.G));
        // Single also proves that no earlier event logged an exception.
        Assert.IsType<InvalidOperationException>(Assert.Single(_exceptions));
    }

    [Fact]
    public void FrameDrawsTheSceneIntoTheScreenShot()
    {
        DXSceneControl scene = new(_manager);
        _manager.Scene = scene;
        // The lime control covers 10 to 30 on both axes, so (15,15) is lime while (50,50) shows
        // the black background.
        new DXControl(scene) { Location = new Point(10, 10), Size = new Size(20, 20), BackColour = Color.Lime };

        _manager.Process();

        using Bitmap shot = _manager.Graphics.GetScreenShot();
        Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(15, 15).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(50, 50).ToArgb());
    }

    [Fact]
    public void OpacityHalvesAnImageAndLeavesItsTransparentPixels()
    {
        DXImageLibrary library = new(_manager, WriteLibrary((2, 1, 0, 0, [new Point(0, 0)])));
        library.TryGetImage(0, out DXImage image);
        image.TryGetTexture(out DXTexture texture);
        // The blue clear shows through wherever the 2x1 image is transparent.
        _manager.Graphics.Device.Clear(SlimDX.Direct3D9.ClearFlags.Target, Color.Blue, 0, 0);

        _manager.Graphics.Sprite.Begin(SlimDX.Direct3D9.SpriteFlags.AlphaBlend);
        _manager.Graphics.SetOpacity(0.5F);
        _manager.Graphics.Sprite.Transform = SlimDX.Matrix.Translation(10, 10, 0);
        _manager.Graphics.Sprite.Draw(texture, Color.White);
        // Calling SetOpacity with no argument before End restores the opacity for later draws.
        _manager.Graphics.SetOpacity();
        _manager.Graphics.Sprite.End();

        using Bitmap shot = _manager.Graphics.GetScreenShot();
        Color blended = shot.GetPixel(10, 10);
        // At half opacity the image pixel and the blue background each give about half, so red and
        // blue both land near 127 of 255.
        Assert.InRange(blended.R, 126, 129);
        Assert.InRange(blended.B, 126, 129);
        Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(11, 10).ToArgb());
    }

    [Fact]
    public void SoundVolumeScalesTheWaveSamples()
    {
        byte[] wave;
        using (MemoryStream stream = new())
        using (BinaryWriter writer = new(stream))
        {
            // A 44-byte PCM header, mono at 8000 Hz with 16-bit samples, followed by two samples;
            // the RIFF size of 40 covers WAVE (4), the fmt chunk (8+16) and the data chunk (8+4).
            writer.Write("RIFF".ToCharArray()); writer.Write(40); writer.Write("WAVE".ToCharArray());
            writer.Write("fmt ".ToCharArray()); writer.Write(16);
            writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
            writer.Write("data".ToCharArray()); writer.Write(4);
            writer.Write((short)1000); writer.Write((short)-2000);
            writer.Flush();
            wave = stream.ToArray();
        }

        byte[] half = DXLibrary.Sound.WaveVolume.Apply(wave, 50);

        // Samples start at byte 44; volume 50 halves them, 1000 to 500 and -2000 to -1000.
        Assert.Equal(500, BitConverter.ToInt16(half, 44));
        Assert.Equal(-1000, BitConverter.ToInt16(half, 46));
        // A 12-byte array that is not a whole wave gives null rather than output.
        Assert.Null(DXLibrary.Sound.WaveVolume.Apply([1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12], 50));
    }
}
