// Stand-in for Jotunn's GUIManager: blocking the player's game input while a mod window is open (through the game's ZInput).
namespace Jotunn.Managers
{
    public class GUIManager
    {
        private static int s_blockCount;

        /// <summary>
        /// True blocks the game's input (ZInput buttons and keys read as not pressed, so the player neither moves nor
        /// attacks) until a matching false; several windows may block at once.
        /// </summary>
        public static void BlockInput(bool state)
        {
            if (state) s_blockCount++;
            else if (s_blockCount > 0) s_blockCount--;
            else return;
            ZInput.m_inputEnabled = s_blockCount == 0;
        }
    }
}
