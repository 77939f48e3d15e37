/*
 * Fills the scene with an expression-driven cube parameter, an action with three kinds of item and
 * a two-rule template, then loads the plug-ins before building the menu, because BuildMenu looks
 * the menu up among the names that loading registered. Each editor is opened with its source
 * selected, then each grid and finally the log are written to the console.
 */
using System;
using System.IO;
using Softimage.XSIOM;

// Does the host's part, through its stand-in: builds a small scene, loads both plug-ins, opens the
// three editors of the "CG Editors" menu and a DataBindingTest property, and prints their grids.
class Program
{
    static void Main()
    {
        X3DObject oCube = Host.AddObject("cube", "polymsh");
        X3DObject oSphere = Host.AddObject("sphere", "polymsh");
        X3DObject oNull = Host.AddObject("null1", "null");
        oSphere.Parameters["posy"].Value = 2.5;
        Host.AddExpression(oCube.Parameters["posx"], "sphere.kine.local.posy * 2", oSphere.Parameters["posy"]);
        ActionSource oAction = Host.AddActionSource("Action1");
        Host.AddActionItem(oAction, "cube.posx", new StaticSource(1.5));
        Host.AddActionItem(oAction, "cube.posy", new FCurve());
        Host.AddActionItem(oAction, "cube.posz", new Expression("cube.kine.local.posx + 1"));
        // The strings pair up as { From, To }, which gives two rules: cube.* to sphere.* and
        // *.posx to *.posy.
        MixerTemplate oTemplate = Host.AddMixerTemplate("Template1", "cube.*", "sphere.*", "*.posx", "*.posy");

        // Both plug-in assemblies are loaded from the folder the program runs from.
        string oBin = AppContext.BaseDirectory;
        Host.LoadPlugin(Path.Combine(oBin, "DataBindingTestPlugin.dll"));
        Host.LoadPlugin(Path.Combine(oBin, "MiroZaPlugin.dll"));
        Menu oMenu = Host.BuildMenu("MiroZa");
        X3DObject oRoot = Host.Application.ActiveSceneRoot;

        Host.Select(oCube);
        Host.ClickMenuItem(oMenu, "Edit Expression");
        Print(oMenu.Name + " > Edit Expression", oRoot.Properties["ExpressionEditor"], "Grid");
        Host.Select(oAction);
        Host.ClickMenuItem(oMenu, "Edit Action");
        Print(oMenu.Name + " > Edit Action", oRoot.Properties["ActionEditor"], "Grid");
        Host.Select(oTemplate);
        Host.ClickMenuItem(oMenu, "Edit Template");
        Print(oMenu.Name + " > Edit Template", oRoot.Properties["TemplateEditor"], "Grid");

        Host.Select(oCube, oSphere, oNull);
        // AddProperty runs the plug-in's DefineLayout the first time this type is created, and
        // then runs Define. InspectObj then fires its OnInit.
        Property oTest = oRoot.AddProperty("DataBindingTest", false, "DataBindingTest");
        Host.Application.ExecuteCommand("InspectObj", new object[] { oTest, "", "DataBindingTest", 5, false });
        Host.PressButton((CustomProperty)oTest, "PushValues");
        Print("DataBindingTest", oTest, "TestGrid");

        Console.WriteLine("== Log");
        Host.Application.Log.ForEach(Console.WriteLine);
    }

    static void Print(string inTitle, Property inProp, string inGrid)
    {
        GridData oGrid = (GridData)inProp.Parameters[inGrid].Value;
        // Data is indexed [column, row], so cells are read column first while each printed line is
        // one row.
        object[,] oData = (object[,])oGrid.Data;
        Console.WriteLine("== " + inTitle);
        string oLine = "";
        for (int i = 0; i < oGrid.ColumnCount; i++)
            oLine += oGrid.GetColumnLabel(i) + " | ";
        Console.WriteLine(oLine);
        for (int j = 0; j < oGrid.RowCount; j++)
        {
            oLine = "";
            for (int i = 0; i < oGrid.ColumnCount; i++)
                oLine += oData[i, j] + " | ";
            Console.WriteLine(oLine);
        }
        Console.WriteLine();
    }
}
