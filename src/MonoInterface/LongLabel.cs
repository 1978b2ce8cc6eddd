/*
 * Wraps text into lines no wider than W by building one Label child per line during Recalc. The
 * children are thrown away and rebuilt each time, then themed and laid out through the Container
 * base.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoInterface
{
    public class LongLabel : Container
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

        public override void Recalc()
        {
            // The font size is not scaled here. Child labels pick their own scaled font when they
            // recalculate.
            FinalFont = CurrentTheme.GetFont(_size);
            Children.Clear();
            string text = CurrentLocalization != null? CurrentLocalization.GetString(_text) : _text;
            string[] words = text.Split(' ');

            string currentString = "";

            int lineHeight = (int)FinalFont.MeasureString(text).Y;
            int y = 0;

            for(int i = 0; i < words.Length; i++)
            {
                // Greedy word wrap: a word that would push the line past W starts a new line. The
                // first word is the exception and always goes on line one, even if it is too wide.
                // With W 0, each word gets its own line.
                if (FinalFont.MeasureString(currentString + " " + words[i]).X > W && i > 0)
                {
                    // Lines are stacked at multiples of the full text's measured height. Vertical
                    // alignment 0 keeps each line at its y offset, while the horizontal alignment
                    // follows this label's.
                    AddChild(new Label(currentString, Size, TextColor, 0, y * lineHeight, horAlign: Alignment.X, 0f, true));
                    y++;
                    currentString = words[i] + " ";
                } else
                {
                    currentString += words[i] + " ";
                }
            }

            AddChild(new Label(currentString.Trim(), Size, TextColor, 0, y * lineHeight, horAlign: Alignment.X, 0f, true));
            y++;
            // The height is known only at this point, so the base Recalc below must come after it
            // to place this container correctly.
            H = y * lineHeight;
            
            // Passes the theme to the new child labels and flags them. The base Recalc then lays
            // out this container and the labels.
            base.ApplyTheme(CurrentTheme);
            base.Recalc();
        }

        public Color? TextColor { get; set; }

        public SpriteFont FinalFont { get; private set; }

        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                IsNeedRecalc = true;
            }
        }


        public LongLabel(string text, int size, Color? clr = default, int x = 0, int y = 0, int w = 0, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base (x, y, w, 0, horAlign, verAlign, visible)
        {
            _size = size;
            _text = text;
            TextColor = clr;
        }

        /// <summary>
        /// Re-setting Size and Text only raises IsNeedRecalc. The children receive the theme when
        /// Recalc rebuilds them.
        /// </summary>
        public override void ApplyTheme(Theme currentTheme)
        {
            CurrentTheme = currentTheme;
            Size = _size;
            Text = _text;
        }
    }
}
