// Stands in for XNA 3.1's GamerServicesComponent: an empty component, as there are no gamer services
// to pump.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
