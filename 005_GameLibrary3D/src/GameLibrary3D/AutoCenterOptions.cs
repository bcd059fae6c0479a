namespace GameLibrary3D {
    /// <summary>
    /// Align options
    /// </summary>
    public enum AutoCenterOptions {
        /// <summary>
        /// The model is centred on its bounding sphere.
        /// </summary>
        BoundingSphere
    }
}
