/*
 * A single line of text sized to its content. Recalc picks a font for the size scaled by the
 * parent's vertical children scale, measures the localized text and places it with the usual
 * alignment formula. Draw does nothing until that has run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Text;

namespace MonoInterface
{
    public class Label : Block
    {
        private string _text;
        private int _size;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                IsNeedRecalc = true;
            }
        }

        public int Size 
        {
            get { return _size; }
            set
            {
                _size = value;
                IsNeedRecalc = true;
            }
        }

        public Color? TextColor { get; set; }

        public SpriteFont FinalFont { get; private set; }

        public override void Recalc()
        {
            // W and H are overwritten with the measured size. Values passed in are therefore
            // ignored, and no further scaling is applied to them.
            FinalFont = CurrentTheme.GetFont((int)(Size * Parent.FinalChildrenScaleY));
            Vector2 measuredText = FinalFont.MeasureString(CurrentLocalization == null ? Text : CurrentLocalization.GetString(Text));
            _finalW = W = (int)measuredText.X;
            _finalH = H = (int)measuredText.Y;
            _finalX = Parent.FinalX + (int)(Parent.FinalChildrenScaleX * X + (Parent.FinalW - _finalW) * Alignment.X);
            _finalY = Parent.FinalY + (int)(Parent.FinalChildrenScaleY * Y + (Parent.FinalH - _finalH) * Alignment.Y);
            IsNeedRecalc = false;
        }

        public override void Draw(SpriteBatch sb, float parentAlpha)
        {
            // The IsNeedRecalc check keeps Draw from using FinalFont before Recalc has set it, and
            // from showing text that changed since it was last measured.
            if (Visible && !IsNeedRecalc)
            {
                string text = CurrentLocalization?.GetString(Text) ?? Text;

                foreach (var ch in text)
                {
                    if (!FinalFont.Characters.Contains(ch))
                    {
                        System.Console.WriteLine(text);
                    }
                }
                // Multiplying the colour by the combined alpha fades the text along with its
                // parent chain. A null TextColor falls back to the theme's font colour.
                sb.DrawString(FinalFont, text, new Vector2(FinalX, FinalY), (TextColor ?? CurrentTheme.FontColor) * (parentAlpha * Alpha));
            }
        }

        public Label(string text, int size, Color? clr = default, int x = 0, int y = 0, float horAlign = 0.5f, float verAlign = 0.5f,  bool visible = true)
        {
            X = x;
            Y = y;
            W = 0;
            H = 0;
            Alpha = 1f;
            Alignment = new Vector2(horAlign, verAlign);
            // Setting Size and Text through their properties flags the label, so it is measured on
            // the first CheckForRecalc.
            Size = size;
            Text = text;
            TextColor = clr;
            Visible = visible;
        }
    }
}
