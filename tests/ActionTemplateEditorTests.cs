/*
 * Drives the action and template editors through the host as a user would: select the source,
 * click the menu item, edit grid cells and remove filtered rows. The scene data is checked after
 * each step.
 */
using Softimage.XSIOM;
using Xunit;

public class ActionTemplateEditorTests : HostTest
{
    [Fact]
    public void ActionEditorListsEditsAndDeletesTheItemsShown()
    {
        ActionSource oAction = Host.AddActionSource("Action1");
        AnimationSourceItem oStatic = Host.AddActionItem(oAction, "cube.posx", new StaticSource(1.5));
        AnimationSourceItem oCurve = Host.AddActionItem(oAction, "cube.posy", new FCurve());
        Host.AddActionItem(oAction, "cube.posz", new Expression("cube.posx + 1"));
        Host.Select(oAction);
        CustomProperty oEditor = OpenEditor("Edit Action", "ActionEditor");
        Assert.Equal(new[] { "True|cube.posx|StaticSource|1.5", "True|cube.posy|FCurve|FCurve", "True|cube.posz|Expression|cube.posx + 1" }, Rows(oEditor));

        Host.EditCell(oEditor, "Grid", 3, 0, "2.5");
        Host.EditCell(oEditor, "Grid", 1, 1, "cube.rotx");
        Assert.Equal(2.5, ((StaticSource)oStatic.Source).Value);
        Assert.Equal("cube.rotx", oCurve.Target);

        // Filtering column 2, the type, on "Expression" leaves only the third item, so row 0 of
        // the view is that item and only it is removed.
        Filter(oEditor, 2, "Expression");
        SelectCells(oEditor, -1, 0);
        Host.PressButton(oEditor, "Remove");
        Assert.Equal(new[] { oStatic, oCurve }, oAction.SourceItems);
    }

    [Fact]
    public void TemplateEditorListsEditsAndDeletesTheRulesShown()
    {
        MixerTemplate oTemplate = Host.AddMixerTemplate("Template1", "c", "x", "a", "y", "b", "x", "d", "x");
        Host.Select(oTemplate);
        CustomProperty oEditor = OpenEditor("Edit Template", "TemplateEditor");
        Assert.Equal(new[] { "c|x", "a|y", "b|x", "d|x" }, Rows(oEditor));

        Host.EditCell(oEditor, "Grid", 0, 1, "e");
        Assert.Equal(new[] { "e", "y" }, oTemplate.Rules[1]);

        // Filtering column 1 on "x" shows c|x, b|x and d|x. Rows 0 and 2 of that view remove c|x
        // and d|x, and afterwards the filter still hides e|y.
        Filter(oEditor, 1, "x");
        SelectCells(oEditor, -1, 0, -1, 2);
        Host.PressButton(oEditor, "Remove");
        Assert.Equal(new[] { new[] { "e", "y" }, new[] { "b", "x" } }, oTemplate.Rules);
        Assert.Equal(new[] { "b|x" }, Rows(oEditor));
    }
}
