namespace Ixvozo
{
    using System;
    using System.Collections.Generic;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;
    
    /// <summary>
    /// 3D object base classes
    /// All objects are based off this object.
    /// This specifies the base for worldspace transformation in 3d space.
    /// The hierarchy in objects specifies that root objects have no parent,
    /// and serve as the base for the world. Child objects apply transformation
    /// relative to their parents, then apply their own transformation during
    /// World matrix composition.
    /// </summary>
    internal class Object3D : IEntity, IDisposable
    {
        /// <summary>
        /// Once this many relative rotations have been composed into the orientation quaternion, it
        /// is renormalized so that floating point drift does not let it stop being a unit rotation.
        /// </summary>
        private const int NORMALIZE_THRESHOLD = 100;

        protected Device device;
        protected Object3D parent;
        protected List<Object3D> children;

        protected Vector3 position;
        protected Vector3 scale;
        protected Vector3 velocity;
        protected Matrix translationMatrix;
        protected Matrix scaleMatrix;
        protected BoundingSphere boundingSphere;
        /// <summary>
        /// Radius of the unscaled object; Scale sets the bounding sphere's radius from it.
        /// </summary>
        protected float boundingRadius;
        protected string objectName = Guid.NewGuid().ToString();
        protected double distanceFromCamera;
        protected bool isVisible;

        /// <summary>
        /// Incremented by every transform change; callers compare it against a stored copy to tell
        /// whether cached world data has gone stale. It wraps rather than overflowing.
        /// </summary>
        protected int stateVersion;
        protected Vector3 rotation;
        protected Matrix rotationMatrix;
        /// <summary>
        /// Holds a base rotation captured by SetForwardRotation. It is applied before the current
        /// rotation in WorldMatrix, so later rotations are relative to that captured pose.
        /// </summary>
        protected Matrix forwardRotationMatrix = Matrix.Identity;
        protected Quaternion orientation;
        protected Quaternion forwardOrientation = Quaternion.Identity;
        private int normalizationAccumulator;

        /// <summary>
        /// This is main Object3d constructor.
        /// </summary>
        /// <param name="OutputDevice">This is device to use for rendering</param>
        public Object3D(Device OutputDevice)
        {
            // The field is assigned before the null check, so the exception is thrown with the
            // field already set to null.
            this.device = OutputDevice;
            if (OutputDevice == null)
                throw new ArgumentNullException("OutputDevice");

            // Create empty bounding sphere
            boundingSphere = new BoundingSphere(new Vector3(0, 0, 0), 0);

            // Create inital scene graph
            children = new List<Object3D>();

            // Initialize object transformation states
            Vector3 Location = new Vector3(0, 0, 0);
            // These calls build the translation, rotation and scale matrices and the bounding
            // sphere. WorldMatrix and the other matrix getters read those matrices, so they must
            // be valid before anything else runs.
            Move(Location);
            // A zero Euler vector becomes the identity quaternion, and that also resets the
            // normalization counter.
            Rotate(Location);
            // Each call here bumps stateVersion, which is why it is reset to zero after the calls.
            Scale(1.0f, 1.0f, 1.0f);

            // Object default state
            isVisible = false;

            // Reset stateVersion, this is base
            stateVersion = 0;
        }

        /// <summary>
        /// Pixel/world distance from camera. Used for z-order sorting
        /// of objects.
        /// </summary>
        internal double DistanceFromCamera
        {
            get { return distanceFromCamera; }
            set { distanceFromCamera = value; }
        }

        /// <summary>
        /// Gets or sets if this object is visible.
        /// Objects can completely disregard this setting.
        /// </summary>
        internal virtual bool Visible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        /// <summary>
        /// This returns the translated location in 3d space.
        /// This will take parents into account
        /// to find valid location in world space.
        /// </summary>
        public virtual Vector3 WorldLocation
        {
            get
            {
                // This only adds the parent offsets. Parent rotation and scale are not applied, so
                // a rotated parent does not swing its children around. For example, a position of
                // (1,0,0) under a parent at (5,0,0) gives (6,0,0).
                Vector3 ResultLocation = position;
                if (parent != null)
                    ResultLocation += parent.WorldLocation;
                return ResultLocation;
            }
        }

