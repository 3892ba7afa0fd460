using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DranoBex.Runtime.Tests")]
