using System;
using System.IO;
using System.Threading.Tasks;
using DarkKingdomCore;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DarkKingdomDesktop
{
    /// <summary>
    /// The desktop host: it owns the window and the graphics device and runs MyGame in them.
    /// </summary>
    public class DesktopGame : Game
    {
        readonly GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        public MyGame MyGame { get; }

        public DesktopGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            MyGame = new MyGame("DesktopGL")
            {
                graphics = graphics,
                AppFolder = AppContext.BaseDirectory,
                DataFolder = Path.Combine(AppContext.BaseDirectory, "Data"),
                // Read at once, so LoadData runs to its end on this thread, which owns the device.
                ResolveAssets = path => Task.FromResult(File.ReadAllText(path)),
            };
            MyGame.OnExit += Exit;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            MyGame.LoadData(Content).GetAwaiter().GetResult();
            MyGame.Resize(800, 480, false);
        }

        protected override void Update(GameTime gameTime)
        {
            if (MyGame.isLoaded)
            {
                MyGame.Update();
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// The world is drawn at game size and scaled to the window; the interface is drawn in
        /// window pixels.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            var pp = GraphicsDevice.PresentationParameters;
            spriteBatch.Begin(transformMatrix: Matrix.CreateScale((float)pp.BackBufferWidth / MyGame.gameWidth, (float)pp.BackBufferHeight / MyGame.gameHeight, 1));
            MyGame.Draw(spriteBatch);
            spriteBatch.End();
            spriteBatch.Begin();
            MyGame.DrawInterface(spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
