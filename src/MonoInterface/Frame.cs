/*
 * A container that draws a background before its children. The background is either a nine-piece
 * border from the theme or, when the theme has none, a single back texture. Border pieces are 24
 * pixels wide and centred on the frame's edges, so half of each lies outside the final rectangle.
 * Each side can be switched off, and the middle area then extends to that edge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace MonoInterface
{
    public class Frame : Container
    {
        public bool TopBorder { get; set; }
        public bool LeftBorder { get; set; }
        public bool RightBorder { get; set; }
        public bool BottomBorder { get; set; }

        public override void Draw(SpriteBatch sb, float parentAlpha)
        {
            if (Visible)
            {
                if (CurrentTheme.NineFrameBorderTexture != null)
                {
                    // Inset of the edge and middle pieces from each side: half of the 24-pixel
                    // border piece, or 0 where that side is off.
                    int top = 12;
                    int bottom = 12;
                    int left = 12;
                    int right = 12;
                    if (!TopBorder)
                    {
                        top = 0;
                    }
                    if (!BottomBorder)
                    {
                        bottom = 0;
                    }
                    if (!LeftBorder)
                    {
                        left = 0;
                    }
                    if (!RightBorder)
                    {
                        right = 0;
                    }

                    // Pieces are indexed in rows: 0–2 top-left, top, top-right; 3–5 left, middle,
                    // right; 6–8 bottom-left, bottom, bottom-right. Example with FinalX 100,
                    // FinalW 200 and all borders on: the top-left corner spans 88–112, the top
                    // edge 112–288 and the top-right corner 288–312.
                    if (TopBorder && LeftBorder)
                        CurrentTheme.NineFrameBorderTexture[0].Draw(sb, FinalX - 12, FinalY - 12, 24, 24, parentAlpha: parentAlpha * Alpha);
                    if (TopBorder)
                        CurrentTheme.NineFrameBorderTexture[1].Draw(sb, FinalX + left, FinalY - 12, FinalW - left - right, 24, parentAlpha: parentAlpha * Alpha);
                    if (TopBorder && RightBorder)
                        CurrentTheme.NineFrameBorderTexture[2].Draw(sb, FinalX + FinalW - 12, FinalY - 12, 24, 24, parentAlpha: parentAlpha * Alpha);

                    if (LeftBorder)
                        CurrentTheme.NineFrameBorderTexture[3].Draw(sb, FinalX - 12, FinalY + top, 24, FinalH - bottom - top, parentAlpha: parentAlpha * Alpha);
                    // The middle piece is always drawn and fills the area between the enabled
                    // borders.
                    CurrentTheme.NineFrameBorderTexture[4].Draw(sb, FinalX + left, FinalY + top, FinalW - left - right, FinalH - bottom - top, parentAlpha: parentAlpha * Alpha);
                    if (RightBorder)
                        CurrentTheme.NineFrameBorderTexture[5].Draw(sb, FinalX + FinalW - 12, FinalY + top, 24, FinalH - bottom - top, parentAlpha: parentAlpha * Alpha);

                    if (BottomBorder && LeftBorder)
                        CurrentTheme.NineFrameBorderTexture[6].Draw(sb, FinalX - 12, FinalY + FinalH - 12, 24, 24, parentAlpha: parentAlpha * Alpha);
                    if (BottomBorder)
                        CurrentTheme.NineFrameBorderTexture[7].Draw(sb, FinalX + left, FinalY + FinalH - 12, FinalW - left - right, 24, parentAlpha: parentAlpha * Alpha);
                    if (BottomBorder && RightBorder)
                        CurrentTheme.NineFrameBorderTexture[8].Draw(sb, FinalX + FinalW - 12, FinalY + FinalH - 12, 24, 24, parentAlpha: parentAlpha * Alpha);
                } else
                {
                    (BackTexture ?? CurrentTheme.FrameBackTexture).Draw(sb, FinalX, FinalY, FinalW, FinalH, parentAlpha: parentAlpha * Alpha);
                }
                
                // Children are drawn after the background, so they appear over it.
                base.Draw(sb, parentAlpha);
            }
        }

        public Frame(int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base(x, y, w, h, horAlign, verAlign, visible)
        {
            TopBorder = true;
            LeftBorder = true;
            RightBorder = true;
            BottomBorder = true;
        }

        /// <summary>
        /// Used only when the theme provides no nine-piece border. When null, the theme's frame
        /// back texture is used instead.
        /// </summary>
        public Appearance? BackTexture { get; set; }
    }
}
