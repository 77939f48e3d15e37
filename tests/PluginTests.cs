/*
 * Checks that loading the two plugins registers the editor properties, the DataBindingTest
 * property and the MiroZa menu, and that each unload logs a message. Also checks that a menu item
 * creates its property once and refreshes it on each click.
 */
using System.Linq;
using Softimage.XSIOM;
using Xunit;

public class PluginTests : HostTest
{
    [Fact]
    public void LoadRegistersThePropertiesAndTheMenuAndUnloadLogs()
    {
        Assert.Equal(new[] { "ExpressionEditor", "ActionEditor", "TemplateEditor" }, MiroZa.Properties);
        Assert.Equal(new[] { "MiroZa" }, MiroZa.Menus);
        Assert.Equal(new[] { "DataBindingTest" }, DataBinding.Properties);
        Host.UnloadPlugin(MiroZa);
        Assert.Equal("INFO : MiroZaPlugin has been unloaded.", LastLog());
        Host.UnloadPlugin(DataBinding);
        Assert.Equal("INFO : DataBindingTestPlugin has been unloaded.", LastLog());
    }

    [Fact]
    public void MenuItemCreatesItsPropertyOnceAndInspectsItOnEachClick()
    {
        Menu oMenu = Host.BuildMenu("MiroZa");
        Assert.Equal("CG Editors", oMenu.Name);
        Assert.Equal(new[] { "Edit Expression", "Edit Action", "Edit Template" }, oMenu.Items.Select(i => i[0]));
        MixerTemplate oTemplate = Host.AddMixerTemplate("Template1", "cube.*", "sphere.*");
        Host.Select(oTemplate);
        Host.ClickMenuItem(oMenu, "Edit Template");
        // A rule added after the first click shows up after the second click, while Root still
        // holds a single TemplateEditor.
        oTemplate.Rules.Add(new[] { "*.posx", "*.posy" });
        Host.ClickMenuItem(oMenu, "Edit Template");
        CustomProperty oEditor = (CustomProperty)Root.Properties["TemplateEditor"];
        Assert.Single(Root.Properties, p => p.Name == "TemplateEditor");
        Assert.Equal(new[] { "cube.*|sphere.*", "*.posx|*.posy" }, Rows(oEditor));
    }
}
