using System.Runtime.CompilerServices;

// The tests check the engine's internal state (bounding spheres, the renderer's queue).
[assembly: InternalsVisibleTo("Velrenor.Tests")]
