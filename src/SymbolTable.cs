/*
 * Shares one process-wide map from string keys to integers through a static field.
 */
using System.Collections.Generic;

internal class SymbolTable
{
    internal static Dictionary<string, int> Entries;
}
