/*
 * Builds the "CG Editors" menu and opens one of three editor property pages from it. Each menu
 * item is wired by name to a handler below. Each handler looks on the scene root for a property
 * with its editor's name, adds one only if none exists, then shows it with InspectObj.
 */
using System;

//XSI SDK
using Softimage.XSIOM;


public class MiroZa : Base
{
    #region Menu
    public bool Init(Context in_ctxt)
    {
        Menu oMenu;
        oMenu = (Menu)in_ctxt.Source;
        oMenu.Name = "CG Editors";

        // The second argument must match a method name of this class exactly, because the menu
        // calls back by that string.
        oMenu.AddCallbackItem("Edit Expression", "OnExpressionManagerMenuClicked");
        oMenu.AddCallbackItem("Edit Action", "OnActionManagerMenuClicked");
        oMenu.AddCallbackItem("Edit Template", "OnTemplateManagerMenuClicked");

        return true;
    }

    //================== Expression
    public bool OnExpressionManagerMenuClicked(Context in_ctxt)
    {
        Property oProperty = GetXSI().ActiveSceneRoot.Properties["ExpressionEditor"];
        // Reusing an existing property keeps repeated clicks from adding more copies under the
        // scene root.
        if (oProperty == null)
            oProperty = GetXSI().ActiveSceneRoot.AddProperty("ExpressionEditor", false, "ExpressionEditor");

        GetXSI().ExecuteCommand("InspectObj", new object[] { oProperty, "", "ExpressionEditor", 5, false });
        return true;
    }

    //================== Action
    public bool OnActionManagerMenuClicked(Context in_ctxt)
    {
        Property oProperty = GetXSI().ActiveSceneRoot.Properties["ActionEditor"];
        if (oProperty == null)
            oProperty = GetXSI().ActiveSceneRoot.AddProperty("ActionEditor", false, "ActionEditor");

        GetXSI().ExecuteCommand("InspectObj", new object[] { oProperty, "", "ActionEditor", 5, false });
        return true;
    }

    //================== Template
    public bool OnTemplateManagerMenuClicked(Context in_ctxt)
    {
        Property oProperty = GetXSI().ActiveSceneRoot.Properties["TemplateEditor"];
        if (oProperty == null)
            oProperty = GetXSI().ActiveSceneRoot.AddProperty("TemplateEditor", false, "TemplateEditor");

        GetXSI().ExecuteCommand("InspectObj", new object[] { oProperty, "", "TemplateEditor", 5, false });
        return true;
    }

    #endregion
}
