using System;

//XSI SDK
using Softimage.XSIOM;


//================= Initialize the user-supplied plugin callback.
public class XSIPlugin : Base
{
    /// <summary>
    /// Registers the three editor properties and the menu. The names must match those used by the
    /// MiroZa menu callbacks.
    /// </summary>
    public bool Load(PluginRegistrar in_reg)
    {
        in_reg.Author = "Zenmeren Eltetec";
        in_reg.Name = "MiroZaPlugin";
        in_reg.Email = "plugin.author@mail.example";
        in_reg.URL = "www.plugin-site.example";
        in_reg.Major = 1;
        in_reg.Minor = 0;
        in_reg.RegisterProperty("ExpressionEditor");
        in_reg.RegisterProperty("ActionEditor");
        in_reg.RegisterProperty("TemplateEditor");

        // Anchor 1014 is passed as a raw number cast to the enum.
        in_reg.RegisterMenu((siMenuAnchorPoints)1014, "MiroZa", false, false);
        return true;
    }

    public bool Unload(PluginRegistrar in_reg)
    {
        String plugin_name = in_reg.Name;
        Log(plugin_name + " has been unloaded.");
        return true;
    }
}
