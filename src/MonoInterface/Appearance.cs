/*
 * Pairs a sprite sheet with one frame index and draws that frame either at a point at natural size
 * or stretched into a rectangle, passing flip and opacity on to the sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoInterface
{
	public struct Appearance
	{
		public Sprite sprite;
		public int img;

		public Appearance(Sprite sprite, int img)
		{
			this.sprite = sprite;
			this.img = img;
		}
		public void Draw(SpriteBatch sb, float x, float y, SpriteEffects effect = SpriteEffects.None, float alpha = 1)
		{
			sprite.Draw(img, x, y, sb, effect, alpha);
		}
		public void Draw(SpriteBatch sb, int x, int y, int w, int h, SpriteEffects effect = SpriteEffects.None, float parentAlpha = 1)
		{
			sprite.Draw(img, x, y, w, h, sb, effect, parentAlpha);
		}
	}
}
