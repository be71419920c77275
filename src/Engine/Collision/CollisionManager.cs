using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Collision
{
	/// <summary>
	/// Class to manage all collision objects
	/// </summary>
	public class CollisionManager
	{
		/// <summary>
		/// Update takes a pool slot for each positive hit; hits beyond this bound in one update get
		/// a newly allocated pair instead.
		/// </summary>
		private const int MAX_COLLISION_PAIRS = 256;

		private static CollisionManager instance;
		/// <summary>
		/// Created lazily with 1000 groups, so every group id used must be in 0..999.
		/// </summary>
		public static CollisionManager Instance
		{
			get
			{
				if (instance != null) return instance;
				return instance = new CollisionManager(1000);
			}
		}

		public int NumObjects { get { return objects.Count; } }
		public bool[][] GroupPolicies { get { return groupPolicies; } }

		List<Collidable> objects = new List<Collidable>();
		/// <summary>
		/// Static and filled once in the constructor, so Update reuses the same pair objects every
		/// frame; a pair kept past the next Update will be overwritten.
		/// </summary>
		private static CollisionPair[] collisionPool = new CollisionPair[MAX_COLLISION_PAIRS];
		private int collisionAllocator;
		private bool[][] groupPolicies;
		/// <summary>
		/// Collidable entry. Holds an entity with its collision group and flags
		/// </summary>
		public class Collidable
		{
			public Entity Entity;
			public int GroupId;
			public bool Active = true;
			public bool NotifyCollision;

			/// <summary>
			/// Constructs a collidable for the given entity and group
			/// </summary>
			public Collidable(Entity entity, int groupId)
			{
				Entity = entity;
				GroupId = groupId;
			}

			public Collidable(Entity entity, int groupId, bool active, bool notify)
			{
				Entity = entity;
				GroupId = groupId;
				Active = active;
				NotifyCollision = notify;
			}
		}
		/// <summary>
		/// Constructs a collision manager with the given number of groups
		/// </summary>
		private CollisionManager(int groups)
		{
			// Square policy table indexed [first][second]; every entry starts false, so no groups
			// collide until a policy is set.
			groupPolicies = new bool[groups][];
			for (int i = 0; i < groups; i++)
			{
				groupPolicies[i] = new bool[groups];
			}
			for (int i = 0; i < collisionPool.Length; i++)
			{
				collisionPool[i] = new CollisionPair(); // Alloc now!
			}
		}
		/// <summary>
		/// Sets the collision policy between two groups
		/// </summary>
		public void SetGroupPolicy(int groupId1, int groupId2, bool canCollide, bool mutualPolicy)
		{
			groupPolicies[groupId1][groupId2] = canCollide;
			if (mutualPolicy)
			{
				// Without the mutual flag only one direction is set; Update reads only [earlier
				// object's group][later object's group], so a one-way policy depends on the order
				// objects were added.
				groupPolicies[groupId2][groupId1] = canCollide;
			}
		}
		/// <summary>
		/// Adds a calidable to the collision manager
		/// </summary>
		public void AddObject(Entity entity, int groupId)
		{
			Collidable c = new Collidable(entity, groupId);
			lock (objects)
			{
				objects.Add(c);
			}
			entity.Collidable = c;
		}

		public void AddObject(Collidable c)
		{
			if (c == null)
			{
				throw new ArgumentNullException("c");
			}

			lock (objects)
			{
				objects.Add(c);
			}
		}

		/// <summary>
		/// Rebinds only the first collidable found in the group to the new entity; returns false if
		/// the group has no objects.
		/// </summary>
		public bool EditObject(Entity newEntity, int groupId)
		{
			lock (objects)
			{
				for (int i = 0; i < objects.Count; i++)
				{
					if (objects[i].GroupId == groupId)
					{
						newEntity.Collidable = objects[i];
						objects[i].Entity = newEntity;
						return true;
					}
				}
			}
			return false;
		}

		public void AddObject(Entity entity, int groupId, bool active, bool notify)
		{
			Collidable c = new Collidable(entity, groupId, active, notify);
			lock (objects)
			{
				objects.Add(c);
			}

			entity.Collidable = c;
		}

		public void SetActive(Entity entity, bool active)
		{
			// Assumes the entity was registered through an overload that sets entity.Collidable;
			// otherwise it is null here.
			entity.Collidable.Active = active;
		}

		public void SetActiveGroup(int groupId, bool active)
		{
			lock (objects)
			{
				for (int i = 0; i < objects.Count; i++)
				{
					if (objects[i].GroupId == groupId)
					{
						objects[i].Active = active;
					}
				}
			}
		}

		public void ClearAll()
		{
			lock (objects)
			{
				// Swaps in a new list instead of clearing, so later locks use a different object
				// than a thread already waiting on the old one.
				objects = new List<Collidable>();
			}
			for (int i = 0; i < groupPolicies.Length; i++)
			{
				for (int j = 0; j < groupPolicies.Length; j++)
				{
					groupPolicies[i][j] = false;
				}
			}
		}

		/// <summary>
		/// Update all objects in the collision manager
		/// </summary>
		public void Update()
		{
			// Reset allocator
			collisionAllocator = 0;

			// Check each Collidable pair for collision
			lock (objects)
			{
				for (int i = 0; i < objects.Count; i++)
				{
					Collidable c1 = objects[i];
					if (c1.Active)
					{
						// Starting at i + 1 tests each unordered pair once and never an object
						// against itself.
						for (int j = i + 1; j < objects.Count; j++)
						{
							Collidable c2 = objects[j];
							if (c2.Active)
							{
								// Check for collision policy
								if (groupPolicies[c1.GroupId][c2.GroupId])
								{
									if (c1.Entity.DetectCollision(c2.Entity))
									{ // Collision positive, process
										// The same pair object goes to both entities, so either
										// one sees the other via First or Second.
										CollisionPair newCollision = collisionAllocator < collisionPool.Length ? collisionPool[collisionAllocator] : new CollisionPair();
										collisionAllocator++;
										newCollision.FirstObject = c1.Entity;
										newCollision.SecondObject = c2.Entity;
										newCollision.FirstGroup = c1.GroupId;
										newCollision.SecondGroup = c2.GroupId;

										// Notify only controls who receives the pair; a hit
										// between two non-notifying objects still uses a pool
										// slot.
										if (c1.NotifyCollision)
										{
											c1.Entity.Collisions.Add(newCollision);
										}
										if (c2.NotifyCollision)
										{
											c2.Entity.Collisions.Add(newCollision);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes only the first collidable in the group, not every member.
		/// </summary>
		internal void RemoveGroup(int groupId)
		{
			lock (objects)
			{
				Collidable deleteTarget = null;
				foreach (Collidable collidable in objects)
				{
					if (collidable.GroupId == groupId)
					{
						deleteTarget = collidable;
						break;
					}
				}
				if (deleteTarget != null)
				{
					objects.Remove(deleteTarget);
				}
			}
		}

		internal void RemoveObject(Collidable c)
		{
			lock (objects)
			{
				objects.Remove(c);
			}
		}

		internal void RemoveObject(Entity entity)
		{
			lock (objects)
			{
				foreach (Collidable collidable in objects)
				{
					if (collidable.Entity == entity)
					{
						// Breaking right after Remove keeps the foreach from reading the changed
						// list.
						objects.Remove(collidable);
						break;
					}
				}
			}
		}
	}
}
