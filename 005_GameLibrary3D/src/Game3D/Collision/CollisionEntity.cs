using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using GameLibrary3D;
using Ixvozo;

namespace Game3D.Collision {
    internal class CollisionEntity : IDisposable {
        private static ulong nextID = 0L;
        private Model3D owner;
        private Model model;
        private ulong id;
        private ulong categoryMask = 0L;
        private ulong collisionMask = 0L;
        private float frameTime;
        private Vector3 position;
        private float radius;
        private Vector3 velocity;
        private TriMesh mesh;
        private bool isAffectedByGravity;
        private bool explicitMove;
        private bool isStatic;
        private List<CollisionEntity> collisions;
        private int entityState = int.MinValue;
        private Vector3 ellipse = new Vector3(0.5f, 1, 0.5f);

        /// <summary>
        /// IDs start at 1 and are taken from a static counter that is not thread-safe.
        /// </summary>
        public CollisionEntity(Model3D Owner, Model Entity) {
            this.owner = Owner;
            this.model = Entity;
            this.id = ++nextID;
            this.position = Entity.Position;
            this.radius = Entity.BoundingSphere.Radius;
            this.isAffectedByGravity = false;
            this.ExtractMeshData(Entity.Mesh);
            this.collisions = new List<CollisionEntity>();
        }
        #region properties
        public ulong ID {
            get { return id; }
        }
        public ulong CollisionMask {
            get { return collisionMask; }
        }
        public ulong CategoryMask {
            get { return categoryMask; }
        }
        public bool IsStatic {
            get { return isStatic; }
            set {
                isStatic = value;
                if (this.mesh != null) {
                    mesh.Static = value;
                }
            }
        }
        public List<CollisionEntity> Collisions { get { return collisions; } }
        public bool ExplicitMove { get { return this.explicitMove; } set { this.explicitMove = value; } }
        public Model Model { get { return this.model; } set { this.model = value; } }
        public Model3D Owner { get { return owner; } }
        public bool IsAffectedByGravity {
            get { return isAffectedByGravity; }
            set { isAffectedByGravity = value; }
        }
        public Vector3 Position {
            get { return position; }
        }
        public float Radius {
            get { return radius; }
            set { radius = value; }
        }
        public TriMesh Mesh {
            get { return this.mesh; }
        }
        #endregion
        #region methods
        public void AddCategory(string Category) {
            categoryMask |= CollisionMasks.GetMask(Category);
        }
        public void EnableCollisions(string Category) {
            collisionMask |= CollisionMasks.GetMask(Category);
        }
        /// <summary>
        /// Explicitly moved entities never collide. Otherwise this needs a category match,
        /// overlapping bounding spheres, and overlapping octree boxes whenever both exist.
        /// </summary>
        public bool CanCollide(CollisionEntity Other) {
            if (explicitMove) return false;
            if ((this.collisionMask & Other.categoryMask) == 0)
                return false;
            float minDist = Other.radius + this.radius;
            float dist = (Other.Model.Position - this.Model.Position).LengthSq();
            if (dist > minDist * minDist)
                return false;

            return Other.Mesh == null || this.mesh == null ||
                Other.Mesh.Bounds == null || this.mesh.Bounds == null ||
                this.mesh.Bounds.IntersectsBox(Other.Mesh.Bounds);
        }

        public void Update(float FrameTime) {
            // Clamps a long frame to 33 ms so gravity steps stay bounded.
            FrameTime = Math.Min(FrameTime, 0.033f);
            this.collisions = new List<CollisionEntity>();
            this.frameTime = FrameTime;
            // Normalising a zero delta, when the model has not moved, gives a non-finite vector.
            this.velocity = Vector3.Normalize(this.model.Position - position);
            if (this.explicitMove == true) {
                this.position = this.model.Position;
            }
            // Only static entities rebuild their triangles here; others are rebuilt lazily by
            // Collide.
            this.radius = this.model.BoundingSphere.Radius;
            if (IsStatic) {
                UpdateCollisionModel();
            }
        }

        internal void ApplyGravity(Vector3 Gravity) {
            // Moves the model and the cached position together so the next collision test uses the
            // fallen position.
            model.Position += Vector3.Multiply(Gravity, frameTime);
            this.position = model.Position;
        }

        internal void UpdateCollisionModel() {
            // Skips the rebuild while the model's state version is unchanged. entityState starts
            // at int.MinValue so the first call always rebuilds.
            if (this.entityState == this.Model.StateVersion) {
                return;
            }
            if (this.Model.Mesh == null) {
                mesh = null;
                return;
            }
            if (this.mesh == null) {
                ExtractMeshData(this.Model.Mesh);
            }
            if (mesh != null) {
                this.entityState = this.Model.StateVersion;
                mesh.Transform(Model.WorldMatrix);
            }
        }

        /// <summary>
        /// After a collision the pushed-out position is written back to the model; otherwise the
        /// model's own movement is accepted.
        /// </summary>
        public void UpdateEntity() {
            if (this.collisions.Count > 0) {
                this.Model.Position = this.position;
            }
            else {
                this.position = Model.Position;
            }
        }
        internal void Collide(CollisionEntity Target) {
            Target.UpdateCollisionModel();
            if (Target.Mesh == null) {
                DoSphereSphereCollision(Target);
                return;
            }
                position = this.Model.Position;
                // Contacts are sorted nearest first so that the closest surface pushes first.
                List<ContactPoint> intersections = Target.Mesh.IntersectSphere(position, this.radius);
                intersections.Sort(new ContactPointDistanceComparer(Model.Position));

                if (intersections.Count > 0) {
                    this.collisions.Add(Target);
                    // Only static targets push this entity; hitting a moving mesh is recorded but
                    // does not move it.
                    if (Target.IsStatic) {
                        foreach (ContactPoint cp in intersections) {
                            this.PushAwayFrom(cp.Position, cp.Normal);
                        }
                    }
                    this.Model.Position = position;
                }

        }

        private void DoSphereSphereCollision(CollisionEntity Target) {
            Vector3 delta = Target.Position - position;
            float distance = delta.Length();
            if (distance < radius + Target.Radius) {
                this.collisions.Add(Target);
            }
        }

        /// <summary>
        /// Moves the center straight away from V until the sphere just touches it. For radius 1 and
        /// distance 0.6, the offset of 0.6 is scaled by 0.4 / 0.6, so the center ends 1 away from
        /// V. Normal is not used.
        /// </summary>
        private void PushAwayFrom(Vector3 V, Vector3 Normal) {
            Vector3 delta = position - V;
            const float FUDGE = float.Epsilon;
            float distance = delta.Length();
            float intersection = radius - distance;
            if (intersection <= float.Epsilon || distance <= 0f) return;
            float moveFactor = ((intersection / distance) + FUDGE);
            position += delta * moveFactor;
        }
        private void ExtractMeshData(Mesh Source) {
            if (Source == null) {
                this.mesh = null;
                return;
            }
            // Passes the current IsStatic, so an entity made static after construction gets its
            // octree on the next rebuild.
            this.mesh = new TriMesh(Source, this.IsStatic);
            mesh.Transform(Model.WorldMatrix);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the owned model; the entity must not be used afterwards.
        /// </summary>
        public void Dispose() {
            this.Model.Dispose();
            this.model = null;
        }

        #endregion
    }
}
