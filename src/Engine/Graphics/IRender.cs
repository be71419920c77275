/*
 * Declares rendering by technique name, by technique index, or with no argument, plus queries for
 * shadow casting and visibility.
 */
namespace Belvavio.Engine.Graphics
{
    public interface IRender
    {
        void DoRender(string technique);
        void DoRender(int technique);
        void DoRender();

        bool CastShadow();
        bool Visible();
    }
}
