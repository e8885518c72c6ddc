using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galsavel.Framework.Xna
{
	public static class SpriteBatchExtensions
	{
		public static void Draw(this SpriteBatch batch, SourceTexture texture, Microsoft.Xna.Framework.Rectangle destinationRectangle, Color color)
		{
			texture.Draw( batch, destinationRectangle, color );
		}
		public static void Draw(this SpriteBatch batch, SourceTexture texture, Vector2 position, Color color)
		{
			texture.Draw( batch, position, color );
		}
		public static void Draw(this SpriteBatch batch, SourceTexture texture, Microsoft.Xna.Framework.Rectangle destinationRectangle, Microsoft.Xna.Framework.Rectangle? sourceRectangle, Color color)
		{
			texture.Draw( batch, destinationRectangle, sourceRectangle, color );
		}
		/// <summary>
		/// Draws the texture with center at the given position
		/// </summary>
		/// <param name="position"></param>
		/// <param name="sourceRectangle"></param>
		/// <param name="color"></param>
		public static void Draw( this SpriteBatch batch, SourceTexture texture, Vector2 position, Microsoft.Xna.Framework.Rectangle? sourceRectangle, Color color)
		{
			texture.Draw( batch, position, sourceRectangle, color );
		}
		/// <summary>
		/// Draws the texture with the given destination rectangle and origin
		/// </summary>
		/// <param name="destinationRectangle"></param>
		/// <param name="sourceRectangle"></param>
		/// <param name="color"></param>
		/// <param name="rotation"></param>
		/// <param name="origin"></param>
		/// <param name="effects"></param>
		/// <param name="layerDepth"></param>
		public static void Draw( this SpriteBatch batch, SourceTexture texture, Microsoft.Xna.Framework.Rectangle destinationRectangle, Microsoft.Xna.Framework.Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
		{
			texture.Draw( batch, destinationRectangle, sourceRectangle, color, rotation, origin, effects, layerDepth );
		}
		/// <summary>
		/// Draws the texture with center at the given position
		/// </summary>
		/// <param name="position"></param>
		/// <param name="sourceRectangle"></param>
		/// <param name="color"></param>
		/// <param name="rotation"></param>
		/// <param name="origin"></param>
		/// <param name="scale"></param>
		/// <param name="effects"></param>
		/// <param name="layerDepth"></param>
		public static void Draw( this SpriteBatch batch, SourceTexture texture, Vector2 position, Microsoft.Xna.Framework.Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			texture.Draw( batch, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth );
		}
	}
}
