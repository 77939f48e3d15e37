// The host's stand-in: the running application (its scene, selection, log and the commands that the
// plug-ins run) and the host's own part: loading a plug-in, calling its callbacks, and what a user
// does in the host. The host program itself can't run here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Softimage.XSIOM
{
    public class XSIFactory
    {
        /// <summary>
        /// Only "XSI.Collection" can be created here, and any other ProgID throws, while the host's
        /// factory also creates the other objects it registers.
        /// </summary>
        public object CreateObject(string inProgID)
        {
            if (inProgID == "XSI.Collection")
                return new XSICollection();
            throw new ArgumentException("Unknown object: " + inProgID);
        }
    }

    public class XSIDictionary
    {
        public object GetObject(string inName, bool inThrow)
        {
            SIObject oObj = Host.Application.SceneItems(Host.Application.ActiveSceneRoot).FirstOrDefault(o => o.FullName == inName);
            if (oObj == null && inThrow)
                throw new ArgumentException("No object named " + inName);
            return oObj;
        }
    }

    /// <summary>
    /// A mixer template of the scene and its mapping rules, each { From, To }.
    /// </summary>
    public class MixerTemplate : Property
    {
        public List<string[]> Rules = new List<string[]>();
    }

    public class XSIApplication
    {
        private const string ExpressionClassID = "{12723EB2-7DDB-11D0-A57F-00A0C91412DE}";
        public X3DObject ActiveSceneRoot = new X3DObject { Name = "Scene_Root", Type = "#model" };
        public XSIDictionary Dictionary = new XSIDictionary();
        public List<string> Log = new List<string>();
        public List<object> Selection = new List<object>();

        public void LogMessage(string inMessage, siSeverity inSeverity = siSeverity.siInfo)
        {
            Log.Add((inSeverity == siSeverity.siError ? "ERROR : " : "INFO : ") + inMessage);
        }

        internal IEnumerable<SIObject> SceneItems(SIObject inObj)
        {
            return new[] { inObj }.Concat(inObj.Children.SelectMany(SceneItems));
        }

        private object Resolve(object inObj)
        {
            return inObj is string ? Dictionary.GetObject((string)inObj, true) : inObj;
        }

        public object ExecuteCommand(string inName, object[] inArgs)
        {
            switch (inName)
            {
                // GetValue here answers only "SelectionList", with a collection of the selected
                // items. Any other target gives an empty collection, while the host's GetValue
                // returns the value of the named parameter.
                case "GetValue":
                    XSICollection oSelection = new XSICollection();
                    if ((string)inArgs[0] == "SelectionList")
                        Selection.ForEach(oSelection.Add);
                    return oSelection;
                case "SelectObj":
                    Selection = ((string)inArgs[0]).Split(',').Select(Resolve).ToList();
                    return null;
                // Only the property plug-in's OnInit is fired. The keywords, title, mode and other
                // arguments are ignored and no page is shown, unlike the host, which opens the
                // property page.
                case "InspectObj":
                    Host.Fire((CustomProperty)inArgs[0], siPPGEventID.siOnInit, inArgs[0], null, null);
                    return null;
                case "FindObjects":
                    XSICollection oFound = new XSICollection();
                    // Only the Expression class ID is looked for, and any other gives an empty
                    // collection, while the host's FindObjects returns objects of whatever class
                    // ID it is given.
                    if ((string)inArgs[1] == ExpressionClassID)
                        SceneItems(ActiveSceneRoot).OfType<Expression>().ToList().ForEach(oFound.Add);
                    return oFound;
                case "GetNumMappingRules":
                    return ((MixerTemplate)Resolve(inArgs[0])).Rules.Count;
                case "GetMappingRule":
                    string[] oRule = ((MixerTemplate)Resolve(inArgs[0])).Rules[(int)inArgs[1] - 1];
                    return new object[] { oRule[1], null, oRule[0] };
                case "SetMappingRule":
                    ((MixerTemplate)Resolve(inArgs[0])).Rules[(int)inArgs[1] - 1] = new string[] { (string)inArgs[2], (string)inArgs[3] };
                    return null;
                case "RemoveMappingRule":
                    ((MixerTemplate)Resolve(inArgs[0])).Rules.RemoveAt((int)inArgs[1] - 1);
                    return null;
                case "RemoveActionItem":
                    string[] oTargets = ((string)inArgs[1]).Split(',');
                    ((ActionSource)Resolve(inArgs[0])).SourceItems.RemoveAll(i => oTargets.Contains(i.Target));
                    return null;
            }
            // Commands not handled above throw here, while the host's ExecuteCommand runs any
            // command it has registered.
            throw new ArgumentException("Unknown command: " + inName);
        }
    }

    /// <summary>
    /// The host's own part. It keeps one instance of each plug-in class, so a plug-in's fields live
    /// from one callback to the next.
    /// </summary>
    public static class Host
    {
        public static XSIApplication Application = new XSIApplication();
        public static XSIFactory Factory = new XSIFactory();
        private static Dictionary<string, Type> mProperties = new Dictionary<string, Type>();
        private static Dictionary<string, Type> mMenus = new Dictionary<string, Type>();
        private static Dictionary<Type, object> mInstances = new Dictionary<Type, object>();
        private static Dictionary<Type, PPGLayout> mLayouts = new Dictionary<Type, PPGLayout>();
        private static Dictionary<PluginRegistrar, Type> mPlugins = new Dictionary<PluginRegistrar, Type>();

        /// <summary>
        /// Starts again with an empty scene and no plug-in loaded.
        /// </summary>
        public static void Restart()
        {
            Application = new XSIApplication();
            mProperties.Clear();
            mMenus.Clear();
            mInstances.Clear();
            mLayouts.Clear();
            mPlugins.Clear();
        }

        private static object Call(Type inType, string inMethod, object inArg)
        {
            object oInstance;
            if (!mInstances.TryGetValue(inType, out oInstance))
                mInstances[inType] = oInstance = Activator.CreateInstance(inType);
            try
            {
                return inType.GetMethod(inMethod).Invoke(oInstance, new object[] { inArg });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        //================== Plug-ins
        public static PluginRegistrar LoadPlugin(string inPath)
        {
            Assembly oAssembly = Assembly.LoadFrom(inPath);
            Type oPlugin = oAssembly.GetType("XSIPlugin");
            PluginRegistrar oReg = new PluginRegistrar();
            if (!(bool)Call(oPlugin, "Load", oReg))
                return null;
            mPlugins[oReg] = oPlugin;
            oReg.Properties.ForEach(n => mProperties[n] = oAssembly.GetType(n));
            oReg.Menus.ForEach(n => mMenus[n] = oAssembly.GetType(n));
            return oReg;
        }

        public static void UnloadPlugin(PluginRegistrar inReg)
        {
            Call(mPlugins[inReg], "Unload", inReg);
            mPlugins.Remove(inReg);
        }

        public static Menu BuildMenu(string inName)
        {
            Menu oMenu = new Menu { Plugin = mMenus[inName] };
            Call(oMenu.Plugin, "Init", new Context { Source = oMenu });
            return oMenu;
        }

        public static void ClickMenuItem(Menu inMenu, string inLabel)
        {
            Call(inMenu.Plugin, inMenu.Items.Find(i => i[0] == inLabel)[1], new Context { Source = inMenu });
        }

        /// <summary>
        /// DefineLayout runs once per property type, since the layout is shared, and before Define.
        /// </summary>
        internal static CustomProperty CreateProperty(X3DObject inParent, string inPreset, string inName)
        {
            Type oPlugin = mProperties[inPreset];
            PPGLayout oLayout;
            if (!mLayouts.TryGetValue(oPlugin, out oLayout))
            {
                mLayouts[oPlugin] = oLayout = new PPGLayout();
                Call(oPlugin, "DefineLayout", new Context { Source = oLayout });
            }
            CustomProperty oProp = inParent.Add(new CustomProperty { Name = inName, Type = "customparamset", Layout = oLayout, Plugin = oPlugin });
            Call(oPlugin, "Define", new Context { Source = oProp });
            return oProp;
        }

        internal static void Fire(CustomProperty inProp, siPPGEventID inEvent, object inSource, string inAttribute, object inValue)
        {
            PPGEventContext oCtxt = new PPGEventContext { EventID = inEvent, Source = inSource };
            if (inAttribute != null)
                oCtxt.SetAttribute(inAttribute, inValue);
            Call(inProp.Plugin, "PPGEvent", oCtxt);
        }

        //================== What a user does
        public static void Select(params object[] inObjs)
        {
            Application.Selection = inObjs.ToList();
        }

        public static void PressButton(CustomProperty inProp, string inButton)
        {
            Fire(inProp, siPPGEventID.siButtonClicked, inProp, "Button", inButton);
        }

        public static void ChangeParameter(CustomProperty inProp, string inName, object inValue)
        {
            inProp.Parameters[inName].Value = inValue;
            Fire(inProp, siPPGEventID.siParameterChange, inProp.Parameters[inName], null, null);
        }

        public static void EditCell(CustomProperty inProp, string inGrid, int inColumn, int inRow, object inValue)
        {
            ((GridData)inProp.Parameters[inGrid].Value).SetCell(inColumn, inRow, inValue);
            Fire(inProp, siPPGEventID.siParameterChange, inProp.Parameters[inGrid], null, null);
        }

        public static void ClosePage(CustomProperty inProp)
        {
            Fire(inProp, siPPGEventID.siOnClosed, inProp, null, null);
        }

        //================== Building a scene
        public static X3DObject AddObject(string inName, string inType)
        {
            X3DObject oObj = Application.ActiveSceneRoot.Add(new X3DObject { Name = inName, Type = inType });
            foreach (string oParam in new[] { "posx", "posy", "posz", "rotx", "roty", "rotz" })
                oObj.Add(new Parameter(oParam, siVariantType.siDouble, 0.0));
            foreach (string oParam in new[] { "sclx", "scly", "sclz" })
                oObj.Add(new Parameter(oParam, siVariantType.siDouble, 1.0));
            oObj.Add(new Property { Name = "visibility", Type = "visibility" }).Add(new Parameter("viewvis", siVariantType.siBool, true));
            return oObj;
        }

        public static Expression AddExpression(Parameter inParam, string inDefinition, params object[] inInputs)
        {
            Expression oExpr = inParam.Add(new Expression(inDefinition));
            foreach (object oInput in inInputs)
                oExpr.InputPorts.Add(new InputPort { Target2 = oInput });
            return oExpr;
        }

        public static ActionSource AddActionSource(string inName)
        {
            return Application.ActiveSceneRoot.Add(new ActionSource { Name = inName, Type = "ActionSource" });
        }

        public static AnimationSourceItem AddActionItem(ActionSource inSource, string inTarget, DataSource inData)
        {
            AnimationSourceItem oItem = new AnimationSourceItem { Target = inTarget, Source = inData };
            inSource.SourceItems.Add(oItem);
            return oItem;
        }

        public static MixerTemplate AddMixerTemplate(string inName, params string[] inFromTo)
        {
            MixerTemplate oTemplate = Application.ActiveSceneRoot.Add(new MixerTemplate { Name = inName, Type = "MixerProp" });
            for (int i = 0; i + 1 < inFromTo.Length; i += 2)
                oTemplate.Rules.Add(new string[] { inFromTo[i], inFromTo[i + 1] });
            return oTemplate;
        }
    }
}
