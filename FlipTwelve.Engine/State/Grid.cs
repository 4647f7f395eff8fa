/*
 * Converts flat slot indices of the fixed 4×3 grid to rows and columns, row by row, and rejects
 * indices or columns outside the grid with ArgumentOutOfRangeException.
 */
namespace FlipTwelve.Engine.State;

/// <summary>
/// Die feste 4&times;3-Geometrie: 12 Felder, Index 0..11 zeilenweise von oben
/// links nach unten rechts (<c>index = row * 4 + column</c>).
/// </summary>
public static class Grid
{
    /// <summary>
    /// Size equals Columns * Rows; the index bounds and the row and column arithmetic below rely on
    /// this.
    /// </summary>
    public const int Size = 12;
    public const int Columns = 4;
    public const int Rows = 3;

    public static bool IsValidIndex(int index) => index is >= 0 and < Size;

    public static int ColumnOf(int index)
    {
        EnsureValidIndex(index);
        // Example: index 7 gives column 7 % 4 = 3 and row 7 / 4 = 1.
        return index % Columns;
    }

    public static int RowOf(int index)
    {
        EnsureValidIndex(index);
        return index / Columns;
    }

    /// <summary>Die drei Feld-Indizes derselben Spalte.</summary>
    public static int[] ColumnIndices(int column)
    {
        if (column is < 0 or >= Columns)
            throw new ArgumentOutOfRangeException(nameof(column), column, $"Spalten liegen zwischen 0 und {Columns - 1}.");
        var indices = new int[Rows];
        for (var r = 0; r < Rows; r++)
        {
            // Stepping down one row adds Columns, so column 2 yields 2, 6, 10.
            indices[r] = r * Columns + column;
        }
        return indices;
    }

    private static void EnsureValidIndex(int index)
    {
        if (!IsValidIndex(index))
            throw new ArgumentOutOfRangeException(nameof(index), index, $"Rasterindizes liegen zwischen 0 und {Size - 1}.");
    }
}
