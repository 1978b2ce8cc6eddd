/*
 * Shows one item at a time from parallel arrays of pictures, titles and descriptions, with left
 * and right buttons stepping through them in a loop. The Current setter is the single point of
 * change: it copies the outgoing item into hidden old widgets, wraps the index and refreshes the
 * visible widgets. ApplyTheme builds those widgets and the buttons, so until it runs the setter
 * only moves the index. With an Animator set, each click slides the old widget out and the new one
 * in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoInterface.Containers;
using MonoInterface.Themes;

namespace MonoInterface
{
	public class Switcher : Container
	{
		int _current;

		public int Current
		{
			get { return _current; }
			set
			{
				// Before the index changes, the old widgets take the outgoing item so the click
				// animation has something to slide away.
				if (pctMainOld != null)
				{
					pctMainOld.spriteRef = Pictures[_current];
				}
				if (lblMainOld != null)
				{
					lblMainOld.Text = Titles[_current];
				}

				_current = value;

				// Wraps in both directions; with ItemsCount 3, setting 3 gives 0 and setting -1
				// gives 2.
				if (_current >= ItemsCount)
				{
					_current = 0;
				}
				if (_current < 0)
				{
					_current = ItemsCount - 1;
				}


				if (pctMain != null)
				{
					pctMain.spriteRef = Pictures[_current];
				}
				if (lblMain != null)
				{
					lblMain.Text = Titles[_current];
				}
				if (lblDesc != null)
				{
					lblDesc.Text = Descriptions[_current];
				}

			}
		}

		/// <summary>
		/// Set by the constructor to the longer of the Pictures and Titles lengths; Descriptions
		/// does not count.
		/// </summary>
		public int ItemsCount { get; set; }

		public Appearance[] Pictures { get; set; }
		public string[] Titles { get; set; }
		public string[] Descriptions { get; set; }

		public Animator Animator { get; set; }

		public Switcher(Appearance[] pictures, string[] titles, string[] descriptions, int current,
			Animator animator,
			int x, int y, int w, int h, float horAlign = 0.5f, float verAlign = 0.5f, bool visible = true) : base(x, y, w, h, horAlign, verAlign, visible)
		{
			Pictures = pictures;
			Titles = titles;
			Descriptions = descriptions;
			Animator = animator;

			int picturesCount = pictures != null ? pictures.Length : 0;
			int titlesCount = titles != null ? titles.Length : 0;

			int count = picturesCount > titlesCount ? picturesCount : titlesCount;
			ItemsCount = count;
			// Runs the setter so an out-of-range start index wraps; no widgets exist yet, so
			// nothing else changes.
			Current = current;
		}

		void btnLeftClicked(Button btn, bool isTouch)
		{
			Current--;

			// Only one element animates: the picture when there is one, else the title label.
			if (Animator != null)
			{
				if (pctMain != null)
				{
					// The old picture moves from 0 to -50 in steps of -5 while fading from 1 to 0
					// in steps of 0.1, ten steps each; the two callbacks show and hide it.
					Animator.AddChild(new MultiAnimation(
						() => { pctMainOld.Show(); },
						() => { pctMainOld.Hide(); },
						new NumberAnimation(0, -50, -5,
							(value => { pctMainOld.X = (int)value; })),
						new NumberAnimation(1, 0, -0.1f,
							(value => { pctMainOld.Alpha = value; }))
					)).Begin();
					// The new picture enters from +50 toward 0 while fading in, so content appears
					// to move left.
					Animator.AddChild(new MultiAnimation(
						new NumberAnimation(50, 0, -5,
							(value => { pctMain.X = (int)value; })),
						new NumberAnimation(0, 1, 0.1f,
							(value => { pctMain.Alpha = value; }))
					)).Begin();
				}
				else if (lblMain != null)
				{
					Animator.AddChild(new MultiAnimation(
						() => { lblMainOld.Show(); },
						() => { lblMainOld.Hide(); },
						new NumberAnimation(0, -50, -5,
							(value => { lblMainOld.X = (int)value; })),
						new NumberAnimation(1, 0, -0.1f,
							(value => { lblMainOld.Alpha = value; }))
					)).Begin();
					Animator.AddChild(new MultiAnimation(
						new NumberAnimation(50, 0, -5,
							(value => { lblMain.X = (int)value; })),
						new NumberAnimation(0, 1, 0.1f,
							(value => { lblMain.Alpha = value; }))
					)).Begin();
				}
			}
		}
		void btnRightClicked(Button btn, bool isTouch)
		{
			Current++;
			if (Animator != null)
			{
				if (pctMain != null)
				{
					// Mirror of the left click: the old element leaves toward +50 and the new one
					// enters from -50, so content moves right.
					Animator.AddChild(new MultiAnimation(
						() => { pctMainOld.Show(); },
						() => { pctMainOld.Hide(); },
						new NumberAnimation(0, 50, 5,
							(value => { pctMainOld.X = (int)value; })),
						new NumberAnimation(1, 0, -0.1f,
							(value => { pctMainOld.Alpha = value; }))
					)).Begin();
					Animator.AddChild(new MultiAnimation(
						new NumberAnimation(-50, 0, 5,
							(value => { pctMain.X = (int)value; })),
						new NumberAnimation(0, 1, 0.1f,
							(value => { pctMain.Alpha = value; }))
					)).Begin();
				}
				else if (lblMain != null)
				{
					Animator.AddChild(new MultiAnimation(
						() => { lblMainOld.Show(); },
						() => { lblMainOld.Hide(); },
						new NumberAnimation(0, 50, 5,
							(value => { lblMainOld.X = (int)value; })),
						new NumberAnimation(1, 0, -0.1f,
							(value => { lblMainOld.Alpha = value; }))
					)).Begin();
					Animator.AddChild(new MultiAnimation(
						new NumberAnimation(-50, 0, 5,
							(value => { lblMain.X = (int)value; })),
						new NumberAnimation(0, 1, 0.1f,
							(value => { lblMain.Alpha = value; }))
					)).Begin();
				}
			}
		}

		/// <summary>
		/// Visible widgets for the current item; null until ApplyTheme creates them.
		/// </summary>
		Picture pctMain;
		Label lblMain;
		LongLabel lblDesc;

		/// <summary>
		/// Copies that hold the previous item during the slide-out animation; created with visible
		/// set to false.
		/// </summary>
		Picture pctMainOld;
		Label lblMainOld;

		public override void ApplyTheme(Theme currentTheme)
		{
			CurrentTheme = currentTheme;

			{
				// Both arrow buttons are 45 by 30, aligned to the left or right edge and
				// vertically centered, each showing a 45-by-45 arrow picture over the empty
				// texture.
				var btnLeft = AddChild(new Button(btnLeftClicked, Keys.Left, 0, 0, 45, 30, 0, 0.5f));
				btnLeft.AddChild(new Picture(CurrentTheme.SwitcherButtonLeftTexture, 0, 0, 45, 45, 0.5f, 0.5f));

				btnLeft.BackTexture = currentTheme.EmptyTexture;
			}
			{
				var btnRight = AddChild(new Button(btnRightClicked, Keys.Right, 0, 0, 45, 30, 1, 0.5f));
				btnRight.AddChild(new Picture(CurrentTheme.SwitcherButtonRightTexture, 0, 0, 45, 45, 0.5f, 0.5f));
				btnRight.BackTexture = currentTheme.EmptyTexture;
			}

			if (Pictures != null)
			{
				pctMain = AddChild(new Picture(Pictures[Current], 0, 0, 0, 0, 0.5f, 0.5f));
				pctMainOld = AddChild(new Picture(Pictures[Current], 0, 0, 0, 0, 0.5f, 0.5f, false));
				if (Titles != null)
				{
					// The title sits at vertical offset -H/2 - 20 with vertical align 1, for
					// example -70 when H is 100.
					lblMain = AddChild(new Label(Titles[Current], CurrentTheme.SwitcherMainFontSize, CurrentTheme.SwitcherMainColor, 0, -H / 2 - 20, 0.5f, 1f));
					lblMainOld = AddChild(new Label(Titles[Current], CurrentTheme.SwitcherMainFontSize, CurrentTheme.SwitcherMainColor, 0, -H / 2 - 20, 0.5f, 1f, false));
				}

				if (Descriptions != null)
				{
					lblDesc = AddChild(new LongLabel(Descriptions[Current],
						CurrentTheme.SwitcherDescriptionFontSize,
						CurrentTheme.SwitcherDescriptionColor,
						0, H / 2 + 25, W, 0.5f));
				}
			}
			else
			{
				// Without pictures the title is centered in the switcher instead.
				lblMain = AddChild(new Label(Titles[Current], CurrentTheme.SwitcherMainFontSize, CurrentTheme.SwitcherMainColor, 0, 0, 0.5f, 0.5f));
				lblMainOld = AddChild(new Label(Titles[Current], CurrentTheme.SwitcherMainFontSize, CurrentTheme.SwitcherMainColor, 0, 0, 0.5f, 0.5f, false));

				if (Descriptions != null)
				{
					lblDesc = AddChild(new LongLabel(Descriptions[Current],
						CurrentTheme.SwitcherDescriptionFontSize,
						CurrentTheme.SwitcherDescriptionColor,
						0, H / 2 + 20, W, 0.5f));
				}
			}

			// The base call runs after every child has been added.
			base.ApplyTheme(currentTheme);
		}
	}
}
