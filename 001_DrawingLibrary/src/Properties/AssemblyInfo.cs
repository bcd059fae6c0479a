using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Velrenor.Tests")]
