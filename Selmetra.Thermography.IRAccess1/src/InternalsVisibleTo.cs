// The tests reach the internal reader, writer and native-half helpers.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Selmetra.Tests")]