        /// <summary>
        /// Reference to this object's parent
        /// </summary>
        public virtual Object3D Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Gets bounding sphere for this object
        /// </summary>
        public virtual BoundingSphere BoundingSphere
        {
            get { return boundingSphere; }
        }

        /// <summary>
        /// Gets or sets the velocity
        /// </summary>
        public virtual Vector3 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        /// <summary>
        /// This gets or set scaling vector for entire object
        /// </summary>
        public virtual Vector3 ScaleVector
        {
            get { return scale; }
            set { Scale(value); }
        }

        /// <summary>
        /// Returns the current orientation in a quaternion format
        /// </summary>
        internal Quaternion Orientation
        {
            get { return orientation; }
        }

        /// <summary>
        /// Gets or sets the rotation of the object.
        /// </summary>
        public virtual Vector3 Rotation
        {
            get { return rotation; }
            set { Rotate(value); }
        }

        /// <summary>
        /// Gets or sets the position vector.
        /// </summary>
        public virtual Vector3 Position
        {
            get { return position; }
            set { Move(value); }
        }

        /// <summary>
        /// This returns the current translation matrix for this object.
        /// </summary>
        public virtual Matrix TranslationMatrix
        {
            get { return translationMatrix; }
        }

        /// <summary>
        /// Get ref for rotation matrix
        /// </summary>
        public virtual Matrix RotationMatrix
        {
            get { return rotationMatrix; }
        }

        /// <summary>
        /// This gets the scaling matrix for this object
        /// </summary>
        public virtual Matrix ScaleMatrix
        { 
            get { return scaleMatrix; }
        }

        /// <summary>
        /// Gets the world transformation matrix.
        /// </summary>
        public virtual Matrix WorldMatrix
        {
            get
            {
                // Direct3D uses row vectors, so the order here is scale first, then the forward
                // rotation, then the current rotation, then translation. Reordering these factors
                // would, for example, scale the translation as well.
                Matrix Result = scaleMatrix * forwardRotationMatrix * rotationMatrix * translationMatrix;
                if (parent != null)
                    Result *= parent.WorldMatrix;
                return Result;
            }
        }

        /// <summary>
        /// Gets the version of this object's internal transformation state.
        /// This changes every time this object is changed.
        /// </summary>
        public int StateVersion
        {
            get { return stateVersion; }
        }

