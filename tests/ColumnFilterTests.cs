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
        Assert.Equal(!inMatch, new ColumnFilter(inValue, typeof(string), true, inOperator).Match(inCell));
    }

    [Fact]
    public void ValuesOfAnotherTypeAlwaysPassAndTheTextNamesTheFilter()
    {
        ColumnFilter oFilter = new ColumnFilter("5", typeof(string), true, FilterOperator.IsBigger);
        Assert.True(oFilter.Match(2.0));
        Assert.True(oFilter.Match(true));
        Assert.Equal("is not bigger than 5", oFilter.ToString());
        Assert.Equal("is smaller or equal than 5", new ColumnFilter("5", typeof(string), false, FilterOperator.IsSmallerOrEqual).ToString());
    }
}
