/*
 * Drives the DataBindingTest property through the test host the way a user would: it selects
 * objects, presses buttons, changes parameters and edits grid cells, then checks the grid, the
 * parameters and the scene objects. Every test opens the property with Open, which loads the
 * current selection into the grid. Later selection changes are loaded only when a test presses
 * PushValues again. Cell, Column and EditCell address the grid by column first, then by row.
 */
using System.Linq;
using Softimage.XSIOM;
using Xunit;

/// <summary>
/// The DataBindingTest property and, through it, the binder's paging, sorting, filters, search
/// and replace, undo and redo, column moves and slide edit.
/// </summary>
public class DataBindingTests : HostTest
{
    /// <summary>
    /// Selects the given items, adds the property under the scene root, inspects it, and presses
    /// PushValues so the grid holds rows before the caller reads it.
    /// </summary>
    private CustomProperty Open(params object[] inSelection)
    {
        Host.Select(inSelection);
        CustomProperty oProp = (CustomProperty)Root.AddProperty("DataBindingTest", false, "DataBindingTest");
        Host.Application.ExecuteCommand("InspectObj", new object[] { oProp, "", "DataBindingTest", 5, false });
        Host.PressButton(oProp, "PushValues");
        return oProp;
    }

    [Fact]
    public void GetValuesFromSelectionListsTheObjectsAndCellEditsReachThem()
    {
        Sphere.Parameters["posy"].Value = 2.5;
        Sphere.Properties["visibility"].Parameters["viewvis"].Value = false;
        // Three items are selected, but only the two objects give rows. The columns are Name, Type
        // and visibility, then position, rotation and scale, each as X, Y, Z.
        CustomProperty oProp = Open(Cube, Sphere, Host.AddExpression(Cube.Parameters["posz"], "1"));
        Assert.Equal(new[] { "cube|polymsh|True|0|0|0|0|0|0|1|1|1", "sphere|polymsh|False|0|2.5|0|0|0|0|1|1|1" }, Rows(oProp));
        Host.EditCell(oProp, "TestGrid", 0, 0, "box");
        // The typed value is stored rounded to three decimals, so 1.23456 becomes 1.235.
        Host.EditCell(oProp, "TestGrid", 3, 1, "1.23456");
        // Text that is not a number leaves PosY at 2.5, and the cell shows that old value.
        Host.EditCell(oProp, "TestGrid", 4, 1, "abc");
        Assert.Equal("box", Cube.Name);
        Assert.Equal(1.235, Sphere.Parameters["posx"].Value);
        Assert.Equal(2.5, Sphere.Parameters["posy"].Value);
        Assert.Equal(2.5, Cell(oProp, 4, 1));
    }

