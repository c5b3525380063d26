using System.Linq.Expressions;
using Jalsavo.SeltaVex.Helpers;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.SeltaVex;

public class ExpressionHelperTests
{
    public record Item(string Name, int Count, int? Rank);

    private static readonly Item[] Items = [new("alpha", 1, null), new("beta", 5, 2), new("gamma", 9, 3)];

    /// <summary>
    /// Several filter values match if any one does: Count 1 or 9. The null Rank of alpha never
    /// satisfies LessThan 3.
    /// </summary>
    [Theory]
    [InlineData(nameof(Item.Count), ExpressionStringOperations.Equals, new object[] { 1, 9 }, "alpha,gamma")]
    [InlineData(nameof(Item.Count), ExpressionStringOperations.GreaterThanOrEqual, new object[] { 5 }, "beta,gamma")]
    [InlineData(nameof(Item.Rank), ExpressionStringOperations.LessThan, new object[] { 3 }, "beta")]
    [InlineData(nameof(Item.Name), ExpressionStringOperations.StartsWith, new object[] { "al" }, "alpha")]
    [InlineData(nameof(Item.Name), ExpressionStringOperations.NotContains, new object[] { "mm" }, "alpha,beta")]
    public void CreateOperationExpression_SelectsMatchingItems(string propertyName, ExpressionStringOperations operation,
        object[] filterValues, string expected)
    {
        var body = ExpressionHelper.CreateOperationExpression<Item>(propertyName, operation, filterValues)!;
        // Only a body comes back, so its parameter is found by visiting it before the lambda can
        // be built.
        var parameter = new ParameterFinder();
        parameter.Visit(body);

        var filter = Expression.Lambda<Func<Item, bool>>(body, parameter.Parameter!).Compile();

        Assert.Equal(expected, string.Join(",", Items.Where(filter).Select(item => item.Name)));
    }

    [Fact]
    public void CreateOperationExpression_ValueOfOtherType_Throws()
    {
        // The value must have the property's exact type: a long against an int property throws.
        Assert.Throws<InvalidOperationException>(() =>
            ExpressionHelper.CreateOperationExpression<Item>(nameof(Item.Count), ExpressionStringOperations.Equals, 1L));
    }

    private class ParameterFinder : ExpressionVisitor
    {
        public ParameterExpression? Parameter { get; private set; }

        protected override Expression VisitParameter(ParameterExpression node) => Parameter = node;
    }
}
