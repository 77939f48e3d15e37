/*
 * Wraps a scene expression and presents it as strings and a flag: the owning object's names, the
 * driven parameter's script name, the formula text, a comma-joined list of the objects its inputs
 * come from, and its active state. Every property reads the live expression through mObj on each
 * call, so nothing is cached.
 */
using System;
using System.Collections.Generic;

using Softimage.XSIOM;

//================ Expression object
class ExprObj
{
    internal Expression mObj;

    //========== Public Props ===============
    public string FullName
    {
        get
        {
            return mObject.FullName;
        }
    }

    public string Object
    {
        get
        {
            return mObject.Name;
        }
    }

    private SIObject mObject
    {
        get
        {
            // The owner is the parameter's parent when that parent is a property or when the
            // expression has no 3D object. Otherwise it is the expression's 3D object.
            if ((mObj.Parent as SIObject).Parent is Property || mObj.Parent3DObject == null)
            {
                return (SIObject)(mObj.Parent as SIObject).Parent;
            }
            else
            {
                return mObj.Parent3DObject;
            }
        }
    }

    public string Parameter
    {
        get
        {
            return (mObj.Parent as Parameter).ScriptName;
        }
    }

    public string Definition
    {
        get
        {
            return (string)mObj.Parameters["Definition"].get_Value(0);
        }
        set
        {
            // A rejected definition is dropped without notice, and the previous formula stays in
            // place.
            try
            {
                mObj.Parameters["Definition"].set_Value(0, value);
            }
            catch (Exception)
            {
            }
        }
    }

    public string Targets
    {
        get
        {
            if (mObj.InputPorts.Count > 0)
            {
                List<string> parents = new List<string>();
                foreach (InputPort ip in mObj.InputPorts)
                {
                    // Ports with no target add nothing. If no port yields a name, the result is an
                    // empty string.
                    if (ip.Target2 != null)
                    {
                        if (ip.Target2 is Parameter)
                        {
                            parents.Add((ip.Target2 as Parameter).Parent3DObject.FullName);
                        }
                        else if (ip.Target2 is X3DObject)
                        {
                            parents.Add((ip.Target2 as SIObject).Name);
                        }
                        else if (ip.Target2 is ProjectItem)
                        {
                            parents.Add((ip.Target2 as ProjectItem).Parent3DObject.FullName);
                        }
                    }
                }

                if (parents.Count > 0)
                {
                    String res = "";
                    foreach (String s in parents)
                    {
                        res += s + ",";
                    }
                    // Drops the trailing comma: parts "A" and "B" build "A,B," and return "A,B".
                    return res.Substring(0, res.Length - 1);
                }
            }
            return "";
        }
    }

    public bool Active
    {
        get
        {
            return (bool)mObj.Parameters["Active"].get_Value(0);
        }
        set
        {
            mObj.Parameters["Active"].set_Value(0, value);
        }
    }

    //==========================
    public ExprObj(Expression inObj)
    {
        mObj = inObj;
    }
}