    [Fact]
    public void PagingKeepsThePageSizeAndClampsThePage()
    {
        // Seventy nulls are named o00 to o69, so each row index can be read off its name.
        X3DObject[] oObjs = Enumerable.Range(0, 70).Select(i => Host.AddObject("o" + i.ToString("00"), "null")).ToArray();
        CustomProperty oProp = Open(oObjs);
        Assert.Equal(20, oProp.Parameters["DisplayItems"].Value);
        Host.ChangeParameter(oProp, "DisplayItems", 30);
        // At 30 rows a page, two presses reach page 3, which holds only o60 to o69.
        Host.PressButton(oProp, "NextPage");
        Host.PressButton(oProp, "NextPage");
        Assert.Equal(new object[] { "o60", "o61" }, Column(oProp, 0).Take(2));
        Host.PressButton(oProp, "PreviousPage");
        Assert.Equal(2, oProp.Parameters["CurPage"].Value);
        Assert.Equal(new object[] { "o30", "o59" }, new[] { Cell(oProp, 0, 0), Cell(oProp, 0, 29) });
        // Page 9 is clamped to the last page, 3, and that page number is kept when the size
        // changes: page 3 of 10-row pages starts at index 20, which is o20.
        Host.ChangeParameter(oProp, "CurPage", 9);
        Host.ChangeParameter(oProp, "DisplayItems", 10);
        Assert.Equal("o20", Cell(oProp, 0, 0));
        // At 25 rows a page, page 3 starts at o50 and holds only the remaining 20 objects, o50 to
        // o69.
        Host.ChangeParameter(oProp, "DisplayItems", 25);
        Assert.Equal(25, oProp.Parameters["DisplayItems"].Value);
        Assert.Equal(new object[] { "o50", "o69" }, new[] { Cell(oProp, 0, 0), Cell(oProp, 0, 19) });

        // Loading a five-object selection shows its five rows and resets the page to 1.
        Host.Select(oObjs.Take(5).ToArray());
        Host.PressButton(oProp, "PushValues");
        Assert.Equal(new object[] { "o00", "o01", "o02", "o03", "o04" }, Column(oProp, 0));
        Assert.Equal(1, oProp.Parameters["CurPage"].Value);

        // A filter added while on page 3 leaves a single match, so the page falls back to 1 of 1.
        Host.Select(oObjs);
        Host.PressButton(oProp, "PushValues");
        Host.ChangeParameter(oProp, "CurPage", 3);
        Host.ChangeParameter(oProp, "NameFilter", true);
        SelectCells(oProp, 0, -1);
        Host.PressButton(oProp, "GetColumnFilters");
        Host.ChangeParameter(oProp, "NameFilterValue", "o01");
        Host.PressButton(oProp, "AddFilter");
        Assert.Equal(new object[] { "o01" }, Column(oProp, 0));
        Assert.Equal(new object[] { 1, 1 }, new[] { oProp.Parameters["CurPage"].Value, oProp.Parameters["Pages"].Value });
        // Turning the filter off, moving to page 3 and turning it on again still shows o01, not an
        // empty page.
        Host.ChangeParameter(oProp, "NameFilter", false);
        Host.ChangeParameter(oProp, "CurPage", 3);
        Host.ChangeParameter(oProp, "NameFilter", true);
        Assert.Equal(new object[] { "o01" }, Column(oProp, 0));
        // Removing the only filter brings back all 70 objects: 70 rows at 25 a page rounds up to 3
        // pages.
        Host.ChangeParameter(oProp, "NameFilters", "0");
        Host.PressButton(oProp, "RemoveFilter");
        Assert.Equal(3, oProp.Parameters["Pages"].Value);
        // Pages below 1 or above the page count are clamped, to 1 and to 3.
        Host.ChangeParameter(oProp, "CurPage", 0);
        Assert.Equal(1, oProp.Parameters["CurPage"].Value);
        Host.ChangeParameter(oProp, "CurPage", 3);
        Host.ChangeParameter(oProp, "CurPage", 99);
        Assert.Equal(3, oProp.Parameters["CurPage"].Value);
        Host.ChangeParameter(oProp, "NameFilter", false);

        Host.ChangeParameter(oProp, "CurPage", 3);
        // A page size of 0 puts every row on one page starting at o00, but loading 260 objects
        // stops at 250 rows.
        Host.ChangeParameter(oProp, "DisplayItems", 0);
        Assert.Equal(70, Grid(oProp).RowCount);
        Assert.Equal("o00", Cell(oProp, 0, 0));
        Host.Select(Enumerable.Range(0, 260).Select(i => Host.AddObject("p" + i, "null")).ToArray());
        Host.PressButton(oProp, "PushValues");
        Assert.Equal(250, Grid(oProp).RowCount);
    }

    [Fact]
    public void SortSelectedColumnAndSortButtons()
    {
        // The expressions on posx give the expression editor two definitions to sort. Hiding
        // sphere makes the visibility column differ between the two rows.
        Cube.Parameters["posx"].Value = 2.0;
        Sphere.Properties["visibility"].Parameters["viewvis"].Value = false;
        Host.AddExpression(Cube.Parameters["posx"], "sphere.posy");
        Host.AddExpression(Sphere.Parameters["posx"], "cube.posy");
        Host.Select(Cube, Sphere);
        CustomProperty oEditor = OpenEditor("Edit Expression", "ExpressionEditor");
        SelectCells(oEditor, 4, -1);
        // The first press sorts the selected Definition column ascending, and a second press
        // reverses it.
        Host.PressButton(oEditor, "Sort");
        Assert.Equal(new object[] { "cube.posy", "sphere.posy" }, new[] { Cell(oEditor, 4, 0), Cell(oEditor, 4, 1) });
        Host.PressButton(oEditor, "Sort");
        Assert.Equal(new object[] { "sphere.posy", "cube.posy" }, new[] { Cell(oEditor, 4, 0), Cell(oEditor, 4, 1) });

        CustomProperty oProp = Open(Cube, Sphere);
        // Sort2 orders by visibility, so sphere (False) comes before cube. Sort3 pressed twice
        // leaves position X descending, with 2.0 above 0.0.
        Host.PressButton(oProp, "Sort2");
        Assert.Equal(new object[] { "sphere", "cube" }, Column(oProp, 0));
        Host.PressButton(oProp, "Sort3");
        Host.PressButton(oProp, "Sort3");
        Assert.Equal(new object[] { 2.0, 0.0 }, Column(oProp, 3));
    }

