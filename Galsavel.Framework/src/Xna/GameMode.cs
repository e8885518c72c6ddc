/*
 * Base class for a game screen, with F12 bound to a screenshot. The key handler sets a flag and
 * switches the device's default target to the manager's screenshot target, so the rest of that
 * frame is drawn there. The next Draw reads that target's pixels into a new texture. It hands the
 * texture to a background thread, which saves it under a screenshots folder next to the
 * executable. Draw then draws the captured image onto the normal target so the frame still shows.
 * The screenshot flag carries the request from the key handler to Draw.
 */
using System;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Galsavel.Framework.Xna.Input;
using System.Windows.Forms;

namespace Galsavel.Framework.Xna
{
	public class GameMode
	{
		protected InputHandler inputHandler;
		protected GameManager manager;

		protected bool screenshot;

		protected bool screenshotPng;
		protected string screenshotName = "screenshot";
		private SpriteBatch spriteBatch;

		public GameMode( GameManager manager )
		{
			this.manager = manager;
			this.spriteBatch = new SpriteBatch(manager.GraphicsDevice);

			inputHandler = new InputHandler(TimeSpan.FromMilliseconds(SystemInformation.DoubleClickTime));

			// BindKeys is virtual and called from the constructor, so an override runs before the
			// subclass constructor body has set its own fields.
			BindKeys();
		}

		protected void Quit()
		{
			manager.Quit();
		}

		//-------
		// Base
		//-------

		public virtual void BindKeys()
		{
			// Overrides should call base.BindKeys to keep this F12 tap-down binding to
			// TakeScreenshot.
			inputHandler.Bind(Microsoft.Xna.Framework.Input.Keys.F12, 0, KeyboardEvent.TAP_DOWN, TakeScreenshot, false, false);
		}
		public virtual void LoadContent(TimeSpan totalGameTime)
		{
		}

		public virtual void UnloadContent()
		{
		}

		public virtual void Update(TimeSpan totalGameTime)
		{
			// Fires the bindings (F12 included) and cheat codes once per frame.
			inputHandler.Keyboard.HandleEvents(totalGameTime, 0, manager.IsActive);
			inputHandler.Mouse.HandleEvents(totalGameTime, 0, manager.IsActive);
		}

		public virtual void Draw(TimeSpan totalGameTime)
		{
			// The capture happens in this base Draw, so it reads whatever has been rendered to the
			// screenshot target by the time base.Draw runs.
			if (screenshot)
			{
				// Switching back first lets the screenshot target be read, and makes later drawing
				// in this frame go to the normal target.
				manager.GraphicsDevice.SetDefaultTarget(manager.DefaultTarget);

				// The timestamp runs from the year down to ten-thousandths of a second, so
				// captures taken a fraction of a second apart get distinct names.
				string name = screenshotName + " " + DateTime.Now.ToString("yyyyMMddHHmmssffff");

				if (screenshotPng)
				{
					name += ".png";
				}
				else
				{
					name += ".jpg";
				}

				// The array is sized from the viewport, which assumes the screenshot target has
				// the viewport's dimensions.
				Color[] colors = new Color[manager.GraphicsDevice.Viewport.Width * manager.GraphicsDevice.Viewport.Height];
				manager.ScreenshotTarget.GetData(colors);

				// The copy gives the save thread its own texture, so drawing into the screenshot
				// target on later frames does not change the saved image.
				Texture2D texture = new Texture2D(manager.GraphicsDevice, manager.GraphicsDevice.Viewport.Width, manager.GraphicsDevice.Viewport.Height);
				texture.SetData(colors);

				Thread saveThread = new Thread(SaveTexture);
				// ParameterizedThreadStart takes a single object, so the texture, path and format
				// flag are packed in the order SaveTexture unpacks them.
				object[] data = { texture, Path.Combine("screenshots", name), screenshotPng };
				saveThread.Start(data);

				spriteBatch.Begin();
				spriteBatch.Draw(manager.ScreenshotTarget, new Rectangle(0, 0, manager.GraphicsDevice.Viewport.Width, manager.GraphicsDevice.Viewport.Height), Color.White);
				spriteBatch.End();

				// Clearing the flag limits each F12 press to a single capture.
				screenshot = false;
			}
			
		}

		private void TakeScreenshot(TimeSpan totalGameTime, InputCombination input, object info)
		{
			screenshot = true;

			manager.GraphicsDevice.SetDefaultTarget(manager.ScreenshotTarget);
		}

		private void SaveTexture(object data)
		{
			object[] objs = (object[])data;
			Texture2D texture = (Texture2D)objs[0];
			string file = (string)objs[1];
			bool isPng = (bool)objs[2];

			// The relative path "screenshots/name" is appended to the application base directory.
			// CreateDirectory does nothing if the folder already exists.
			try
			{
				Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(file)));

				using (FileStream stream = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), FileMode.Create))
				{
					if (isPng)
					{
						texture.SaveAsPng(stream, texture.Width, texture.Height);
					}
					else
					{
						texture.SaveAsJpeg(stream, texture.Width, texture.Height);
					}
				}
			}
			catch (Exception e)
			{
				// A folder that cannot be written loses the screenshot, not the game.
				Dev.Log(e);
			}
			finally
			{
				texture.Dispose();
			}
		}

		//-------
		// Props
		//-------

		public GraphicsDevice GraphicsDevice
		{
			get { return manager.GraphicsDevice; }
		}
	}
}
