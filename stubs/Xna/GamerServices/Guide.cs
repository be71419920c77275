// Stands in for XNA 3.1's Guide (sign-in and billing): the Guide is never visible, ShowSignIn signs
// nobody in and ShowMarketplace buys nothing. IsTrialMode answers unpaid whatever SimulateTrialMode is
// set to; only the internal Paid flag, reachable from the test assembly, makes it answer paid.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        internal static bool Paid;

        public static bool IsTrialMode
        {
            get { return !Paid; }
        }

        // Kept but ignored: simulating a paid game does not buy it.
        public static bool SimulateTrialMode { get; set; }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }
}