    [Fact]
    public void SearchAndReplaceChangesTheSelectedTextCells()
    {
        CustomProperty oProp = Open(Cube, Sphere);
        // Selects the whole Name column plus the first row's Type cell. Every "e" in a name is
        // replaced, so sphere becomes sphErE.
        SelectCells(oProp, 0, -1, 1, 0);
        Host.ChangeParameter(oProp, "EditSearch", "e");
        Host.ChangeParameter(oProp, "EditReplace", "E");
        Host.PressButton(oProp, "SearchReplace");
        Assert.Equal(new[] { "cubE", "sphErE" }, new[] { Cube.Name, Sphere.Name });
        Assert.Equal("polymsh", Cell(oProp, 1, 0));
    }

    [Fact]
    public void FiltersAreAddedShownToggledAndRemoved()
    {
        CustomProperty oProp = Open(Cube, Sphere, Host.AddObject("null1", "null"));
        SelectCells(oProp, 0, -1);
        Host.PressButton(oProp, "GetColumnFilters");
        Assert.Equal("Name", oProp.Parameters["FilterName"].Value);
        // Filters are built from the operator, value and exclude parameters. NameFilters lists
        // each filter as a label followed by its index.
        Host.ChangeParameter(oProp, "NameFilterOperator", "IsBigger");
        Host.ChangeParameter(oProp, "NameFilterValue", "cube");
        Host.PressButton(oProp, "AddFilter");
        Host.ChangeParameter(oProp, "NameFilterExclude", "false");
        Host.ChangeParameter(oProp, "NameFilterOperator", "Contains");
        Host.ChangeParameter(oProp, "NameFilterValue", "x");
        Host.PressButton(oProp, "AddFilter");
        Assert.Equal(new object[] { "is bigger than cube", "0", "is not containing x", "1" }, oProp.PPGLayout["NameFilters"].UIItems);
        SelectCells(oProp, 1, -1);
        Host.PressButton(oProp, "GetColumnFilters");
        Host.ChangeParameter(oProp, "NameFilterExclude", "true");
        Host.ChangeParameter(oProp, "NameFilterOperator", "Equals");
        Host.ChangeParameter(oProp, "NameFilterValue", "polymsh");
        Host.PressButton(oProp, "AddFilter");
        // FiltersMessage prefixes each column's filters with the column name, joins one column's
        // filters with commas, and separates columns with an ampersand.
        Assert.Equal("Name : is bigger than cube, is not containing x & Type : is equal to polymsh", oProp.Parameters["FiltersMessage"].Value);

        // With filtering on, only sphere passes all three filters. AllItems shows rows shown over
        // rows loaded.
        Host.ChangeParameter(oProp, "NameFilter", true);
        Assert.Equal(new object[] { "sphere" }, Column(oProp, 0));
        Assert.Equal("1 / 3", oProp.Parameters["AllItems"].Value);
        SelectCells(oProp, 0, -1);
        Host.PressButton(oProp, "GetColumnFilters");
        // Removing entry 0 drops the IsBigger filter, so cube shows again and the remaining Name
        // filter is renumbered 0.
        Host.ChangeParameter(oProp, "NameFilters", "0");
        Host.PressButton(oProp, "RemoveFilter");
        Assert.Equal(new object[] { "cube", "sphere" }, Column(oProp, 0));
        Host.ChangeParameter(oProp, "NameFilter", false);
        Assert.Equal(3, Grid(oProp).RowCount);
        Assert.Equal("Name : is not containing x & Type : is equal to polymsh", oProp.Parameters["FiltersMessage"].Value);
        Assert.Equal(new object[] { "is not containing x", "0" }, oProp.PPGLayout["NameFilters"].UIItems);
    }

    [Fact]
    public void UndoAndRedoAGridEditWithinTheirBounds()
    {
        CustomProperty oProp = Open(Cube, Sphere);
        // Undo and Redo each log an error when their side of the history is empty.
        Host.PressButton(oProp, "Undo");
        Assert.Equal("ERROR : Nothing to undo !!", LastLog());
        Host.EditCell(oProp, "TestGrid", 3, 0, "3");
        Host.PressButton(oProp, "Redo");
        Assert.Equal("ERROR : Nothing to redo !!", LastLog());
        // Undo restores posx to 0, and Redo puts 3 back into both the parameter and its cell.
        Host.PressButton(oProp, "Undo");
        Assert.Equal(0.0, Cube.Parameters["posx"].Value);
        Host.PressButton(oProp, "Redo");
        Assert.Equal(3.0, Cube.Parameters["posx"].Value);
        Assert.Equal(3.0, Cell(oProp, 3, 0));
        Host.PressButton(oProp, "Redo");
        Assert.Equal("ERROR : Nothing to redo !!", LastLog());
        Assert.Equal(3.0, Cube.Parameters["posx"].Value);
        // After an undo, a new edit to 5 is undone straight back to 0.
        Host.PressButton(oProp, "Undo");
        Host.EditCell(oProp, "TestGrid", 3, 0, "5");
        Host.PressButton(oProp, "Undo");
        Assert.Equal(0.0, Cube.Parameters["posx"].Value);
    }

