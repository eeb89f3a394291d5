/*
 * Delegate type that maps a directory SearchResult to a name string.
 */
using System.DirectoryServices;

internal delegate string ResultNameSelector(SearchResult result);
