/*
 * Draws one appearance stretched over the block's final rectangle. A width or height of 0 in the
 * constructor takes that dimension from the appearance's sprite. Changing the theme stores it but
 * does not flag a recalculation, since Draw does not use the theme.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoInterface
{
    public class Picture : Block
    {
        public Appearance spriteRef { get; set; }

        public override void Draw(SpriteBatch sb, float parentAlpha)
        {
            if (Visible)
            {
                spriteRef.Draw(sb, FinalX, FinalY, FinalW, FinalH, parentAlpha: parentAlpha * Alpha);
            }
        }

        public Picture(Appearance spriteRef, int x = 0, int y = 0, int w = 0, int h = 0, float horAlign = 0.5f, float verAlign = 0.5f,  bool visible = true)
        {
            this.spriteRef = spriteRef;
            X = x;
            Y = y;
            Alpha = 1f;
            if (w == 0)
            {
                W = spriteRef.sprite.W;
            } else
            {
                W = w;
            }
            if (h == 0)
            {
                H = spriteRef.sprite.H;
            } else
            {
                H = h;
            }
            Alignment = new Vector2(horAlign, verAlign);
            
            Visible = visible;
        }

        public override void ApplyTheme(Theme currentTheme)
        {
            CurrentTheme = currentTheme;
        }
    }
}
