using System.Runtime.CompilerServices;

// The tests drive the editor's internal form and helpers.
[assembly: InternalsVisibleTo("Tests")]
