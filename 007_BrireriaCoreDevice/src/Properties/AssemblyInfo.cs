using System.Runtime.CompilerServices;

// The device tests (tests/Device) exercise the login request and its failure mapping, which are internal.
[assembly: InternalsVisibleTo("Brireria.Tests")]
