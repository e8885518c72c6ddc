/*
 * Remembers a default set of render targets for each GraphicsDevice in a static dictionary and
 * binds that set on request. Both SetDefaultTarget overloads record the set and bind it at once.
 * RestoreDefaultTarget binds the recorded set again, or the back buffer when nothing was recorded
 * for that device.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Galsavel.Framework.Xna
{
    public static class GraphicsDeviceExtensions
    {
        private static Dictionary<GraphicsDevice, RenderTargetBinding[]> defaultTarget = new Dictionary<GraphicsDevice, RenderTargetBinding[]>();

        public static void SetDefaultTarget(this GraphicsDevice device, RenderTarget2D target)
        {
            if (target != null)
                defaultTarget[device] = new RenderTargetBinding[1] { target };
            else
                defaultTarget[device] = null;
            RestoreDefaultTarget(device);
        }

        /// <summary>
        /// The array is stored as given, so later changes to it alter what RestoreDefaultTarget
        /// binds.
        /// </summary>
        public static void SetDefaultTarget(this GraphicsDevice device, params RenderTargetBinding[] targets)
        {
            defaultTarget[device] = targets;
            RestoreDefaultTarget(device);
        }

        public static void RestoreDefaultTarget(this GraphicsDevice device)
        {
            if (defaultTarget.ContainsKey(device))
                device.SetRenderTargets(defaultTarget[device]);
            else
                device.SetRenderTarget(null);
        }
    }
}
