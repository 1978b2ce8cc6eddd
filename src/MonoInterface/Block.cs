/*
 * Base for every UI element: holds layout values in design units (X, Y, W, H, Alignment) and the
 * final pixel rectangle that Recalc computes from the parent's final rectangle and children scale.
 * Recalc reads Parent, so a block must be added to a container before it is recalculated.
 * ApplyTheme marks the block for recalculation, and CheckForRecalc performs it when flagged. Show
 * and Hide toggle Visible, optionally running an animation through an Animator; the hide
 * animation's OnEnd turns visibility off.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MonoInterface
{
    public abstract class Block
    {
        /// <summary>
        /// A value of -1 means fill the parent. W and H then return the parent's size, and Recalc
        /// uses the parent's final size unscaled.
        /// </summary>
        protected int _w, _h;

        //final values after skin applying and align
        protected int _finalX;
        protected int _finalY;
        protected int _finalW;
        protected int _finalH;

        Animation _showAnimation;
        Animation _hideAnimation;

        public Container Parent { get; set; }

        public int X { get; set; }
        public int Y { get; set; }
        public int W { get {
                if (_w == -1 && Parent != null)
                {
                    return Parent.W;
                }
                return _w;
            } set { _w = value; } }
        public int H
        {
            get
            {
                if (_h == -1 && Parent != null)
                {
                    return Parent.H;
                }
                return _h;
            }
            set { _h = value; }
        }
       
        /// <summary>
        /// Setting Right or Bottom moves the block and keeps its size. The current W or H is used,
        /// so set the size first.
        /// </summary>
        public int Right
        {
            get { return X + W; }
            set { X = value - W; }
        }
        public int Bottom
        {
            get { return Y + H; }
            set { Y = value - H; }
        }

        public abstract void Draw(SpriteBatch sb, float parentAlpha = 1);

        public Vector2 Alignment { get; set; }
        public float Alpha { get; set; }
        public bool Visible { get; set; }
        public Theme CurrentTheme { get; set; }
        public Localization CurrentLocalization { get; set; }

        public int FinalX
        {
            get { return _finalX; }            
        }
        public int FinalY
        {
            get { return _finalY; }
        }
        public int FinalW
        {
            get { return _finalW; }
        }
        public int FinalH
        {
            get { return _finalH; }
        }
        public int FinalRight
        {
            get { return _finalX + _finalW; }
        }
        public int FinalBottom
        {
            get { return _finalY + _finalH; }
        }

        public bool IsNeedRecalc { get; set; }               

        public virtual void CheckForRecalc()
        {
            if (IsNeedRecalc)
            {
                Recalc();
            }
        }

        public virtual void Recalc()
        {
            // Example: parent FinalX 100, FinalW 400, FinalChildrenScaleX 1; block X 10, W 100,
            // Alignment.X 0.5. Then _finalW is 100 and _finalX = 100 + (10 + 300 × 0.5) = 260.
            // Alignment spreads the parent's leftover width: 0 keeps the block at the left edge, 1
            // pushes it to the right edge.
            _finalW = (_w == -1) ? Parent.FinalW : (int)(W * Parent.FinalChildrenScaleX);
            _finalH = (_h == -1) ? Parent.FinalH : (int)(H * Parent.FinalChildrenScaleY);
            _finalX = Parent.FinalX + (int)(Parent.FinalChildrenScaleX * X + (Parent.FinalW - _finalW) * Alignment.X);
            _finalY = Parent.FinalY + (int)(Parent.FinalChildrenScaleY * Y + (Parent.FinalH - _finalH) * Alignment.Y);
            IsNeedRecalc = false;
        }

        public Animation ShowAnimation
        {
            get { return _showAnimation; }
            set { _showAnimation = value; }
        }

        public Animation HideAnimation
        {
            get { return _hideAnimation; }
            set
            {
                _hideAnimation = value;
                // Each assignment subscribes a handler on the new animation that hides the block
                // when its End is raised. This is how Hide with an animation finally sets Visible
                // to false.
                HideAnimation.OnEnd += () => { Visible = false; };
            }
        }

        public void Show(Animator animator = null)
        {
            if (!Visible)
            {
                // Visible is set before the animation begins, so the block is drawn from its first
                // animated frame.
                Visible = true;
                if ((animator != null) && (ShowAnimation != null))
                {
                    animator.AddChild<Animation>(ShowAnimation).Begin();
                }
            }
        }

        public void Hide(Animator animator = null)
        {
            if (Visible)
            {
                // With an animation the block stays visible until it ends; a second Hide in that
                // time leaves it running.
                if ((animator != null) && (HideAnimation != null))
                {
                    if (!animator.Animations.Contains(HideAnimation))
                    {
                        animator.AddChild<Animation>(HideAnimation).Begin();
                    }
                }
                else
                {
                    Visible = false;
                }
            }
        }

        public virtual void ApplyTheme(Theme currentTheme)
        {
            CurrentTheme = currentTheme;
            // A theme can change sizes such as fonts, so the final rectangle is recomputed on the
            // next CheckForRecalc.
            IsNeedRecalc = true;
        }

        public virtual void ApplyLocalization(Localization currentLocalization)
        {
            CurrentLocalization = currentLocalization;
        }
    }
}
