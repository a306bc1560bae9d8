using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Devart.EntityDeveloper.Vs")]
[assembly: InternalsVisibleTo("Tests")]
