/*
 * A horizontal progress bar: the theme's back texture fills the final rectangle, and the front
 * texture covers the fraction CurrentValue / MaxValue of its width. Both draw at full opacity
 * regardless of parentAlpha.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;

namespace MonoInterface
{
    public class Progress : Block
    {
        public double CurrentValue { get; set; }
        public double MaxValue { get; set; }
        public double Step { get; set; }

        public override void Draw(SpriteBatch sb, float parentAlpha)
        {
            if (Visible)
            {
                CurrentTheme.ProgressBackTexture.Draw(sb, FinalX, FinalY, FinalW, FinalH, parentAlpha: 1f);
                // Example: FinalW 200, CurrentValue 30 and MaxValue 120 give a front width of 50.
                // A MaxValue of 0 or less draws only the background.
                if (MaxValue > 0)
                    CurrentTheme.ProgressFrontTexture.Draw(sb, FinalX, FinalY, (int)(FinalW * (CurrentValue / MaxValue)), FinalH, parentAlpha: 1f);
            }
        }

        /// <summary>
        /// Alignment is not set, so it stays at zero and the bar sits at the parent's top-left plus
        /// X and Y.
        /// </summary>
        public Progress(double curValue, double maxValue, int x, int y, int w, int h, double step = 0, bool visible = true)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
            MaxValue = maxValue;
            CurrentValue = curValue;
            Step = step;
            Visible = visible;
        }

        public override void ApplyTheme(Theme currentTheme)
        {
            CurrentTheme = currentTheme;
        }
    }
}
