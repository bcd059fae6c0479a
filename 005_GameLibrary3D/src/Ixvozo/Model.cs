/*
 * Wraps a Direct3D mesh as an Object3D that the scene can update and draw. The factory methods
 * build or load a mesh and pass it to the constructor, which measures the bounding radius from the
 * vertex buffer. Update moves the model by its velocity each frame, Render draws it with its world
 * matrix, and Dispose releases the mesh.
 */
namespace Ixvozo
{
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// A 3D object drawn from a mesh. Its bounding radius is measured from the mesh's vertices.
    /// Update applies its steady movement (Velocity, units per second).
    /// </summary>
    internal class Model : Object3D, IUpdatable, IRenderable
    {
        private Mesh mesh;

        public Model(Device OutputDevice, Mesh Source) :
            base(OutputDevice)
        {
            mesh = Source;
            // A lock with offset and size 0 maps the whole vertex buffer, read-only, so every
            // vertex can be walked to find the radius.
            using (GraphicsStream vertexData = mesh.VertexBuffer.Lock(0, 0, LockFlags.ReadOnly))
            {
                Vector3 center;
                boundingRadius = Geometry.ComputeBoundingSphere(vertexData, mesh.NumberVertices, mesh.VertexFormat, out center);
                mesh.VertexBuffer.Unlock();
            }
            Scale(scale);
            stateVersion = 0;
        }

        public static Model Sphere(Device OutputDevice, float Radius, int Slices, int Stacks)
        {
            return new Model(OutputDevice, Mesh.Sphere(OutputDevice, Radius, Slices, Stacks));
        }

        public static Model Box(Device OutputDevice, float Width, float Height, float Depth)
        {
            return new Model(OutputDevice, Mesh.Box(OutputDevice, Width, Height, Depth));
        }

        public static Model Cylinder(Device OutputDevice, float Radius1, float Radius2, float Length, int Slices, int Stacks)
        {
            return new Model(OutputDevice, Mesh.Cylinder(OutputDevice, Radius1, Radius2, Length, Slices, Stacks));
        }

        public static Model FromFile(Device OutputDevice, string Filename)
        {
            return new Model(OutputDevice, File.ModelFile.Load(OutputDevice, Filename));
        }

        public Mesh Mesh
        {
            get { return mesh; }
        }

        public void Update(float DeltaT)
        {
            // The move is velocity scaled by the frame time: Velocity (2, 0, 0) with DeltaT 0.5
            // moves the model 1 unit along X. A zero velocity skips the move.
            if (velocity != Vector3.Empty)
                MoveRelative(Vector3.Multiply(velocity, DeltaT));
        }

        public void Render()
        {
            // The device's world transform is shared by everything drawn, so it is set just before
            // this draw. Only subset 0 of the mesh is drawn.
            device.Transform.World = WorldMatrix;
            mesh.DrawSubset(0);
        }

        public override void Dispose()
        {
            if (mesh != null)
            {
                mesh.Dispose();
                mesh = null;
            }
            base.Dispose();
        }
    }
}
