/*
 * Reads and writes one mapping rule of a mixer template through the host's mapping-rule commands,
 * with To at position 0 and From at position 2 of the returned array. Nothing is cached, so each
 * access runs a command.
 */
using System;

using Softimage.XSIOM;

class TemplateItemObj
{
    private XSIApplication App;
    private ProjectItem Item;
    private int Index;

    public TemplateItemObj(XSIApplication inApp, ProjectItem Template, int inIndex)
    {
        Item = Template;
        App = inApp;
        Index = inIndex;
    }

    public string To
    {
        get
        {
            return GetValue(0);
        }
        set
        {
            SetValue(0, value);
        }
    }

    public string From
    {
        get
        {
            return GetValue(2);
        }
        set
        {
            SetValue(2, value);
        }
    }

    public string GetValue(int MappingRuleindex)
    {
        Object[] val = App.ExecuteCommand("GetMappingRule", new object[] { Item.FullName, Index }) as Object[];
        return (string)val[MappingRuleindex];
    }

    public void SetValue(int MappingRuleindex, string Value)
    {
        // SetMappingRule takes both sides, so the side that is not being set is read back first.
        string newFrom = MappingRuleindex == 2 ? Value : From;
        string newTo = MappingRuleindex == 0 ? Value : To;
        App.ExecuteCommand("SetMappingRule", new object[] { Item.FullName, Index, newFrom, newTo, Index, -1, -1 });
    }
}
