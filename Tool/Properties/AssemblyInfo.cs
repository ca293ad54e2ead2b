using System.Runtime.CompilerServices;

// The tests drive the editors' controllers through the controls of their views, which are internal.
[assembly: InternalsVisibleTo("Tool.Tests")]
