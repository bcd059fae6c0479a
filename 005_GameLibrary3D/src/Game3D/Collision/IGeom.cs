using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Game3D.Collision {
    /// <summary>
    /// Shape that can be placed by a matrix and queried for bounds and contacts.
    /// </summary>
    internal interface IGeom {
        Vector3 Position { get; }
        Vector3 Ellipse { get; }
        float BoundingRadius { get; }
        Vector3[] BoundingBox { get; }
        List<ContactPoint> GetContacts(IGeom Geom);
        void Transform(Matrix Transform);
    }
}