        /// <summary>
        /// Scales the object
        /// </summary>
        /// <param name="Scale">This is scale vector</param>
        public virtual void Scale(Vector3 Scale)
        {
            // Scale factors of zero are accepted. A zero scale makes the scale matrix singular.
            this.scale = Scale;
            scaleMatrix = Matrix.Scaling(Scale);
            // The bounding sphere's own Scale method decides how its radius reacts to this vector.
            boundingSphere.Radius = boundingRadius;
            boundingSphere.Scale(Scale);
            SetDirty();
        }
        /// <summary>
        /// Scale the object
        /// </summary>
        /// <param name="X">This is component to scale x vertices</param>
        /// <param name="Y">This is component to scale y vertices</param>
        /// <param name="Z">This is component to scale z vertices</param>
        public virtual void Scale(float X, float Y, float Z)
        {
            Scale(new Vector3(X, Y, Z));
            // Together with the nested Scale call, this bumps stateVersion twice per call. Only a
            // change in the version matters, not how much it moved.
            SetDirty();
        }
        /// <summary>
        /// Scale the object
        /// </summary>
        /// <param name="Scale">This is factor to scale entire object</param>
        public virtual void Scale(float Scale)
        {
            this.Scale(new Vector3(Scale, Scale, Scale));
            SetDirty();
        }
        /// <summary>
        /// This scales entire object by given amount on scaling vector
        /// </summary>
        /// <param name="Delta">This is value to scale vector by</param>
        public virtual void ScaleRelative(Vector3 Delta)
        {
            // The delta is added to the scale, not multiplied. For example, a scale of (2,2,2)
            // with a delta of (1,0,0) becomes (3,2,2).
            Scale(scale.X + Delta.X, scale.Y + Delta.Y, scale.Z + Delta.Z);
            SetDirty();
        }
        /// <summary>
        /// This scales entire object by given amount on scaling vector
        /// </summary>
        /// <param name="X">This is value to scale X component by</param>
        /// <param name="Y">This is value to scale Y component by</param>
        /// <param name="Z">This is value to scale Z component by</param>
        public virtual void ScaleRelative(float X, float Y, float Z)
        {
            Scale(scale.X + X, scale.Y + Y, scale.Z + Z);
            SetDirty();
        }
        /// <summary>
        /// This scales entire object by given amount on scaling vector
        /// </summary>
        /// <param name="Delta">This is value to scale vector by</param>
        public virtual void ScaleRelative(float Delta)
        {
            Scale(scale.X + Delta, scale.Y + Delta, scale.Z + Delta);
            SetDirty();
        }

        /// <summary>
        /// This moves the object relative to it's current rotation
        /// </summary>
        /// <param name="Delta">
        /// This is relative movement coordinates
        /// The coordinates are relative to it's coordinate system
        /// and will work regardless of it's current rotation
        /// For example if the object has moved five units forward
        /// the 5 forward is now along it's z axis and not the camera's
        /// </param>
        public virtual void ObjectAlignedMove(Vector3 Delta)
        {
            // This turns a local-space offset into a world-space one using only the current
            // rotation. Scale and the forward rotation are not included.
            Delta = Vector3.TransformCoordinate(Delta, rotationMatrix);
            MoveRelative(Delta);
        }

        /// <summary>
        /// This moves the object relative to it's current rotation
        /// </summary>
        /// <param name="DeltaX">
        /// X component of coordinate movement
        /// The coordinates are relative to it's coordinate system
        /// and will work regardless of it's current rotation
        /// For example if the object has moved five units forward
        /// the 5 forward is now along it's z axis and not the camera's
        /// </param>
        /// <param name="DeltaY">
        /// Y component of coordinate movement
        /// </param>
        /// <param name="DeltaZ">            
        /// Z component of coordinate movement
        /// </param>
        public virtual void ObjectAlignedMove(float DeltaX, float DeltaY, float DeltaZ)
        {
            ObjectAlignedMove(new Vector3(DeltaX, DeltaY, DeltaZ));
        }

        /// <summary>
        /// This method moves this object to the specified location in space.
        /// Regardless of where this object is, this object will be moved
        /// so that the origin of coordinate space is exactly at Position.
        /// Bounding objects are adjusted to new location and
        /// all transformation matricies are updated.
        /// </summary>
        /// <param name="position">New position in world space for the object</param>
        public virtual void Move(Vector3 position)
        {
            this.position = position;
            translationMatrix = Matrix.Translation(position.X, position.Y, position.Z);
            // The sphere centre follows the local position, not WorldLocation, so for a child
            // object it does not include the parent offset.
            boundingSphere.CenterPoint = this.position;
            SetDirty();
        }

        /// <summary>
        /// This method moves this object to the specified location in space.
        /// Regardless of where this object is, this object will be moved
        /// so that the origin of coordinate space is exactly at Position.
        /// Bounding objects are adjusted to new location and
        /// all transformation matricies are updated.
        /// </summary>
        /// <param name="X">This is the new X location in worldspace to move object to</param>
        /// <param name="Y">This is the new Y location in worldspace to move object to</param>
        /// <param name="Z">This is the new Z location in worldspace to move object to</param>
        public virtual void Move(float X, float Y, float Z)
        {
            Move(new Vector3(X, Y, Z));
        }

