// Stands in for XNA 4.0's SpriteBatch and SpriteFont. Nothing is rendered: SpriteBatch needs a
// device, as XNA's does, then takes the calls and draws nothing; SpriteFont measures text in the
// default WinForms font.
namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
        }

        /// <summary>
        /// XNA throws InvalidOperationException for Begin twice without End, or for Draw or End
        /// without Begin; this stub keeps no such state and never throws.
        /// </summary>
        public void Begin()
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
        }
    }

    public class SpriteFont
    {
        public Vector2 MeasureString(string text)
        {
            var size = System.Windows.Forms.TextRenderer.MeasureText(text, System.Drawing.SystemFonts.DefaultFont);
            return new Vector2(size.Width, size.Height);
        }
    }
}
