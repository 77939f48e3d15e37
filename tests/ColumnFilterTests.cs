/*
 * Checks ColumnFilter matching for each operator on strings, with and without exclude, its
 * handling of cells whose type differs from the filter's, its display text, and value ordering for
 * int and bool cells.
 */
using Xunit;

public class ColumnFilterTests
{
    [Theory]
    [InlineData(FilterOperator.Equals, "cube", "cube", true)]
    [InlineData(FilterOperator.IsBigger, "zz", "abc", true)]
    [InlineData(FilterOperator.IsBiggerOrEqual, "zz", "ab", true)]
    [InlineData(FilterOperator.IsSmaller, "zz", "a", true)]
    [InlineData(FilterOperator.IsSmallerOrEqual, "zz", "ab", true)]
    [InlineData(FilterOperator.Contains, "Ub", "cube", false)]
    public void OperatorsMatchStringsAndExcludeInverts(FilterOperator inOperator, string inValue, string inCell, bool inMatch)
    {
        Assert.Equal(inMatch, new ColumnFilter(inValue, typeof(string), false, inOperator).Match(inCell));
        // For every row, the exclude flag must give the opposite result.
        Assert.Equal(!inMatch, new ColumnFilter(inValue, typeof(string), true, inOperator).Match(inCell));
    }

    [Fact]
    public void ValuesOfAnotherTypeAlwaysPassAndTheTextNamesTheFilter()
    {
        ColumnFilter oFilter = new ColumnFilter("5", typeof(string), true, FilterOperator.IsBigger);
        // A string filter lets a double and a bool through, even with exclude set.
        Assert.True(oFilter.Match(2.0));
        Assert.True(oFilter.Match(true));
        Assert.Equal("is not bigger than 5", oFilter.ToString());
        Assert.Equal("is smaller or equal than 5", new ColumnFilter("5", typeof(string), false, FilterOperator.IsSmallerOrEqual).ToString());
    }

    [Fact]
    public void IntAndBoolColumnsAreFilteredAndSortedByValue()
    {
        Assert.False(new ColumnFilter(5, typeof(int), false, FilterOperator.IsBigger).Match(4));
        Assert.False(new ColumnFilter(5, typeof(int), false, FilterOperator.Equals).Match(6));
        Assert.False(new ColumnFilter(true, typeof(bool), false, FilterOperator.Equals).Match(false));
        RowComparer oComparer = new RowComparer(new XSIDataColumn("Count", false, typeof(int)));
        // 2 comes before 10, so int cells compare as numbers, not as text.
        Assert.Equal(-1, oComparer.Compare(new XSIDataRow(new object[] { 2 }, 0), new XSIDataRow(new object[] { 10 }, 1)));
    }
}