        /// <summary>
        /// This moves the object relative to this object's local
        /// coordinate system. This function will work regardless
        /// of where the object is in the world space.
        /// </summary>
        /// <param name="Delta">
        /// Relative translation for this object.
        /// </param>
        public virtual void MoveRelative(Vector3 Delta)
        {
            Move(position.X + Delta.X, position.Y + Delta.Y, position.Z + Delta.Z);
        }

        /// <summary>
        /// This moves the object relative to this object's local
        /// coordinate system. This function will work regardless
        /// of where the object is in the world space.
        /// </summary>
        /// <param name="DeltaX">
        /// DeltaX specifies translation factor to be applied to
        /// this object in local x space
        /// </param>
        /// <param name="DeltaY">This is relative movement in worldspace for y movement</param>
        /// <param name="DeltaZ">This is relative movement in worldspace for z movement</param>
        public virtual void MoveRelative(float DeltaX, float DeltaY, float DeltaZ)
        {
            Move(position.X + DeltaX, position.Y + DeltaY, position.Z + DeltaZ);
        }

        /// <summary>
        /// This sets the current rotation using a quaternion
        /// This function serves as central rotation function.
        /// </summary>
        /// <param name="Rotation">This is quaternion to use for rotation information</param>
        public virtual void Rotate(Quaternion Rotation)
        {
            // This is the only path that resets the normalization counter. It treats the incoming
            // quaternion as a fresh, exact rotation.
            orientation = Rotation;
            rotationMatrix = Matrix.RotationQuaternion(Rotation);
            // The Euler angles are derived from the matrix so that the Rotation getter stays
            // consistent with the quaternion.
            rotation = ExtractRotation(rotationMatrix);
            normalizationAccumulator = 0;
            SetDirty();
        }

        /// <summary>
        /// Moves the current rotation into the forward slot and then resets the current rotation to
        /// identity. It does not call SetDirty, so anything watching StateVersion will not see this
        /// change. The rotation Euler vector is also not updated.
        /// </summary>
        public virtual void SetForwardRotation()
        {
            forwardOrientation = orientation;
            forwardRotationMatrix = RotationMatrix;
            orientation = Quaternion.Identity;
            rotationMatrix = Matrix.Identity;
        }

        /// <summary>
        /// This sets current rotation using rotation amount around each axis
        /// </summary>
        /// <param name="Rotation">This is rotation magnitude around each axis</param>
        public virtual void Rotate(Vector3 Rotation)
        {
            // The mapping is X to pitch, Y to yaw and Z to roll, matching the order that
            // Quaternion.RotationYawPitchRoll expects its arguments in.
            Rotate(Quaternion.RotationYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z));
        }

        /// <summary>
        /// This sets the current rotation using rotation amounts around each axis.
        /// </summary>
        /// <param name="X">X component of rotation around each axis</param>
        /// <param name="Y">Y component of rotation around each axis</param>
        /// <param name="Z">Z component of rotation around each axis</param>
        public virtual void Rotate(float X, float Y, float Z)
        {
            Rotate(new Vector3(X, Y, Z));
        }

