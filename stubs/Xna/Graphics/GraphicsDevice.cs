// Stands in for XNA 4.0's GraphicsDevice, PresentationParameters, Viewport, RenderTargetBinding
// and the graphics enums. Nothing is rendered: the device remembers which render targets are
// bound (none means the back buffer) and sizes its viewport to the first bound target.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat
    {
        Color
    }

    public enum DepthFormat
    {
        None,
        Depth16,
        Depth24,
        Depth24Stencil8
    }

    public enum RenderTargetUsage
    {
        DiscardContents,
        PreserveContents,
        PlatformContents
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipVertically = 2
    }

    public class PresentationParameters
    {
        public PresentationParameters()
        {
            BackBufferWidth = 800;
            BackBufferHeight = 480;
        }

        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public DepthFormat DepthStencilFormat { get; set; }
    }

    public struct Viewport
    {
        public Viewport(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct RenderTargetBinding
    {
        private readonly Texture renderTarget;

        public RenderTargetBinding(RenderTarget2D renderTarget)
        {
            this.renderTarget = renderTarget;
        }

        public Texture RenderTarget
        {
            get { return renderTarget; }
        }

        public static implicit operator RenderTargetBinding(RenderTarget2D renderTarget)
        {
            return new RenderTargetBinding(renderTarget);
        }
    }

    public class GraphicsDevice
    {
        private RenderTargetBinding[] renderTargets = new RenderTargetBinding[0];

        public GraphicsDevice(PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
        }

        public PresentationParameters PresentationParameters { get; private set; }

        /// <summary>The whole first bound render target, or the whole back buffer when none is bound.</summary>
        public Viewport Viewport
        {
            get
            {
                if (renderTargets.Length > 0)
                {
                    var target = (Texture2D)renderTargets[0].RenderTarget;
                    return new Viewport(0, 0, target.Width, target.Height);
                }
                return new Viewport(0, 0, PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight);
            }
        }

        /// <summary>Binds one target, or the back buffer for null.</summary>
        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            SetRenderTargets(renderTarget == null ? null : new RenderTargetBinding[] { renderTarget });
        }

        /// <summary>Binds the targets, or the back buffer for null or none.</summary>
        public void SetRenderTargets(params RenderTargetBinding[] renderTargets)
        {
            this.renderTargets = renderTargets == null ? new RenderTargetBinding[0] : (RenderTargetBinding[])renderTargets.Clone();
        }

        /// <summary>The bound targets; empty while the back buffer is bound.</summary>
        public RenderTargetBinding[] GetRenderTargets()
        {
            return (RenderTargetBinding[])renderTargets.Clone();
        }
    }
}
