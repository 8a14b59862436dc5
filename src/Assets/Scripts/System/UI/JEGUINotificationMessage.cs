using System.Collections.Generic;

namespace Assets.Scripts.System.UI
{
    /// <summary>
    /// The messages waiting to be shown to the player.
    /// </summary>
    public static class JEGUINotificationMessage
    {
        public static Queue<string> messageQueue = new Queue<string>();
    }
}
