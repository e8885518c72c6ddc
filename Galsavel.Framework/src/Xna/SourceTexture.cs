/*
 * Represents a rectangular region of a texture that can be nested inside another region, with all
 * regions sharing one Texture2D. A root holds the Texture2D directly; a child holds its parent
 * SourceTexture plus an offset rectangle. GetSource walks up the chain, adding each level's
 * offset, to turn a rectangle relative to this region into texture coordinates. Source, the Draw
 * overloads and GetData all use that result. Dispose also walks to the root, so disposing any
 * region disposes the shared texture for all of them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galsavel.Framework.Xna
{
    public class SourceTexture
    {
        public SourceTexture(GraphicsDevice graphicsDevice, int width, int height)
        {
            parent = new Texture2D(graphicsDevice, width, height);
            isRoot = true;
            source = new Rectangle(0, 0, width, height);
        }

        public SourceTexture(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
        {
            parent = new Texture2D(graphicsDevice, width, height, mipMap, format);
            isRoot = true;
            source = new Rectangle(0, 0, width, height);
        }

        public SourceTexture(SourceTexture texture)
            : this(texture, Rectangle.Empty) { }

        /// <summary>
        /// An empty source selects the parent's whole area. The position in source is relative to
        /// the parent region, not to the texture.
        /// </summary>
        public SourceTexture(SourceTexture texture, Rectangle source)
        {
            isRoot = false;
            parent = texture;
            if (source.IsEmpty)
                this.source = new Rectangle(0, 0, texture.Width, texture.Height);
            else
                this.source = source;
        }

        public SourceTexture(Texture2D texture)
            : this(texture, Rectangle.Empty) { }

        /// <summary>
        /// Wraps an existing texture as a root; source is an offset within that texture.
        /// </summary>
        public SourceTexture(Texture2D texture, Rectangle source)
        {
            isRoot = true;
            parent = texture;
            if (source.IsEmpty)
                this.source = new Rectangle(0, 0, texture.Width, texture.Height);
            else
                this.source = source;
        }

        private Rectangle source;
        private object parent;

        /// <summary>
        /// Adds this level's offset and passes the rectangle up until it reaches the root. For
        /// example, with a root at (0,0), a child at (64,32) and a grandchild at (8,8),
        /// grandchild.GetSource((0,0,16,16)) becomes (8,8), then (72,40), and returns
        /// (72,40,16,16). Width and height are never clipped to the region.
        /// </summary>
        public Rectangle GetSource(Rectangle rect)
        {
            if (isRoot)
                return new Rectangle(rect.X + source.X, rect.Y + source.Y, rect.Width, rect.Height);
            return (parent as SourceTexture).GetSource(new Rectangle(rect.X + source.X, rect.Y + source.Y, rect.Width, rect.Height));
        }

        /// <summary>
        /// The whole region, in texture coordinates.
        /// </summary>
        public Rectangle GetSource()
        {
            return GetSource(new Rectangle(0, 0, source.Width, source.Height));
        }

        public void Draw(SpriteBatch batch, float x, float y)
        {
            Draw(batch, new Vector2(x, y));
        }

        public void Draw(SpriteBatch batch, float x, float y, Color color)
        {
            Draw(batch, new Vector2(x, y), color);
        }

        public void Draw(SpriteBatch batch, float x, float y, Rectangle? srcRect, Color color)
        {
            Draw(batch, new Vector2(x, y), srcRect, color);
        }

        public void Draw(SpriteBatch batch, Rectangle destRect)
        {
            batch.Draw(Texture, destRect, Source, Color.White);
        }

        public void Draw(SpriteBatch batch, Vector2 dest)
        {
            batch.Draw(Texture, dest, Source, Color.White);
        }

        public void Draw(SpriteBatch batch, Rectangle destRect, Color color)
        {
            batch.Draw(Texture, destRect, Source, color);
        }

        /// <summary>
        /// A null srcRect draws the whole region.
        /// </summary>
        public void Draw(SpriteBatch batch, Rectangle destRect, Rectangle? srcRect, Color color)
        {
            srcRect = srcRect.HasValue ? GetSource(srcRect.Value) : Source; // relative to this sub-texture
            batch.Draw(Texture, destRect, srcRect, color);
        }

        public void Draw(SpriteBatch batch, Rectangle destRect, Rectangle? srcRect, Color color, float rotation, Vector2 origin, SpriteEffects effects, float depth)
        {
            srcRect = srcRect.HasValue ? GetSource(srcRect.Value) : Source; // relative to this sub-texture
            batch.Draw(Texture, destRect, srcRect, color, rotation, origin, effects, depth);
        }

        public void Draw(SpriteBatch batch, Vector2 dest, Color color)
        {
            batch.Draw(Texture, dest, Source, color);
        }

        public void Draw(SpriteBatch batch, Vector2 dest, Rectangle? srcRect, Color color)
        {
            srcRect = srcRect.HasValue ? GetSource(srcRect.Value) : Source; // relative to this sub-texture
            batch.Draw(Texture, dest, srcRect, color);
        }

        public void Draw(SpriteBatch batch, Vector2 dest, Rectangle? srcRect, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth)
        {
            srcRect = srcRect.HasValue ? GetSource(srcRect.Value) : Source; // relative to this sub-texture
            batch.Draw(Texture, dest, srcRect, color, rotation, origin, scale, effects, depth);
        }

        public void Draw(SpriteBatch batch, Vector2 dest, Rectangle? srcRect, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth)
        {
            srcRect = srcRect.HasValue ? GetSource(srcRect.Value) : Source; // relative to this sub-texture
            batch.Draw(Texture, dest, srcRect, color, rotation, origin, scale, effects, depth);
        }

        /// <summary>
        /// rect is relative to this region, and null means the whole region. Only the position of
        /// Source is added, since Source is already in texture coordinates; data is read from mip
        /// level 0.
        /// </summary>
        public void GetData<T>(Rectangle? rect, T[] data, int startIndex, int elementCount)
            where T : struct
        {
            var subRect = Source;
            rect = rect ?? new Rectangle(0, 0, Width, Height);

            var src = rect.Value;
            src.X += subRect.X;
            src.Y += subRect.Y;

            Texture.GetData(0, src, data, startIndex, elementCount);
        }

        /// <summary>
        /// A child passes the call to its parent, so disposing any region in a chain disposes the
        /// root texture and leaves every region that shares it disposed.
        /// </summary>
        public void Dispose()
        {
            if (isRoot)
            {
                var texture = (Texture2D)parent;
                if (texture != null && !texture.IsDisposed)
                    texture.Dispose();

                texture = null;
            }
            else
                (parent as SourceTexture).Dispose();
        }

        public override string ToString()
        {
            string s = this.GetType().Name;
            if (!string.IsNullOrEmpty(Name))
                s += ":" + Name;
            s += " " + source;
            // Only roots name the type of their parent, which is the Texture2D.
            if (isRoot) s += " (Parent: " + parent.GetType().Name + ")";
            return s;
        }

        private bool isRoot;

        /// <summary>
        /// True when the shared root texture is missing or disposed, so every region over one
        /// texture reports the same value.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                var texture = Texture;
                if (texture == null || texture.IsDisposed)
                    return true;
                return false;
            }
        }

        public Rectangle Source
        {
            get
            {
                return GetSource();
            }
        }

        /// <summary>
        /// Follows the parents up to the root's Texture2D.
        /// </summary>
        public Texture2D Texture
        {
            get
            {
                if (isRoot)
                    return (Texture2D)parent;
                return (parent as SourceTexture).Texture;
            }
        }

        /// <summary>
        /// Size of this region, not of the whole texture.
        /// </summary>
        public int Width
        {
            get
            {
                return source.Width;
            }
        }

        public int Height
        {
            get
            {
                return source.Height;
            }
        }

        public Vector2 Size
        {
            get
            {
                return new Vector2(source.Width, source.Height);
            }
        }

        public string Name { get; set; }
    }
}
