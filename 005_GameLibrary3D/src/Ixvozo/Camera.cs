namespace Ixvozo
{
    using System;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// This base class represents a camera in 3d space.
    /// It's a special kind of object with all the trappings
    /// </summary>
    internal class Camera : Object3D, IUpdatable, IRenderable
    {

        #region Class Member Variables

        /// <summary>
        /// This special matrix defines the conversion from world
        /// space to our view space
        /// </summary>
        protected Matrix viewMatrix;

        /// <summary>
        /// This special matrix defines the conversion from
        /// view space to projection space. This maps our coordinate
        /// system to a viewable canvas of X and Y position co-ordinates
        /// ranging from -1 to +1, and a Z value from 0 to 1.
        /// </summary>
        protected Matrix projectionMatrix;

        /// <summary>
        /// This is the up vector. This is the vector that
        /// corresponds to the up direction in the finally view space
        /// This vector is set to y-axis by default
        /// </summary>
        protected Vector3 upVector = new Vector3(0, 1, 0);

        /// <summary>
        /// This is the look at position. This is the position in world
        /// coordinates towards which the camera is pointing
        /// </summary>
        private Vector3 lookAtPosition;

        /// <summary>
        /// This is the closest 3D object distance from
        /// The viewer's eye that will be worth rendering
        /// This value is used for object late culling and
        /// speed optimizations
        /// </summary>
        protected float nearClippingDistance = 0.25f;

        /// <summary>
        /// This is the furthest 3D object distance from
        /// The viewer's eye that will be worth rendering
        /// This value is used for object early culling and
        /// speed optimizations
        /// </summary>
        protected float farClippingDistance = 1500;

        /// <summary>
        /// This is the angle, in radians, of the viewer's "cone of vision"
        /// The wider this angle is, the more they can see.
        /// </summary>
        protected float viewingAngle = (float)Math.PI * 0.25f;

        /// <summary>
        /// This is the screen's viewing aspect ratio.
        /// This value is used for FOV calculation
        /// </summary>
        protected float aspectRatio = 1.33f;

        /// <summary>
        /// This is the frustrum planes used for culling
        /// </summary>
        protected Plane[] frustumPlanes;

        /// <summary>
        /// This is set by Follow and cleared at the end of every Update. Follow must therefore be
        /// called again each frame to keep the camera locked to the target.
        /// </summary>
        protected bool isFollowing;

        #endregion

        #region Public Interface

        /// <summary>
        /// The default c'tor
        /// </summary>
        public Camera(Device OutputDevice) :
            base(OutputDevice)
        {
            // Create view matrix
            viewMatrix = Matrix.LookAtLH(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f), upVector);

            // Create frustum culling planes
            frustumPlanes = new Plane[6];

            // Update all matricies and values necessary
            UpdateProjectionMatrix();
            // This must run after UpdateProjectionMatrix because the frustum planes are extracted
            // from view × projection.
            UpdateFrustum();
        }

        /// <summary>
        /// This is gets and sets the nearclippingdistance.
        /// When this value is changed, the projection matrix
        /// is updated to represent this value.
        /// </summary>
        public virtual float NearClippingDistance
        {
            get { return nearClippingDistance; }
            set
            {
                nearClippingDistance = value;
                // The frustum is not rebuilt here. Culling keeps using the old planes until the
                // next Update.
                UpdateProjectionMatrix();
            }
        }

        /// <summary>
        /// This is gets and sets the farclippingdistance.
        /// When this value is changed, the projection matrix
        /// is updated to represent this value.
        /// </summary>
        public virtual float FarClippingDistance
        {
            get { return farClippingDistance; }
            set
            {
                farClippingDistance = value;
                UpdateProjectionMatrix();
            }
        }

        /// <summary>
        /// This is gets and sets the aspectratio.
        /// When this value is changed, the projection matrix
        /// is updated to represent this value.
        /// </summary>
        public virtual float AspectRatio
        {
            get { return aspectRatio; }
            set
            {
                aspectRatio = value;
                UpdateProjectionMatrix();
            }
        }

        /// <summary>
        /// This is gets and sets the viewing angle.
        /// When this value is changed, the projection matrix
        /// is updated to represent this value.
        /// </summary>
        public virtual float ViewingAngle
        {
            get { return viewingAngle; }
            set 
            {
                viewingAngle = value;
                UpdateProjectionMatrix();
            }
        }         
        /// <summary>
        /// This exposes the projection matrix to help
        /// determine the screen coordinates of 3D points
        /// </summary>
        public Matrix ProjectionMatrix
        {
            get { return projectionMatrix; }
        }
        /// <summary>
        /// Returns this objects current view matrix.
        /// </summary>
        public Matrix ViewMatrix
        {
            get { return viewMatrix; }
        }

        /// <summary>
        /// Sets the camera behind and facing the given
        /// target object, a given distance.
        /// The camera will then behave as a "third person"
        /// camera
        /// </summary>
        /// <param name="Target">This is the target object to "follow"</param>
        public void Follow(Object3D Target, Vector3 Offset)
        {
            // Reset immediate vectors
            this.upVector = Vector3.TransformNormal(new Vector3(0, 1, 0), Target.RotationMatrix);
            // The camera takes on the target's rotation, so the view also rolls when the target
            // rolls.
            this.Rotate(Target.Rotation);

            // The look-at point is raised along the target's local up axis by Offset.Y.
            this.lookAtPosition = Target.Position + Vector3.TransformCoordinate(new Vector3(0, Offset.Y, 0), Target.RotationMatrix);
            // The camera is placed at the full rotated Offset from that raised point. For example,
            // with no rotation, a target at the origin and an Offset of (0,2,-5), the camera looks
            // at (0,2,0) from (0,4,-5).
            this.Move(lookAtPosition + Vector3.TransformCoordinate(Offset, Target.RotationMatrix));
            isFollowing = true;
        }

        /// <summary>
        /// This points the camera towards any arbitrary location given
        /// </summary>
        /// <param name="TargetVector">
        /// TargetPosition specifies a position in world space to turn
        /// the camera and point towards
        /// </param>
        public void PointAt(Vector3 TargetVector)
        {
            // This is the vector we need
            Vector3 Direction = TargetVector - position;
            // The -Y sign gives a positive pitch when the target is below the camera, matching the
            // X-axis rotation sign in Rotate. Roll is always set to zero.
            double pitch = Math.Atan2(-Direction.Y,
                Math.Sqrt(Direction.X * Direction.X + Direction.Z * Direction.Z));
            double yaw = Math.Atan2(Direction.X, Direction.Z);
            Rotate((float)pitch, (float)yaw, 0.0f);
        }

        /// <summary>
        /// This points the camera towards any arbitrary location given
        /// </summary>
        /// <param name="TargetVector">
        /// TargetPosition specifies a position in world space to turn
        /// the camera and point towards
        /// </param>
        public void PointAt(float X, float Y, float Z)
        {            
            PointAt(new Vector3(X,Y,Z));
        }

        /// <summary>
        /// This method clamps the value that we're rotating or spinning
        /// by so that it doesn't overflow
        /// </summary>
        /// <param name="Value">
        /// This is the value that we need to clamp
        /// </param>
        /// <returns>
        /// The value that it returns has way less chance of overflow since
        /// we're clamping it to at most 2 PI.
        /// </returns>
        private double ClampRotation(double Value)
        {
            // This only subtracts one full turn. Inputs of 4π or more, or below -π, are not
            // brought fully into range.
            if (Value >= Math.PI * 2)
            {
                Value -= Math.PI * 2;
            }

            // Results lie in [-π, π). For example, 3π/2 gives -π/2.
            if (Value < Math.PI)
            {
                return Value;
            }
            else
            {
                return -(Math.PI - (Value - Math.PI));
            }

        }
        /// <summary>
        /// This method updates the projection matrix so that
        /// we don't waste time recalculating it during each pass
        /// </summary>
        private void UpdateProjectionMatrix()
        {

            projectionMatrix = Matrix.PerspectiveFovLH(viewingAngle, aspectRatio,
                nearClippingDistance, farClippingDistance);
        }

        /// <summary>
        /// This method creates the 6 culling frustum planes
        /// based on our view and projection matrices.
        /// </summary>
        private void UpdateFrustum()
        {
            // The plane extraction below reads the combined matrix's columns, using the
            // Gribb/Hartmann method. It requires row-vector matrices, which Direct3D uses, in the
            // view × projection order.
            Matrix ViewProjectionMatrix = viewMatrix * projectionMatrix;

            // Here's the left clipping plane
            frustumPlanes[0].A = ViewProjectionMatrix.M14 + ViewProjectionMatrix.M11;
            frustumPlanes[0].B = ViewProjectionMatrix.M24 + ViewProjectionMatrix.M21;
            frustumPlanes[0].C = ViewProjectionMatrix.M34 + ViewProjectionMatrix.M31;
            frustumPlanes[0].D = ViewProjectionMatrix.M44 + ViewProjectionMatrix.M41;

            // Here's the right clipping plane
            frustumPlanes[1].A = ViewProjectionMatrix.M14 - ViewProjectionMatrix.M11;
            frustumPlanes[1].B = ViewProjectionMatrix.M24 - ViewProjectionMatrix.M21;
            frustumPlanes[1].C = ViewProjectionMatrix.M34 - ViewProjectionMatrix.M31;
            frustumPlanes[1].D = ViewProjectionMatrix.M44 - ViewProjectionMatrix.M41;

            // Here's the top clipping plane
            frustumPlanes[2].A = ViewProjectionMatrix.M14 - ViewProjectionMatrix.M12;
            frustumPlanes[2].B = ViewProjectionMatrix.M24 - ViewProjectionMatrix.M22;
            frustumPlanes[2].C = ViewProjectionMatrix.M34 - ViewProjectionMatrix.M32;
            frustumPlanes[2].D = ViewProjectionMatrix.M44 - ViewProjectionMatrix.M42;

            // Here's the bottom clipping plane
            frustumPlanes[3].A = ViewProjectionMatrix.M14 + ViewProjectionMatrix.M12;
            frustumPlanes[3].B = ViewProjectionMatrix.M24 + ViewProjectionMatrix.M22;
            frustumPlanes[3].C = ViewProjectionMatrix.M34 + ViewProjectionMatrix.M32;
            frustumPlanes[3].D = ViewProjectionMatrix.M44 + ViewProjectionMatrix.M42;

            // Here's the front clipping plane
            frustumPlanes[4].A = ViewProjectionMatrix.M13;
            frustumPlanes[4].B = ViewProjectionMatrix.M23;
            frustumPlanes[4].C = ViewProjectionMatrix.M33;
            frustumPlanes[4].D = ViewProjectionMatrix.M43;

            // Here's the back clipping plane
            frustumPlanes[5].A = ViewProjectionMatrix.M14 - ViewProjectionMatrix.M13;
            frustumPlanes[5].B = ViewProjectionMatrix.M24 - ViewProjectionMatrix.M23;
            frustumPlanes[5].C = ViewProjectionMatrix.M34 - ViewProjectionMatrix.M33;
            frustumPlanes[5].D = ViewProjectionMatrix.M44 - ViewProjectionMatrix.M43;

            // Normalize the frustum planes data.
            for (int i = 0; i < 6; i++)
                frustumPlanes[i] = Plane.Normalize(frustumPlanes[i]);

        }

        /// <summary>
        /// This method calculates the distance of a location
        /// from the camera, using the cached front frustum plane
        /// </summary>
        /// <param name="Location">
        /// This is the vector that we need to find the distance of
        /// </param>
        /// <returns>
        /// The distance of the location from the camera
        /// </returns>
        public float GetDistanceFromCamera(Vector3 Location)
        {

            // The near plane passes through the near clip distance, so adding it back gives the
            // depth measured from the eye along the view direction.
            return frustumPlanes[4].Dot(Location) + nearClippingDistance;
        }

        /// <summary>
        /// This method calculates the frustum from our cached
        /// 6 frustum planes
        /// </summary>
        /// <param name="Center">
        /// This is the center point for the sphere that we're checking
        /// the visibility of
        /// </param>
        /// <param name="Radius">
        /// This is the radius of that sphere
        /// </param>
        /// <returns>
        /// This is one of the two returns - if the object is outside
        /// the planes, we return false to cull it. Otherwise, we return
        /// true to render it
        /// </returns>
        public bool IsObjectVisible(Vector3 Center, float Radius)
        {
            // For this specific object, find the distance from each culling plane. If the sphere
            // lies completely behind any plane, the object is not visible
            for (int i = 0; i < 6; i++)
            {
                //
                // Calculate the distance of this bounding sphere from this frustum plane
                //
                if (frustumPlanes[i].Dot(Center) + Radius < 0.0f)
                {
                    // For this one object, return false because it's the only and only output that
                    // we're ever going to get for this fuction for this iteration in the object list
                    return false;
                }
            }
            

            // We checked out. Next object
            return true;
        }

        /// <summary>
        /// This method calculates the frustum from our cached
        /// 6 frustum planes
        /// </summary>
        /// <param name="Points">
        /// This is the array of points that we need to cull against.
        /// </param>
        /// <returns>
        /// This is one of the two returns - if the object is outside
        /// the planes, we return false to cull it. Otherwise, we return
        /// true to render it
        /// </returns>
        public bool IsObjectVisible(params Vector3[] Points)
        {

            // Assume the entire object is in view
            for (int i = 0; i < 6; i++)
            {
                // Assume each individual point is not visible unitill it's proven otherwise
                bool PointVisible = false;
                // Each plane needs at least one point strictly in front of it. With an empty
                // array, no point passes, so the method returns false.
                for (int ii = 0; ii < Points.Length && PointVisible == false; ii++)
                {
                    float value = frustumPlanes[i].Dot(Points[ii]);

                    // If the result of value is greater than 0, that means that point is
                    // in front of this culling plane, and we can render it
                    PointVisible = (value > 0.0f);
                }

                // If at least one of the vertices is in front of
                // this culling plane, then we continue and go on our merry way
                if (!PointVisible)
                {
                
                    // For this one object, return false because it's the only and only output that
                    // we're ever going to get for this fuction for this iteration in the object list
                    return false;
                }
            }

            // We checked out. Next object
            return true;
        }

        /// <summary>
        /// This method calculates the frustum from our cached
        /// 6 frustum planes, with the sphere object
        /// </summary>
        public bool IsObjectVisible(BoundingSphere sphere)
        {
            return IsObjectVisible(
                sphere.CenterPoint, sphere.Radius);
        }

        #region Rendering Loop

        /// <summary>
        /// The update method, updates the view matrix and the
        /// culling frustum of the camera
        /// </summary>
        /// <param name="DeltaT">The time since the last rendered frame</param>
        public void Update(float DeltaT)
        {
            // When following, Follow has already set up and lookAtPosition, and they are used
            // unchanged here.
            if (!isFollowing)
            {
                // Initialize immediate vectors
                upVector = Vector3.TransformCoordinate(new Vector3(0, 1, 0), rotationMatrix);
                // TransformCoordinate with the rotation matrix alone applies no translation, so
                // this is the unit forward axis added to the position.
                lookAtPosition = Position + Vector3.TransformCoordinate(new Vector3(0, 0, 1), rotationMatrix);
            }
            // Do matrix calculations
            viewMatrix = Matrix.LookAtLH(Position, 
                lookAtPosition, upVector);

            UpdateFrustum();

            isFollowing = false;
        }
        #endregion

        #region Rendering Code

        /// <summary>
        /// Draws the object
        /// </summary>
        public void Render()
        {
            // Update view and projection matrix
            device.Transform.View = viewMatrix;
            // Render only pushes the matrices built by Update. Update must run first in each
            // frame, otherwise the previous frame's view is used.
            device.Transform.Projection = projectionMatrix;

        }
        #endregion

        #endregion

    }
}
