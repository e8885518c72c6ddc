/*
 * Checks the Galsavel XNA helpers on a small graphics device. It covers SourceTexture regions
 * nested in a root texture, default render targets kept on the device, the FPS component's timing
 * settings, and Vector2I and Vector2D math.
 */
using System;
using System.Globalization;
using System.Threading;
using Galsavel.Framework.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.Galsavel
{
    public class XnaTests
    {
        private static GraphicsDevice Device()
        {
            // An 8×6 back buffer lets the render-target test check that the viewport falls back to
            // width 8.
            return new GraphicsDevice(new PresentationParameters { BackBufferWidth = 8, BackBufferHeight = 6 });
        }

        [Fact]
        public void SubTexturesMapOntoTheRootTextureAndReadTheirOwnPixels()
        {
            var root = new SourceTexture(Device(), 8, 8);
            var pixels = new Color[64];
            // Each pixel holds its column in red and its row in green, so read data shows which
            // coordinates it came from.
            for (int i = 0; i < 64; i++) pixels[i] = new Color(i % 8, i / 8, 0);
            root.Texture.SetData(pixels);
            var sub = new SourceTexture(root, new Rectangle(2, 2, 4, 4));
            var subSub = new SourceTexture(sub, new Rectangle(1, 1, 2, 2));

            // Sub-regions are relative to their parent: (2,2) plus (1,1) gives root (3,3).
            Assert.Equal(new Rectangle(3, 3, 2, 2), subSub.Source);
            // GetSource maps a rectangle relative to the sub-texture the same way: (1,0) becomes
            // root (4,3).
            Assert.Equal(new Rectangle(4, 3, 1, 2), subSub.GetSource(new Rectangle(1, 0, 1, 2)));
            Assert.Same(root.Texture, subSub.Texture);
            Assert.Equal(new Vector2(2, 2), subSub.Size);

            var data = new Color[4];
            // A null rectangle reads the whole 2×2 region row by row, giving root pixels (3,3),
            // (4,3), (3,4) and (4,4).
            subSub.GetData(null, data, 0, 4);
            Assert.Equal(new[] { new Color(3, 3, 0), new Color(4, 3, 0), new Color(3, 4, 0), new Color(4, 4, 0) }, data);
            // Region (1,1) of subSub is root (4,4), written at index 3.
            subSub.GetData(new Rectangle(1, 1, 1, 1), data, 3, 1);
            Assert.Equal(new Color(4, 4, 0), data[3]);

            var batch = new SpriteBatch(root.Texture.GraphicsDevice);
            batch.Begin();
            // Draw is called with a SourceTexture in both overloads; nothing is asserted about the
            // result.
            batch.Draw(subSub, new Vector2(1, 1), Color.White);
            batch.Draw(subSub, new Rectangle(0, 0, 4, 4), null, Color.White, 0f, new Vector2(), SpriteEffects.None, 0f);
            batch.End();

            subSub.Dispose();
            // Disposing the innermost sub-texture disposes the shared root.
            Assert.True(root.IsDisposed);
        }

        [Fact]
        public void DefaultTargetIsRestoredAfterOtherTargetsAndNullMeansTheBackBuffer()
        {
            GraphicsDevice device = Device();
            var a = new RenderTarget2D(device, 4, 2, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            var b = new RenderTarget2D(device, 3, 3, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);

            device.SetDefaultTarget(a);
            device.SetRenderTarget(b);
            Assert.Equal(3, device.Viewport.Width);
            // Restoring makes a the single target again, and its 2-pixel height sets the viewport.
            device.RestoreDefaultTarget();
            Assert.Same(a, Assert.Single(device.GetRenderTargets()).RenderTarget);
            Assert.Equal(2, device.Viewport.Height);

            // Setting a default also applies it at once, and two targets can form it.
            device.SetDefaultTarget(b, a);
            Assert.Equal(2, device.GetRenderTargets().Length);
            // Null clears the targets, and the viewport returns to the 8-wide back buffer.
            device.SetDefaultTarget((RenderTarget2D)null);
            Assert.Empty(device.GetRenderTargets());
            Assert.Equal(8, device.Viewport.Width);
        }

        [Fact]
        public void FpsComponentAppliesItsTimingSettingsAndDraws()
        {
            var game = new GameManager(64, 48);
            var graphics = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
            // FPS is built before the device exists, as a game constructor would do it.
            var fps = new FPS(game, false, false, TimeSpan.FromMilliseconds(20), new SpriteFont()); // in the game's constructor
            graphics.CreateDevice();

            // After CreateDevice, the two false arguments and the 20 ms time show as vertical sync
            // off, variable time step and a 20 ms target.
            Assert.False(graphics.SynchronizeWithVerticalRetrace);
            Assert.False(game.IsFixedTimeStep);
            Assert.Equal(TimeSpan.FromMilliseconds(20), game.TargetElapsedTime);
            fps.Initialize();
            fps.Update(new GameTime());
            fps.Draw(new GameTime());
            // An FPS built with only the game leaves that 20 ms target in place.
            Assert.Equal(20, new FPS(game).Game.TargetElapsedTime.TotalMilliseconds);
        }

        [Fact]
        public void VectorMath()
        {
            var a = new Vector2I(3, 4);
            var b = new Vector2I(1, -2);
            Assert.Equal(new Vector2I(4, 2), a + b);
            Assert.Equal(new Vector2I(2, 6), a - b);
            Assert.Equal(new Vector2I(-3, -4), -a);
            // Building from a Vector2 drops the fractions: 3.7 and 4.2 become 3 and 4.
            Assert.True(a == new Vector2I(new Vector2(3.7f, 4.2f)) && a != b);
            Assert.Equal(new Point(3, 4), (Point)a);
            Assert.Equal(new System.Drawing.Point(1, -2), (System.Drawing.Point)b);

            Vector2D d = a;
            Assert.Equal(5, d.Length());
            Vector2D n = Vector2D.Normalize(d);
            Assert.Equal(0.6, n.X, 12);
            Assert.Equal(0.8, n.Y, 12);
            Assert.Equal(5, Vector2D.Distance(Vector2D.Zero, d));
            // Halfway between (1,-2) and (3,4) is (2,1).
            Assert.Equal(new Vector2D(2, 1), Vector2D.Lerp(b, a, 0.5));
            // Clamping (3,4) to the box from (0,0) to (10,0) gives (3,0).
            Assert.Equal(new Vector2D(3, 0), Vector2D.Clamp(d, Vector2D.Zero, new Vector2D(10, 0)));
            Assert.Equal(new Vector2D(6, 8), d * 2);
            Assert.Equal(new Vector2D(1.5, 2), d / 2);
            // (3,4)·(1,-2) = 3 - 8 = -5.
            Assert.Equal(-5, Vector2D.Dot(d, b));
            // At amount 0, CatmullRom returns its second point.
            Assert.Equal(d, Vector2D.CatmullRom(Vector2D.Zero, d, Vector2D.One, Vector2D.UnitX, 0));
            // The cast truncates: 3.9 and 4.1 become 3 and 4.
            Assert.Equal(new Vector2I(3, 4), (Vector2I)new Vector2D(3.9, 4.1));
            Assert.Equal(new Vector2(3, 4), (Vector2)d);

            var old = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the decimal point in ToString; the old culture is
            // restored so other code keeps its own.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("{X:3 Y:4}", a.ToString());
                Assert.Equal("{X:1.5 Y:-2}", new Vector2D(1.5, -2).ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }
    }
}
