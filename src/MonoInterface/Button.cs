/*
 * A clickable container that draws themed layers around its children and forwards input to its
 * handlers. Each of the five textures may be set per button; when one is null, the theme's
 * matching texture is used. Click, Focus and TapAndHold fill the Container input hooks. Click
 * calls OnClick unless the button is disabled, while Focus and TapAndHold both raise OnFocus,
 * passing false and true respectively. HotKey lets Container.GetButtonByHotKey find the button.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MonoInterface
{
    public class Button : Container
    {
        public Appearance? BackTexture { get; set; }
        public Appearance? FrontTexture { get; set; }
        public Appearance? PressedTexture { get; set; }
        public Appearance? DisabledTexture { get; set; }
        public Appearance? SelectedTexture { get; set; }

        public bool IsHighlighted { get; set; }
        public bool IsPressed { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsSelected { get; set; }

        public event Action<Button, bool> OnClick;
        public event Action<Button, bool> OnFocus;
        public Keys HotKey { get; set; }

        /// <summary>
        /// Layers from the bottom up: back, selected overlay, children, disabled overlay over the
        /// children, then the front texture for highlight and the pressed texture for press.
        /// Per-button textures override the theme's.
        /// </summary>
        public override void Draw(SpriteBatch sb, float parentAlpha)
        {
            // Own textures use parentAlpha * Alpha. base.Draw receives only parentAlpha, because
            // Container.Draw applies this button's Alpha itself.
            if (Visible)
            {
                (BackTexture ?? CurrentTheme.ButtonBackTexture).Draw(sb, FinalX, FinalY, FinalW, FinalH, parentAlpha: parentAlpha * Alpha);

                if (IsSelected)
                {
                    (SelectedTexture ?? CurrentTheme.ButtonSelectedTexture).Draw(sb, FinalX, FinalY, FinalW, FinalH, parentAlpha: parentAlpha * Alpha);
                }
                
                base.Draw(sb, parentAlpha);

                if (IsDisabled)
                {
                    (DisabledTexture ?? CurrentTheme.ButtonDisabledTexture).Draw(sb, FinalX, FinalY, FinalW, FinalH, parentAlpha: parentAlpha * Alpha);
                }
                
                // IsHighlighted and IsPressed last for one drawn frame, since they are cleared
                // right after drawing. Whatever sets them must do so again on every frame the
                // state should show.
                if (IsHighlighted)
                {
                    (FrontTexture ?? CurrentTheme.ButtonFrontTexture).Draw(sb, FinalX, FinalY, FinalW, FinalH, parentAlpha: parentAlpha * Alpha);
                    IsHighlighted = false;
                }

                if (IsPressed)
                {
                    (PressedTexture ?? CurrentTheme.ButtonPressedTexture).Draw(sb, FinalX, FinalY, FinalW, FinalH, parentAlpha: parentAlpha * Alpha);
                    IsPressed = false;
                }
            }
        }

        /// <summary>
        /// The constructor overloads differ only in which of OnClick, OnFocus and HotKey they set.
        /// The default alignments centre the button in its parent's leftover space.
        /// </summary>
        public Button(Action<Button, bool> onClick, int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base(x, y, w, h, horAlign, verAlign, visible)
        {
            OnClick = onClick;
        }

        public Button(Action<Button, bool> onClick, Keys hotkey, int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base(x, y, w, h, horAlign, verAlign, visible)
        {
            OnClick = onClick;
            HotKey = hotkey;
        }

        public Button(Action<Button, bool> onClick, Action<Button, bool> onFocus, int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base(x, y, w, h, horAlign, verAlign, visible)
        {
            OnClick = onClick;
            OnFocus = onFocus;
        }

        public Button(Action<Button, bool> onClick, Action<Button, bool> onFocus, Keys hotkey, int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base(x, y, w, h, horAlign, verAlign, visible)
        {
            OnClick = onClick;
            OnFocus = onFocus;
            HotKey = hotkey;
        }

        /// <summary>
        /// The coordinates are not used. Only the disabled state decides whether OnClick runs, and
        /// a missing handler is skipped.
        /// </summary>
        public override void Click(int x, int y, bool isTouch)
        {
            if (!IsDisabled)
            {
                OnClick?.Invoke(this, isTouch);
            }
        }

        public override void Focus()
        {
            OnFocus?.Invoke(this, false);
        }

        public override void TapAndHold()
        {
            OnFocus?.Invoke(this, true);
        }
    }
}
