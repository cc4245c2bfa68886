using System.Runtime.CompilerServices;

// The add-on's tests reach its internal classes (the assistant's launcher, panel and host client).
[assembly: InternalsVisibleTo("Draroro.Sage200.Tests")]
