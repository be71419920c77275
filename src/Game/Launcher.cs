using System.Diagnostics;

namespace Belvavio.Game
{
    /// <summary>
    /// Main routine that launches the Hammerball
    /// </summary>
    class Launcher
    {
        /// <summary>
        /// Main entry point of this application
        /// </summary>
        public static void Main(string[] args)
        {
            // Debug output flushes on every write while Trace output stays buffered.
            Debug.AutoFlush = true;
            Debug.IndentSize = 10;
            Trace.AutoFlush = false;
            Trace.IndentSize = 10;

            Belvavio.Hammerball.Hammerball.Instance.Run();
        }
    }
}
