using System;

namespace Ixvozo {
    /// <summary>
    /// Implemented by objects drawn each frame.
    /// </summary>
    internal interface IRenderable {
        void Render();
    }
    internal interface IUpdatable {
        /// <summary>
        /// DeltaT is the time elapsed since the previous update.
        /// </summary>
        void Update(float DeltaT);
    }
    internal interface IEntity : IDisposable {
        string Name { get; }
    }
}
