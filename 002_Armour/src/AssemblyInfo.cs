using System.Reflection;

[assembly: AssemblyVersion("5.6.1.0")]
