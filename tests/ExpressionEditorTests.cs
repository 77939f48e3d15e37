/*
 * Opens the expression editor from the Edit Expression menu item and checks several things. Its
 * grid lists the selection's expressions and is re-read for each search type. Definition and
 * active edits in the grid are written back to the expression. Buttons act on the displayed row
 * when a filter is on, and the chooser shows or hides columns. Each row holds a hidden first
 * field, then object, parameter, active flag, definition and target objects.
 */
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

    [Fact]
    public void GetExpressionsReadsEachSearchTypeAgain()
    {
        Host.AddExpression(Cube.Parameters["posx"], "sphere.posy", Sphere.Parameters["posy"]);
        Host.AddExpression(Sphere.Parameters["rotx"], "cube.roty", Cube.Parameters["roty"]);
        Host.AddExpression(Host.AddObject("transient", "null").Parameters["posx"], "cube.posz", Cube.Parameters["posz"]);
        Host.AddExpression(Host.AddObject("null1", "null").Parameters["posx"], "1");
        Host.Select(Cube);
        CustomProperty oEditor = OpenEditor("Edit Expression", "ExpressionEditor");
        // Search types 1 to 3 widen the list in steps. First comes sphere, whose expression reads
        // cube; then cube and sphere; then also null1, whose expression has no target. The object
        // named transient is never listed.
        Assert.Equal(new object[] { "cube" }, Column(oEditor, 1));
        string[][] oExpected = { new[] { "sphere" }, new[] { "cube", "sphere" }, new[] { "cube", "sphere", "null1" } };
        for (int i = 1; i <= 3; i++)
        {
            Host.ChangeParameter(oEditor, "SearchType", i);
            Host.PressButton(oEditor, "Refresh");
            Assert.Equal(oExpected[i - 1], Column(oEditor, 1));
        }
    }

    [Fact]
    public void DefinitionAndActiveTypedInTheGridReachTheExpression()
    {
        Expression oExpr = Host.AddExpression(Cube.Parameters["posx"], "sphere.posy * 2", Sphere.Parameters["posy"]);
        Host.Select(Cube);
        CustomProperty oEditor = OpenEditor("Edit Expression", "ExpressionEditor");
        Host.EditCell(oEditor, "Grid", 4, 0, "sphere.posy * 3");
        // Column 4 is the definition and column 3 is the active flag.
        Host.EditCell(oEditor, "Grid", 3, 0, false);
        Assert.Equal("sphere.posy * 3", oExpr.Parameters["Definition"].Value);
        Assert.Equal(false, oExpr.Parameters["Active"].Value);
    }

    [Fact]
    public void SelectObjectsAndTargetsOfTheRowShownUnderAFilter()
    {
        X3DObject oNull = Host.AddObject("null1", "null");
        Host.AddExpression(Cube.Parameters["posx"], "null1.posy", oNull.Parameters["posy"]);
        Host.AddExpression(Sphere.Parameters["posx"], "cube.posy * 2", Cube.Parameters["posy"]);
        Host.Select(Cube, Sphere);
        CustomProperty oEditor = OpenEditor("Edit Expression", "ExpressionEditor");
        // After filtering column 1 to sphere, row 0 is sphere's expression. So SelectObjs selects
        // sphere and SelectTargets selects cube, the object its definition reads.
        Filter(oEditor, 1, "sphere");
        SelectCells(oEditor, 2, 0);
        Host.PressButton(oEditor, "SelectObjs");
        Assert.Equal(new object[] { Sphere }, Host.Application.Selection);
        Host.PressButton(oEditor, "SelectTargets");
        Assert.Equal(new object[] { Cube }, Host.Application.Selection);
    }

    [Fact]
    public void ColumnsListHidesAndShowsGridColumns()
    {
        Host.Select(Cube);
        CustomProperty oEditor = OpenEditor("Edit Expression", "ExpressionEditor");
        PPGItem oGridItem = oEditor.PPGLayout["Grid"];
        Assert.Equal("0;1;1;1;1;0", oGridItem.GetAttribute("ShowColumns"));
        // Only the listed columns are shown, and the first column stays hidden.
        Host.ChangeParameter(oEditor, "ColumnsChooser", "Object;Definition;Targets");
        Assert.Equal("0;1;0;0;1;1", oGridItem.GetAttribute("ShowColumns"));
    }
}
