/*
 * A block that owns child blocks and passes drawing, layout, theme, localization and hit testing
 * down the tree. AddChild links each child back through Parent, which the child's size and Recalc
 * depend on. Recalc computes this container's rectangle and FinalChildrenScale first and then each
 * child's, because children read both. GetContainerByPoint and GetButtonByHotKey let input code
 * find the innermost container under a point or a visible button bound to a key. Click, Focus and
 * TapAndHold are empty hooks for subclasses.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MonoInterface
{
    public class Container : Block
    {
        /// <summary>
        /// Product of ChildrenScale down the parent chain. Children apply it in Recalc to their X,
        /// Y, W and H.
        /// </summary>
        protected float _finalChildrenScaleX;
        protected float _finalChildrenScaleY;
        
        public float ChildrenScaleX { get; set; }
        public float ChildrenScaleY { get; set; }

        public float FinalChildrenScaleX
        {
            get { return _finalChildrenScaleX; }
        }
        public float FinalChildrenScaleY
        {
            get { return _finalChildrenScaleY; }
        }
        public List<Block> Children { get; }

        public virtual T AddChild<T>(T child) where T : Block
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        public override void Draw(SpriteBatch sb, float parentAlpha)
        {
            if (Visible)
            {
                // The container draws nothing itself. Children are drawn in list order, so later
                // ones appear on top, and each receives the alpha multiplied by this container's.
                foreach (var child in Children)
                {
                    child.Draw(sb, parentAlpha * Alpha);
                }
            }
        }

        public Container(int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
            ChildrenScaleX = 1;
            ChildrenScaleY = 1;
            Alpha = 1f;
            Alignment = new Vector2(horAlign, verAlign);
            Visible = visible;
            Children = new List<Block>();
        }

        public virtual void Click(int x, int y, bool isTouch)
        {

        }

        public virtual void Focus()
        {

        }

        public virtual void TapAndHold()
        {

        }

        public override void CheckForRecalc()
        {
            // A flagged container recalculates its whole subtree. Otherwise the call descends to
            // find flagged children.
            if (IsNeedRecalc)
            {
                Recalc();
            } else
            {
                foreach(Block child in Children)
                {
                    child.CheckForRecalc();
                }
            }
        }

        public override void Recalc()
        {
            base.Recalc();
            // Scales compound: a parent at 2 and this container at 0.5 give children a final scale
            // of 1.
            _finalChildrenScaleX = ChildrenScaleX * Parent.FinalChildrenScaleX;
            _finalChildrenScaleY = ChildrenScaleY * Parent.FinalChildrenScaleY;

            foreach (Block child in Children)
            {
                child.Recalc();
            }
        }

        public Container GetContainerByPoint(int x, int y, out int finalX, out int finalY)
        {
            // Bounds are inclusive on both edges. Among overlapping child containers, the last in
            // the list wins, which matches draw order. The out values are the point relative to
            // the returned container's final origin. Non-container children are never returned.
            if (Visible && FinalX <= x && x <= FinalX + FinalW && FinalY <= y && y <= FinalY + FinalH)
            {
                finalX = x - FinalX;
                finalY = y - FinalY;
                Container container = null;
                foreach (var child in Children)
                {
                    if (child is Container)
                    {
                        Container cnt = ((Container)child).GetContainerByPoint(x, y, out int newx, out int newy);
                        if (cnt != null)
                        {
                            finalX = newx;
                            finalY = newy;
                            container = cnt;
                        }
                    }
                }
                return container ?? this;
            } else
            {
                finalX = 0;
                finalY = 0;
                return null;
            }
        }

        public Button GetButtonByHotKey(Keys key)
        {
            Button result = null;
            foreach (var child in Children)
            {
                if (child.Visible)
                {
                    if (child is Button && ((Button)child).HotKey == key)
                    {
                        result = (Button)child;
                    }

                    if (child is Container)
                    {
                        // A nested match overrides one found earlier, and a later child overrides
                        // an earlier one. Hidden children and their subtrees are skipped, and this
                        // container itself is not tested.
                        result = ((Container)child).GetButtonByHotKey(key) ?? result;
                    }
                }
            }
            return result;
        }

        public override void ApplyTheme(Theme currentTheme)
        {
            base.ApplyTheme(currentTheme);
            foreach (var child in Children)
            {
                child.ApplyTheme(currentTheme);
            }
        }

        public override void ApplyLocalization(Localization currentLocalization)
        {
            base.ApplyLocalization(currentLocalization);
            foreach (var child in Children)
            {
                child.ApplyLocalization(currentLocalization);
            }
        }
    }
}
