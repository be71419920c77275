/*
 * Base for AI states: every hook is an empty virtual, so subclasses override only the steps they
 * need.
 */
using System.Collections.Generic;

namespace Belvavio.Hammerball
{
	public abstract class HB_AI_State
	{

		public virtual void Activate()
		{
		}

		public virtual void Deactivate()
		{
		}

		public virtual void Update(float dt, List<HB_Player> teamList)
		{
		}

		public virtual void RegionCheck()
		{
		}
		public virtual void UpdateTimers(float dt)
		{
		}
	}
}
