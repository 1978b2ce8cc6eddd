/*
 * Describes a sprite sheet of equal-size frames, loadable from JSON, and draws one frame chosen by
 * index either at a point or scaled into a rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MonoInterface
{
	public class Sprite
	{
		public Texture2D Texture { get; set; }

		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("Animations")]
		public Dictionary<string, (int start, int end)> Ranges { get; set; } = new();

		[JsonPropertyName("Width")]
		public int W { get; set; }
		[JsonPropertyName("Height")]
		public int H { get; set; }

		public void Draw(int ind, float x, float y, SpriteBatch sb,
			SpriteEffects effect = SpriteEffects.None, float alpha = 1)
		{
			// Full opacity keeps Color.White; otherwise a white tint premultiplied by the alpha, as
			// SpriteBatch's default blending expects.
			Color color = alpha == 1 ? Color.White : Color.White * alpha;
			sb.Draw(Texture, new Vector2(x, y), RectFromIndex(ind), color, 0, Vector2.Zero, 1, effect, 0);
		}

		public void Draw(int ind, int x, int y, int w, int h, SpriteBatch sb,
			SpriteEffects effect = SpriteEffects.None, float alpha = 1)
		{
			Color color = alpha == 1 ? Color.White : Color.White * alpha;
			sb.Draw(Texture, new Rectangle(x, y, w, h), RectFromIndex(ind), color, 0, Vector2.Zero, effect, 0);
		}

		public Rectangle RectFromIndex(int ind)
		{
			// Frames run left to right, then top to bottom; e.g. a 128-pixel-wide texture with W =
			// 32 gives 4 columns, so index 5 is column 1, row 1, at (32, H).
			var wc = Texture.Width / W;

			return new Rectangle((ind % wc) * W, ind / wc * H, W, H);
		}
	}
}
