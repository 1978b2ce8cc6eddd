/*
 * Collects the textures, colors and fonts that widgets take their look from, plus helpers that
 * build one-pixel textures. GetFont picks fonts by size from a list it expects in ascending order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Color = Microsoft.Xna.Framework.Color;

namespace MonoInterface.Themes
{
	public class Theme
	{
		public Appearance FrameBackTexture { get; set; }

		//button
		public Appearance ButtonBackTexture { get; set; }
		public Appearance ButtonFrontTexture { get; set; }
		public Appearance ButtonPressedTexture { get; set; }
		public Appearance ButtonDisabledTexture { get; set; }
		public Appearance ButtonSelectedTexture { get; set; }

		public Color FontColor { get; set; }

		//progress bar
		public Appearance ProgressBackTexture { get; set; }
		public Appearance ProgressFrontTexture { get; set; }

		//switcher
		public Appearance SwitcherButtonLeftTexture { get; set; }
		public Appearance SwitcherButtonRightTexture { get; set; }
		public int SwitcherMainFontSize { get; set; }
		public Color SwitcherMainColor { get; set; }
		public int SwitcherDescriptionFontSize { get; set; }
		public Color SwitcherDescriptionColor { get; set; }


		public Appearance[] NineFrameBorderTexture { get; set; }
		public Appearance[] NineSliceButtonBackTexture { get; set; }

		public List<(int size, SpriteFont font)> Fonts { get; set; }
		public Appearance EmptyTexture { get; set; }

		public Theme()
		{
			Fonts = new();
		}

		public SpriteFont GetFont(int size)
		{
			// Returns the first font at least as large as requested, so the list must be ordered
			// by ascending size; with sizes 12, 16, 24, a request for 14 gives 16.
			for (int i = 0; i < Fonts.Count; i++)
			{
				if (Fonts[i].size >= size)
				{
					return Fonts[i].font;
				}
			}

			// A request larger than every entry falls back to the last, largest font; an empty
			// list makes this index -1 and throws.
			return Fonts[Fonts.Count - 1].font;
		}

		public static Texture2D SolidColorTexture(GraphicsDevice gd, int r, int g, int b, int a = 255)
		{
			// A 1-by-1 texture whose single pixel has the given color.
			Texture2D solid = new(gd, 1, 1);
			solid.SetData(new[] { new Color(r, g, b, a) }, 0, 1);
			return solid;
		}

		public static Appearance GetEmptyApp(GraphicsDevice gd)
		{
			// Frame 0 of a 1-by-1 sprite whose pixel data is never set here.
			return new Appearance(new Sprite()
			{
				Texture = new(gd, 1, 1),
				H = 1,
				W = 1
			}, 0);
		}
	}
}
