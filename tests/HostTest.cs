/*
 * Test base class that gives each test a fresh host scene with both plug-ins, a cube and a sphere,
 * then drives the editors through menu clicks, button presses and parameter changes. It reads
 * results back from the property's grid. Host state is shared and reset in the constructor, so
 * tests cannot run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using Softimage.XSIOM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the stand-in host on a new scene with both plug-ins loaded.
/// </summary>
public class HostTest
{
    protected PluginRegistrar MiroZa, DataBinding;
    protected X3DObject Root, Cube, Sphere;

    public HostTest()
    {
        Host.Restart();
        DataBinding = Host.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "DataBindingTestPlugin.dll"));
        MiroZa = Host.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "MiroZaPlugin.dll"));
        Root = Host.Application.ActiveSceneRoot;
        Cube = Host.AddObject("cube", "polymsh");
        Sphere = Host.AddObject("sphere", "polymsh");
    }

    protected CustomProperty OpenEditor(string inItem, string inProperty)
    {
        Host.ClickMenuItem(Host.BuildMenu("MiroZa"), inItem);
        return (CustomProperty)Root.Properties[inProperty];
    }

    protected static GridData Grid(CustomProperty inProp)
    {
        // Takes the first parameter holding a GridData, and throws if the property has none.
        return (GridData)inProp.Parameters.First(p => p.Value is GridData).Value;
    }

    /// <summary>
    /// The grid's rows, each as its cells' text joined with "|".
    /// </summary>
    protected static string[] Rows(CustomProperty inProp)
    {
        // Data is indexed [column, row], so dimension 1 counts rows. For example, 2 columns by 3
        // rows gives 3 strings of 2 cells each.
        object[,] oData = (object[,])Grid(inProp).Data;
        return Enumerable.Range(0, oData.GetLength(1)).Select(j => string.Join("|", Enumerable.Range(0, oData.GetLength(0)).Select(i => oData[i, j]))).ToArray();
    }

    protected static object Cell(CustomProperty inProp, int inColumn, int inRow)
    {
        return ((object[,])Grid(inProp).Data)[inColumn, inRow];
    }

    protected static object[] Column(CustomProperty inProp, int inColumn)
    {
        return Enumerable.Range(0, Grid(inProp).RowCount).Select(j => Cell(inProp, inColumn, j)).ToArray();
    }

    protected string LastLog()
    {
        // Last throws if nothing has been logged yet.
        return Host.Application.Log.Last();
    }

    /// <summary>
    /// Adds an "is equal to" filter on a column of an editor, picked by selecting the column, and
    /// turns filtering on.
    /// </summary>
    protected static void Filter(CustomProperty inProp, int inColumn, string inValue)
    {
        // Row -1 stands for the column itself rather than a cell. FilterOperator is left at its
        // default "Equals".
        SelectCells(inProp, inColumn, -1);
        Host.PressButton(inProp, "GetColumnFilters");
        Host.ChangeParameter(inProp, "FilterValue", inValue);
        Host.PressButton(inProp, "AddFilter");
        Host.ChangeParameter(inProp, "FilterActive", true);
    }

    protected static void SelectCells(CustomProperty inProp, params int[] inColumnRows)
    {
        GridWidget oWidget = Grid(inProp).GridWidget;
        oWidget.ClearSelection();
        // Arguments are read in column, row pairs, and the selection is cleared first. For
        // example, (1, 0, 1, 2) selects rows 0 and 2 of column 1. An odd count throws on the last
        // pair.
        for (int i = 0; i < inColumnRows.Length; i += 2)
            oWidget.AddToSelection(inColumnRows[i], inColumnRows[i + 1]);
    }
}