    [Fact]
    public void SortColumnMoveAndFilterChangesStartANewHistory()
    {
        CustomProperty oProp = Open(Cube, Sphere);
        // Each of these buttons, pressed after a cell edit, must leave nothing to undo. AddFilter
        // and RemoveFilter act on the Name filters picked by GetColumnFilters.
        foreach (string oButton in new[] { "Sort0", "MoveR", "AddFilter", "RemoveFilter" })
        {
            Host.EditCell(oProp, "TestGrid", 3, 0, "3");
            SelectCells(oProp, 0, -1);
            Host.PressButton(oProp, "GetColumnFilters");
            Host.ChangeParameter(oProp, "NameFilters", "0");
            Host.PressButton(oProp, oButton);
            SelectCells(oProp);
            Host.PressButton(oProp, "Undo");
            Assert.Equal("ERROR : Nothing to undo !!", LastLog());
        }
        // The loop edits only position X, so the names stay as loaded.
        Assert.Equal(new[] { "cube", "sphere" }, new[] { Cube.Name, Sphere.Name });
    }

    [Fact]
    public void MovedColumnsKeepTheirValuesAndVisibility()
    {
        CustomProperty oProp = Open(Cube);
        // The chooser lists every column except Type, so only Type, at index 1, is hidden.
        Host.ChangeParameter(oProp, "ColumnsChooser", "Name;IsVisible;PosX;PosY;PosZ;RotX;RotY;RotZ;SclX;SclY;SclZ");
        SelectCells(oProp, 0, -1);
        // Moving Name right swaps it with Type, and Type's hidden flag moves with it to index 0.
        // Reloaded rows keep each value under its own label.
        Host.PressButton(oProp, "MoveR");
        Assert.Equal("0;1;1;1;1;1;1;1;1;1;1;1", oProp.PPGLayout["TestGrid"].GetAttribute("ShowColumns"));
        Host.PressButton(oProp, "PushValues");
        Assert.Equal("Type", Grid(oProp).GetColumnLabel(0));
        Assert.Equal("polymsh|cube|True|0|0|0|0|0|0|1|1|1", Rows(oProp)[0]);
    }

    [Fact]
    public void EditSliderSetsAddsAndSpreadsOverTheNumericCells()
    {
        Cube.Parameters["posx"].Value = 2.0;
        Sphere.Parameters["posx"].Value = 6.0;
        CustomProperty oProp = Open(Cube, Sphere);
        SelectCells(oProp, 3, -1);
        // Mode 0 sets each selected numeric cell to the slider value.
        Host.ChangeParameter(oProp, "Edit", 5);
        Assert.Equal(new object[] { 5.0, 5.0 }, new[] { Cube.Parameters["posx"].Value, Sphere.Parameters["posx"].Value });
        // Mode 1 gives 3 and 7, which are the 2 and 6 set before opening plus 1, not the 5s just
        // written.
        Host.ChangeParameter(oProp, "EditMode", 1);
        Host.ChangeParameter(oProp, "Edit", 1);
        Assert.Equal(new object[] { 3.0, 7.0 }, new[] { Cube.Parameters["posx"].Value, Sphere.Parameters["posx"].Value });
        // Mode 2 with 4 turns 3 and 7 into 4.2 and 9.8, each multiplied by 1.4, so the gap between
        // them widens.
        Host.ChangeParameter(oProp, "EditMode", 2);
        Host.ChangeParameter(oProp, "Edit", 4);
        Assert.Equal(new object[] { 4.2, 9.8 }, new[] { Cube.Parameters["posx"].Value, Sphere.Parameters["posx"].Value });

        Host.ChangeParameter(oProp, "EditMode", 0);
        // Selecting the whole first row sets its nine numeric cells to 2 and leaves name, type and
        // visibility as they were.
        SelectCells(oProp, -1, 0);
        Host.ChangeParameter(oProp, "Edit", 2);
        Assert.Equal("cube|polymsh|True|2|2|2|2|2|2|2|2|2", Rows(oProp)[0]);
    }
}
