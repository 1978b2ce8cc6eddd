/*
 * Describes a projectile in flight: its position, velocity, vertical acceleration, target, damage,
 * owner and flags. One constructor takes every motion value as given. The other derives speed,
 * gravity and sprite from the ammo type, then solves for the vertical speed so the shot's arc ends
 * at the target.
 */
using System;
using System.Collections.Generic;

namespace DarkKingdomCore
{
	public class Ammo
	{
		public enum AmmoType { None, Arrow, BigArrow, Bomb, BlueBall, RedBall, VioletBall, GreenBall, Bullet, FastArrow, Hammer }


		public float x;

		public float y;

		public float vx;

		public float vy;

		public float ay;

		public AmmoType type;

		public Unit target;

		public float dmg;

		public bool ignoreArmor;

		public bool agil;

        public float lifetime;

        public bool stock;

		public int plr;

        public Unit owner;

        public int img;

        public bool explosive;

		public Ammo(int plr, AmmoType type, float x, float y, float vx, float vy, float ay, Dictionary<string, Ability> ownabils, Unit target, float dmg, bool ignoreArmor, bool agil, float lifetime, bool explosive = false)
		{
			this.x = x;
			this.y = y;
			this.vx = vx;
			this.vy = vy;
			this.ay = ay;
			this.target = target;
			this.type = type;
			this.dmg = dmg;
			this.ignoreArmor = ignoreArmor;
			this.agil = agil;
			this.lifetime = lifetime;
            this.plr = plr;
            this.explosive = explosive;
        }

        /// <summary>
        /// target must be non-null, because its x and rect are read to aim the shot.
        /// </summary>
        public Ammo(int plr, AmmoType type, float x, float y, Unit owner, Unit target, float dmg, bool ignoreArmor, bool agil, float lifetime = 7200, bool explosive = false)
		{

            // step becomes the per-tick vertical acceleration. Types that do not change it keep
            // 0.1; balls use 0.03 and Bullet uses 0, which gives a straight line.
            float step = 0.1f;
            this.plr = plr;

			switch (type)
			{
				case AmmoType.Arrow: vx = 4.0f; break;
				case AmmoType.BigArrow: vx = 2.0f; break;
                // img picks the sprite index. Types that do not set it keep the default 0.
                case AmmoType.Bomb: vx = 1.5f; img = 1; break;
                case AmmoType.BlueBall: vx = 3; step = 0.03f; img = 2; break;
                case AmmoType.RedBall: vx = 3; step = 0.03f; img = 0; break;
                case AmmoType.VioletBall: vx = 3; step = 0.03f; img = 3; break;
                case AmmoType.GreenBall: vx = 3; step = 0.03f; img = 5; break;
                case AmmoType.FastArrow: vx = 4.0f; break;
                case AmmoType.Bullet: step = 0; vx = 6f; img = 6; break;
                case AmmoType.Hammer: vx = 1.5f; img = 4; break;

            }
            this.explosive = explosive;
			this.x = x;
			this.y = y;
			// The sign turns the horizontal speed toward the target. If the target has the same x,
			// Math.Sign gives 0 and vx becomes 0.
			vx *= Math.Sign(target.x - x);
            this.owner = owner;
			this.target = target;
			this.type = type;
			this.dmg = dmg;
			this.ignoreArmor = ignoreArmor;
			this.agil = agil;
            this.lifetime = lifetime;

            // This guard avoids dividing by a zero vx when the target shares the shooter's x.
            if (target.x != x)
            {
                // Example: an Arrow (vx 4) with the target 200 px to the right gives 50 ticks. If
                // the aim point is level with y, vy = 0 - 0.1*50/2 = -2.5, so y + vy*t + step*t²/2
                // comes back to the aim point at t = 50.
                float timeBullet = (target.x - x) / vx;
                vy = ((MyGame.hor + target.parameters.rect.Top + 15) - y) / timeBullet - step * timeBullet / 2; // рассчитываем скорость по Y так, чтобы долетела до противника
            }
            else vy = -1;
                ay = step; // накинул гравитацию на Y, чтобы красиво получалось


        }
	}
}
