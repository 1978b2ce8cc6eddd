/*
 * Acts as the root container that turns input into actions on its children. Hotkeys find a button
 * directly, while pointer events find the container under a point and click, highlight or press
 * it. Recalc takes the window's own coordinates as final before laying out the children.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoInterface.Themes;

namespace MonoInterface.Containers
{
	public class Window : Container
	{
		public void ClickButton(Keys key)
		{
			Button btn = GetButtonByHotKey(key);
			if (btn != null)
			{
				// A hotkey carries no pointer position, so the button is clicked at (0, 0) as a
				// non-touch click.
				btn.Click(0, 0, false);
			}
		}

		public void ClickButton(int x, int y, bool isTouch)
		{
			Container cnt = GetContainerByPoint(x, y, out int retX, out int retY);
			if (cnt != null)
			{
				cnt.Click(retX, retY, isTouch);
			}
		}

		public void HighlightButton(int x, int y, bool mPressed)
		{
			Container cnt = GetContainerByPoint(x, y, out int retX, out int retY);
			Button btn = cnt as Button;
			if (btn != null)
			{
				// Focus moves even to a disabled button; only the highlight and pressed states are
				// skipped for it.
				btn.Focus();
				if (!btn.IsDisabled)
				{
					btn.IsHighlighted = true;

					if (mPressed)
					{
						btn.IsPressed = true;
					}
				}
			}
		}

		public void TapAndHoldButton(int x, int y)
		{
			Container cnt = GetContainerByPoint(x, y, out int retX, out int retY);
			Button btn = cnt as Button;
			if (btn != null)
			{
				btn.TapAndHold();
				if (!btn.IsDisabled)
				{
					btn.IsPressed = true;
				}
			}
		}

		public Window(int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base(x, y, w, h, horAlign, verAlign, visible) { }

		public override void Recalc()
		{
			_finalX = X;
			_finalY = Y;
			_finalW = W;
			_finalH = H;
			_finalChildrenScaleX = ChildrenScaleX;
			_finalChildrenScaleY = ChildrenScaleY;

			foreach (var item in Children)
			{
				item.Recalc();
			}

			IsNeedRecalc = false;
		}

	}
}
