using Belvavio.Engine.Core;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Util;
using Belvavio.Engine.Resource;

namespace Belvavio.Hammerball
{
	public partial class HB_PlayerBlueprint
	{
	}
}
