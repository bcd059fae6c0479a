/*
 * Each frame, Update advances every registered entity, applies the shared gravity vector to those
 * flagged for it, and refits a bounding volume around their positions and radii before splitting
 * it two levels deep. Entities with any collision or category bit set are inserted into that
 * volume, and each group returned by Walk is scanned for pairs that may collide. Each pair is
 * collided and its left entity updated, then every ExplicitMove flag is cleared. Disposing the
 * manager disposes every entity it still holds.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;

namespace Game3D.Collision {
	/// <summary>
	/// This class manages collision entities, tracking them,
	/// maintaining bounding volumes for them and reporting and
	/// resolving collisions
	/// </summary>
	class CollisionManager : IDisposable {
		//Constants
		private const int BOUNDING_VOLUME_SPLIT_LEVEL = 2;
		//Fields
		private BoundingVolume<CollisionEntity> tree;
		/// <summary>
		/// Scanned in index order when looking for a right-hand partner, so earlier entries are
		/// matched first.
		/// </summary>
		private List<CollisionEntity> entities;
		private Vector3 gravity;

		public CollisionManager() {
			entities = new List<CollisionEntity>();
			gravity = Vector3.Empty;
			tree = new BoundingVolume<CollisionEntity>(Vector3.Empty, Vector3.Empty);
		}

		/// <summary>
		/// Add an entity to the collision manager
		/// </summary>
		public void AddEntity(CollisionEntity Entity) {
			// No duplicate check: adding the same entity twice makes Update advance it twice per
			// frame.
			entities.Add(Entity);
		}

		/// <summary>
		/// Remove an entity from the collision manager
		/// </summary>
		public void RemoveEntity(CollisionEntity Entity) {
			// List.Remove drops only the first occurrence; an entity that is not present is
			// ignored.
			entities.Remove(Entity);
		}

		public void SetGravity(Vector3 GravityVector) {
			gravity = GravityVector;
		}

		public void Update(float FrameTime) {
			// The volume is refit inside the same loop, after each entity's own Update and gravity
			// step, so it is sized from the positions those steps produce.
			tree.Reset();
			foreach (CollisionEntity entity in entities) {
				entity.Update(FrameTime);
				if (entity.IsAffectedByGravity) {
					entity.ApplyGravity(gravity);
				}
				tree.EnsureFit(entity.Position, entity.Radius);
			}

			tree.Split(BOUNDING_VOLUME_SPLIT_LEVEL);
			foreach (CollisionEntity entity in entities) {
				// An entity whose collision and category masks are both zero is left out of the
				// tree, so it is never a left-hand collider.
				if ((entity.CollisionMask | entity.CategoryMask) > 0) {
					tree.AddNode(entity.Model.Position, entity.Radius, entity);
				}
			}

			ProcessCollisions(tree.Walk());

			foreach (CollisionEntity entity in entities) {
				// Cleared only after collisions ran, so ExplicitMove excludes an entity from
				// pairing for the frame in which it was set.
				entity.ExplicitMove = false;
			}
		}

		private void ProcessCollisions(List<BoundingVolume<CollisionEntity>> Groups) {
			// Shared by all groups and keyed by entity ID, so an entity paired in one group is
			// skipped in every later group this frame.
			Dictionary<ulong, bool> visited = new Dictionary<ulong, bool>(entities.Count);
			foreach (BoundingVolume<CollisionEntity> group in Groups) {
				foreach (PotentialCollider pc in GetPotentialColliders(group, visited)) {
					pc.Left.Collide(pc.Right);
					pc.Left.UpdateEntity();
				}
			}
		}

		private List<PotentialCollider> GetPotentialColliders(BoundingVolume<CollisionEntity> volume, Dictionary<ulong, bool> visited) {
			List<PotentialCollider> results = new List<PotentialCollider>(entities.Count);
			foreach (CollisionEntity left in volume.GetNodes()) {
				if (!left.ExplicitMove &&
					left.CollisionMask != 0 &&
					left.Model.Mesh != null &&
					!left.IsStatic &&
					!visited.ContainsKey(left.ID)) {
					// Partners come from the whole entity list, not just this group. Example: A, B
					// and C can all collide; A pairs with B, then C finds A and B visited and gets
					// no partner this frame.
					for (int i = 0; i < entities.Count; i++) {
						CollisionEntity right = entities[i];
						if (left != right && !right.ExplicitMove &&
							right.Model.Mesh != null &&
							!visited.ContainsKey(right.ID) &&
							left.CanCollide(right)) {
							PotentialCollider pair = new PotentialCollider(left, right);
							// Struct equality compares both Left and Right, so (A, B) and (B, A)
							// are different pairs.
							if (!results.Contains(pair)) {
								results.Add(pair);
								visited[left.ID] = true;
								visited[right.ID] = true;
								// Stop at the first match, so each left entity gets at most one
								// partner per frame.
								break;
							}
						}
					}
				}
			}
			return results;
		}

		#region IDisposable Members

		public void Dispose() {
			foreach (CollisionEntity entity in entities) {
				entity.Dispose();
			}
			entities.Clear();
			// With the list set to null, the manager cannot be updated again after Dispose.
			entities = null;
		}
		#endregion


	}

	internal struct PotentialCollider {
		public readonly CollisionEntity Left;
		public readonly CollisionEntity Right;

		public PotentialCollider(CollisionEntity Left, CollisionEntity Right) {
			this.Left = Left;
			this.Right = Right;
		}
	}
}
