using System.Runtime.CompilerServices;

// Die Modell-Tests rufen ClassGlobalFunction und ClassDataSetTrace (internal) direkt auf
[assembly: InternalsVisibleTo("MPI.Tests")]
