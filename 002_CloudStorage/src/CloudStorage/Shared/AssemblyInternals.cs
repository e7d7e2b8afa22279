// The net48 tests reach the engines' internal helpers.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CloudStorage.Tests")]
