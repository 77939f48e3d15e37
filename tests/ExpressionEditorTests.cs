using Softimage.XSIOM;
using Xunit;

public class ExpressionEditorTests : HostTest
{
    [Fact]
    public void MenuOpensTheExpressionEditorOnTheSelectedObjectsExpression()
    {
        Host.AddExpression(Cube.Parameters["posx"], "sphere.posy * 2", Sphere.Parameters["posy"]);
        Host.Select(Cube);
        CustomProperty oEditor = OpenEditor("Edit Expression", "ExpressionEditor");
        Assert.Equal(new[] { "cube|cube|posx|True|sphere.posy * 2|sphere" }, Rows(oEditor));
    }
}
