using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoInterface;

namespace DarkKingdomCore
{
    /// <summary>
    /// MyGame.Update moves particles: x and y by dx and dy, dy by ay, alpha a down by ast, and
    /// removes them when ltime reaches 0; an ltime of -1 lasts forever.
    /// </summary>
    public abstract class Particle
    {
        public float x, y, dx, dy, ay;
        public float a = 1;
        public float ast;
        public int ltime;

        protected Particle(float x, float y, float dx, float dy, float ay, int ltime)
        {
            this.x = x;
            this.y = y;
            this.dx = dx;
            this.dy = dy;
            this.ay = ay;
            this.ltime = ltime;
        }

        public abstract void XNADraw(SpriteBatch sb);
    }

    public class ImageParticle : Particle
    {
        public Appearance app;
        public bool flip;

        public ImageParticle(Appearance app, float x, float y, float dx, float dy, int ltime, bool flip = false) : base(x, y, dx, dy, 0, ltime)
        {
            this.app = app;
            this.flip = flip;
        }

        public override void XNADraw(SpriteBatch sb) => app.Draw(sb, x, y, flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, a);
    }

    /// <summary>
    /// Text that fades out over its lifetime.
    /// </summary>
    public class TextParticle : Particle
    {
        public SpriteFont font;
        public Color clr;
        public string text;

        public TextParticle(SpriteFont font, Color clr, float x, float y, float dx, float dy, float ay, int ltime, string text) : base(x, y, dx, dy, ay, ltime)
        {
            this.font = font;
            this.clr = clr;
            this.text = text;
            ast = 1f / ltime;
        }

        public override void XNADraw(SpriteBatch sb) => sb.DrawString(font, text, new Vector2(x, y), clr * a);
    }
}
