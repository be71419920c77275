// Stands in for XNA 3.1's Media namespace, which the code imports but never uses: one empty type so
// that the using directives compile.
namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
    }
}