        /// <summary>
        /// This function extracts euler rotation x y z from source matrix
        /// </summary>
        /// <param name="matrix">This is the matrix to use to extract rotation</param>
        /// <returns>Euler rotation vector representing rotation in matrix</returns>
        private Vector3 ExtractRotation(Matrix matrix)
        {
            double PIOverTwo = System.Math.PI / 2;
            // Asin only returns values in [-π/2, π/2], so Pitch can only reach these branch limits
            // exactly at gimbal lock. In that case roll absorbs all of the rotation and yaw is set
            // to 0.
            double Pitch = System.Math.Asin(matrix.M32);
            double Yaw;
            double Roll;
            if (Pitch < PIOverTwo)
            {
                if (Pitch > -PIOverTwo)
                {
                    Roll = System.Math.Atan2(-matrix.M12, matrix.M22);
                    Yaw = System.Math.Atan2(-matrix.M31, matrix.M33);
                }
                else
                {
                    Roll = -System.Math.Atan2(matrix.M21, matrix.M11);
                    Yaw = 0;
                }
            }
            else
            {
                Roll = System.Math.Atan2(matrix.M21, matrix.M11);
                Yaw = 0d;
            }
            // All three angles are negated to return them to the sign convention used by
            // Rotate(Vector3).
            return new Vector3(
                (float)-Pitch,
                (float)-Yaw,
                (float)-Roll);
        }

        /// <summary>
        /// Rotate function for 3d objects
        /// </summary>
        /// <param name="Delta">This is quaternion to use as relative rotation</param>
        public virtual void RotateRelative(Vector3 Delta)
        {
            // This is matrix to test relative movements with
            Matrix localTransform = scaleMatrix * rotationMatrix * translationMatrix;

            // Transform yaw, pitch and roll to camera's local coordinate system
            Vector3 VectorY = Vector3.TransformNormal(new Vector3(0, 1, 0), localTransform);
            // These are the object's local axes expressed in world space. TransformNormal ignores
            // the translation part, but the scale still stretches these axes.
            Vector3 VectorX = Vector3.TransformNormal(new Vector3(1, 0, 0), localTransform);
            Vector3 VectorZ = Vector3.TransformNormal(new Vector3(0, 0, 1), localTransform);

            // Calculate rotation for new location
            Quaternion QuatX = Quaternion.RotationAxis(VectorX, Delta.X);
            Quaternion QuatY = Quaternion.RotationAxis(VectorY, Delta.Y);
            Quaternion QuatZ = Quaternion.RotationAxis(VectorZ, Delta.Z);

            // Composing onto the existing orientation makes each delta accumulate on top of the
            // current rotation instead of replacing it.
            orientation *= QuatX * QuatY * QuatZ;
            rotationMatrix = Matrix.RotationQuaternion(orientation);

            // Normalize when necessary
            normalizationAccumulator++;
            // The counter is never reset here, so once the threshold is reached the quaternion is
            // normalized on every later call. The matrix has already been built from the
            // unnormalized value for this call.
            if (normalizationAccumulator >= NORMALIZE_THRESHOLD )
                orientation.Normalize();

            rotation = ExtractRotation(rotationMatrix);
            SetDirty();
        }

        /// <summary>
        /// Rotate function for 3d objects
        /// </summary>
        /// <param name="DeltaX">This is relative rotation around x axis in euler angles</param>
        /// <param name="DeltaY">This is relative rotation around y axis in euler angles</param>
        /// <param name="DeltaZ">This is relative rotation around z axis in euler angles</param>
        public virtual void RotateRelative(float DeltaX, float DeltaY, float DeltaZ)
        {
            RotateRelative(new Vector3(DeltaX, DeltaY, DeltaZ));
        }

        /// <summary>
        /// This updates stateversion.
        /// </summary>
        protected void SetDirty()
        {
            // This wraps before reaching int.MaxValue. The sequence goes from MaxValue-1 to
            // MinValue, which avoids overflow in a checked context.
            stateVersion++;
            if (stateVersion == int.MaxValue)
                stateVersion = int.MinValue;
        }


        /// <summary>
        /// Gets specific name of this object
        /// </summary>
        public virtual string Name
        {
            get { return objectName; }
        }

        /// <summary>
        /// This method is central method to respond to and
        /// release executive and system objects.
        /// </summary>
        public virtual void Dispose()
        {
            // Release references held by this object
            if (children != null)
            {
                // The null check on children makes a second Dispose call do nothing.
                device = null;
                parent = null;
                children = null;
            }
        }
    }
}
