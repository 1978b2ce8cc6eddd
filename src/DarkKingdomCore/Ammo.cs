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

		/// <summary>
		/// With this constructor, owner stays null and img stays 0.
		/// </summary>
		public Ammo(int pl, AmmoType t, float xx, float yy, float vxx, float vyy, float ayy, Dictionary<string, Ability> ownabils, Unit trg, float d, bool ia, bool ag, float ltime, bool exp = false)
		{
			x = xx;
			y = yy;
			vx = vxx;
			vy = vyy;
			ay = ayy;
			target = trg;
			type = t;
			dmg = d;
			ignoreArmor = ia;
			agil = ag;
			lifetime = ltime;
            plr = pl;
            explosive = exp;
        }

        /// <summary>
        /// Speed, image and gravity step depend on the ammo type; step defaults to 0.1, Bullet
        /// flies straight with 0, and None leaves vx at 0.
        /// </summary>
        public Ammo(int pl, AmmoType t, float xx, float yy, Unit own, Unit trg, float d, bool ia, bool ag, float ltime = 7200, bool exp = false)
		{

            float step = 0.1f;
            plr = pl;

			switch (t)
			{
				case AmmoType.Arrow: vx = 4.0f; break;
				case AmmoType.BigArrow: vx = 2.0f; break;
                case AmmoType.Bomb: vx = 1.5f; img = 1; break;
                case AmmoType.BlueBall: vx = 3; step = 0.03f; img = 2; break;
                case AmmoType.RedBall: vx = 3; step = 0.03f; img = 0; break;
                case AmmoType.VioletBall: vx = 3; step = 0.03f; img = 3; break;
                case AmmoType.GreenBall: vx = 3; step = 0.03f; img = 5; break;
                case AmmoType.FastArrow: vx = 4.0f; break;
                case AmmoType.Bullet: step = 0; vx = 6f; img = 6; break;
                case AmmoType.Hammer: vx = 1.5f; img = 4; break;

            }
            explosive = exp;
			x = xx;
			y = yy;
			// The sign turns the speed toward the target. It is 0 when the x values are equal,
			// which the else branch covers.
			vx *= Math.Sign(trg.x - xx);
            owner = own;
			target = trg;
			type = t;
			dmg = d;
			ignoreArmor = ia;
			agil = ag;
            lifetime = ltime;

            if (trg.x != xx)
            {
                // Ballistic aim at the target's top plus 15. For example, dx 200 at vx 4 gives 50
                // ticks, and with step 0.1 vy is dy/50 minus 2.5.
                float timeBullet = (trg.x - xx) / (vx);
                vy = ((MyGame.hor + trg.parameters.rect.Top + 15) - yy) / timeBullet - step * timeBullet / 2; // рассчитываем скорость по Y так, чтобы долетела до противника
            }
            else vy = -1;
                ay = step; // накинул гравитацию на Y, чтобы красиво получалось


        }
	}
}
