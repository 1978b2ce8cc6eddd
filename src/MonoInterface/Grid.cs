/*
 * A container that positions each added child after the previous one. Children go either in rows
 * that wrap at the grid's width or in columns that wrap at its height. The child's own X and Y act
 * as the gap from the previous child, and the first child keeps its coordinates.
 */
using System.Linq;

namespace MonoInterface
{
    public class Grid : Container
    {
        public enum Orientations {LeftToRight, TopToBottom}
        public Orientations Orientation { get; set; }

        public override T AddChild<T>(T child)
        {
            if (Children.Count > 0)
            {

                int x = child.X;
                int y = child.Y;

                if (Orientation == Orientations.LeftToRight)
                {
                    // Example: grid W 300, last child Right 210, new child X 10 and W 100. Then x
                    // = 220, and 220 + 100 = 320 exceeds 300, so the child wraps to x 10 below the
                    // last child. The wrap uses the last child's Bottom, not the tallest in its
                    // row.
                    x = Children.Last().Right + child.X;
                    y = Children.Last().Y;
                    if (x + child.W > W)
                    {
                        x = child.X;
                        y = Children.Last().Bottom + child.Y;
                    }
                } else if (Orientation == Orientations.TopToBottom)
                {
                    x = Children.Last().X;
                    y = Children.Last().Bottom + child.Y;
                    if (y + child.H > H)
                    {
                        x = Children.Last().Right + child.X;
                        y = child.Y;
                    }
                }

                child.X = x;
                child.Y = y;
            }

            return base.AddChild(child);
        }

        public Grid(Orientations orientation, int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base(x, y, w, h, horAlign, verAlign, visible)
        {
            Orientation = orientation;
        }
    }
}
