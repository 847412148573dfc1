using Microsoft.Xna.Framework;
using Pellarel.Network;
using Pellarel.Xna.Debug;

namespace Pellarel.Outcast.Debuging
{
    /// <summary>
    /// Puts the game's own state on the debug overlay.
    /// </summary>
    public static class DebugUpdater
    {
        public static void Update(GameTime gameTime)
        {
            Debugger.SetValue("Distributed objects", DistributionSession.DistributableObjects.Count);
        }
    }
}
