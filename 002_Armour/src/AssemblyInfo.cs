using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: System.Reflection.AssemblyVersion("5.6.1.0")]
