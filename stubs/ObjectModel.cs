// The host's stand-in: the members of its object model that the plug-ins call, written from their
// callers. The host program itself can't run here; Host.cs holds its own part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Softimage.XSIOM
{
    public enum siVariantType { siInt4 = 3, siDouble = 5, siString = 8, siBool = 11 }
    public enum siParamClassification { siClassifUnknown = 32768 }
    public enum siPPGEventID { siOnInit, siOnClosed, siButtonClicked, siTabChange, siParameterChange }
    public enum siSourceType { siExpressionSource }
    public enum siMenuAnchorPoints { }
    public enum siGridWidgetColumnType { siGridWidgetColumnTypeText, siGridWidgetColumnTypeCheckbox }
    public enum siSeverity { siInfo, siError }

    public class SIObject
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public SIObject Parent { get; internal set; }
        internal List<SIObject> Children = new List<SIObject>();

        // Objects under the scene root go by their own name, everything else under its parent's.
        public string FullName
        {
            get { return Parent == null || (Parent.Parent == null && this is X3DObject) ? Name : Parent.FullName + "." + Name; }
        }

        internal T Add<T>(T inChild) where T : SIObject
        {
            inChild.Parent = this;
            Children.Add(inChild);
            return inChild;
        }
    }

    public class ProjectItem : SIObject
    {
        public ParameterCollection Parameters
        {
            get { return new ParameterCollection(Children.OfType<Parameter>()); }
        }

        public X3DObject Parent3DObject
        {
            get
            {
                SIObject oObj = Parent;
                while (oObj != null && !(oObj is X3DObject))
                    oObj = oObj.Parent;
                return (X3DObject)oObj;
            }
        }
    }

    /// <summary>
    /// Items found by name, or null when none has it.
    /// </summary>
    public class SIObjectCollection<T> : List<T> where T : SIObject
    {
        public SIObjectCollection(IEnumerable<T> inItems) : base(inItems) { }
        public T this[string inName]
        {
            get { return Find(o => o.Name == inName); }
        }
    }

    public class ParameterCollection : SIObjectCollection<Parameter>
    {
        public ParameterCollection(IEnumerable<Parameter> inItems) : base(inItems) { }
    }

    public class X3DObject : ProjectItem
    {
        public SIObjectCollection<Property> Properties
        {
            get { return new SIObjectCollection<Property>(Children.OfType<Property>()); }
        }

        public Property AddProperty(string inPreset, bool inBranch, string inName)
        {
            return Host.CreateProperty(this, inPreset, inName);
        }

        public ParameterCollection NodeAnimatedParameters(siSourceType inType, bool inLocal)
        {
            return new ParameterCollection(Parameters.Where(p => p.Source is Expression));
        }
    }

    public class Property : ProjectItem { }

    /// <summary>
    /// A parameter keeps its value as its declared type; a grid parameter's value is its GridData.
    /// </summary>
    public class Parameter : ProjectItem
    {
        private siVariantType mValueType;
        private object mValue;

        internal Parameter(string inName, siVariantType inValueType, object inValue)
        {
            Name = inName;
            Type = "Parameter";
            mValueType = inValueType;
            Value = inValue;
        }

        public string ScriptName
        {
            get { return Name; }
        }

        public DataSource Source
        {
            get { return Children.OfType<DataSource>().FirstOrDefault(); }
        }

        public object Value
        {
            get { return mValue; }
            set
            {
                switch (mValueType)
                {
                    case siVariantType.siInt4: mValue = Convert.ToInt32(value); break;
                    case siVariantType.siDouble: mValue = Convert.ToDouble(value); break;
                    case siVariantType.siString: mValue = Convert.ToString(value); break;
                    case siVariantType.siBool: mValue = Convert.ToBoolean(value); break;
                    default: mValue = value; break;
                }
            }
        }

        /// <summary>
        /// Both timed accessors ignore the time and use the one stored value. The host's versions
        /// read and write the value at that time, which differs for animated parameters.
        /// </summary>
        public object get_Value(object inTime)
        {
            return Value;
        }

        public void set_Value(object inTime, object inValue)
        {
            Value = inValue;
        }
    }

    public class CustomProperty : Property
    {
        internal PPGLayout Layout;
        internal Type Plugin;

        public PPGLayout PPGLayout
        {
            get { return Layout; }
        }

        public Parameter AddGridParameter(string inName)
        {
            return Add(new Parameter(inName, 0, new GridData()));
        }

        /// <summary>
        /// The range, classification, capabilities, label, description and callback are ignored
        /// here, and AddParameter3 likewise drops its range and flags. The host keeps the min and
        /// max as the parameter's limits.
        /// </summary>
        public Parameter AddParameter2(string inName, siVariantType inType, object inDefault, object inMin, object inMax, object inSuggestedMin, object inSuggestedMax,
            siParamClassification inClassification = siParamClassification.siClassifUnknown, int inCapabilities = 0, string inLabel = null, string inDescription = null, object inCallback = null)
        {
            return Add(new Parameter(inName, inType, inDefault));
        }

        public Parameter AddParameter3(string inName, siVariantType inType, object inDefault, object inMin, object inMax, bool inAnimatable, bool inReadOnly)
        {
            return Add(new Parameter(inName, inType, inDefault));
        }
    }

    public class DataSource : ProjectItem { }

    public class FCurve : DataSource
    {
        public FCurve() { Name = Type = "FCurve"; }
    }

    public class StaticSource : DataSource
    {
        public object Value;
        public StaticSource(object inValue) { Name = Type = "StaticSource"; Value = inValue; }
    }

    public class Expression : DataSource
    {
        public List<InputPort> InputPorts = new List<InputPort>();

        public Expression(string inDefinition)
        {
            Name = Type = "Expression";
            Add(new Parameter("Definition", siVariantType.siString, inDefinition));
            Add(new Parameter("Active", siVariantType.siBool, true));
        }
    }

    public class InputPort
    {
        public object Target2;
    }

    public class ActionSource : ProjectItem
    {
        public List<AnimationSourceItem> SourceItems = new List<AnimationSourceItem>();
    }

    public class AnimationSourceItem
    {
        public string Target;
        public bool Active = true;
        public DataSource Source;

        public string Type
        {
            get { return Source.Type; }
        }
    }

    public class XSICollection : IEnumerable
    {
        private List<object> mItems = new List<object>();

        public int Count
        {
            get { return mItems.Count; }
        }

        public object get_Items(int inIndex)
        {
            return mItems[inIndex];
        }

        public void Add(object inItem)
        {
            mItems.Add(inItem);
        }

        public string GetAsText()
        {
            return string.Join(",", mItems.Select(o => ((SIObject)o).FullName));
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    /// <summary>
    /// Data reads as a 2-D array [column, row]; it is set from a 1-D array filled row by row, or
    /// from a 2-D array, which also sizes the grid.
    /// </summary>
    public class GridData
    {
        private object[,] mCells = new object[0, 0];
        private string[] mColumnLabels = new string[0];
        public GridWidget GridWidget = new GridWidget();

        public int ColumnCount
        {
            get { return mCells.GetLength(0); }
            set { Resize(value, RowCount); }
        }

        public int RowCount
        {
            get { return mCells.GetLength(1); }
            set { Resize(ColumnCount, value); }
        }

        private void Resize(int inColumns, int inRows)
        {
            object[,] Cells = new object[inColumns, inRows];
            for (int i = 0; i < Math.Min(inColumns, ColumnCount); i++)
                for (int j = 0; j < Math.Min(inRows, RowCount); j++)
                    Cells[i, j] = mCells[i, j];
            mCells = Cells;
            Array.Resize(ref mColumnLabels, inColumns);
        }

        public object Data
        {
            get { return mCells.Clone(); }
            set
            {
                Array Values = (Array)value;
                if (Values.Rank == 2)
                {
                    Resize(Values.GetLength(0), Values.GetLength(1));
                    Array.Copy(Values, mCells, Values.Length);
                    return;
                }
                for (int i = 0; i < ColumnCount; i++)
                    for (int j = 0; j < RowCount; j++)
                        mCells[i, j] = j * ColumnCount + i < Values.Length ? Values.GetValue(j * ColumnCount + i) : null;
            }
        }

        internal void SetCell(int inColumn, int inRow, object inValue)
        {
            mCells[inColumn, inRow] = inValue;
        }

        public void BeginEdit() { }
        public void EndEdit() { }

        public void SetColumnLabel(int inColumn, string inLabel)
        {
            mColumnLabels[inColumn] = inLabel;
        }

        public string GetColumnLabel(int inColumn)
        {
            return mColumnLabels[inColumn];
        }

        /// <summary>
        /// Column types and row labels are not kept here, while the host's grid keeps them and
        /// shows them.
        /// </summary>
        public void SetColumnType(int inColumn, siGridWidgetColumnType inType) { }
        public void SetRowLabel(int inRow, string inLabel) { }
    }

    /// <summary>
    /// A cell counts as selected when it, its row or its column is selected; -1 stands for a whole
    /// row or column.
    /// </summary>
    public class GridWidget
    {
        private List<int[]> mSelection = new List<int[]>();

        public void ClearSelection()
        {
            mSelection.Clear();
        }

        public void AddToSelection(int inColumn, int inRow)
        {
            mSelection.Add(new int[] { inColumn, inRow });
        }

        public bool IsRowSelected(int inRow)
        {
            return mSelection.Any(s => s[0] == -1 && s[1] == inRow);
        }

        public bool IsColumnSelected(int inColumn)
        {
            return mSelection.Any(s => s[0] == inColumn && s[1] == -1);
        }

        public bool IsCellSelected(int inColumn, int inRow)
        {
            return mSelection.Any(s => (s[0] == inColumn || s[0] == -1) && (s[1] == inRow || s[1] == -1));
        }
    }

    /// <summary>
    /// The named attributes that page items and contexts carry.
    /// </summary>
    public class AttributeSet
    {
        private Dictionary<string, object> mAttributes = new Dictionary<string, object>();

        public void SetAttribute(string inName, object inValue)
        {
            mAttributes[inName] = inValue;
        }

        public object GetAttribute(string inName)
        {
            object Value;
            mAttributes.TryGetValue(inName, out Value);
            return Value;
        }
    }

    public class PPGItem : AttributeSet
    {
        public string Name;
        public object[] UIItems;
    }

    public class PPGLayout
    {
        private List<PPGItem> mItems = new List<PPGItem>();

        public PPGItem this[string inName]
        {
            get { return mItems.Find(i => i.Name == inName); }
        }

        public void Clear()
        {
            mItems.Clear();
        }

        public PPGItem AddItem(string inName, string inLabel = null, string inType = null)
        {
            // The label and type are dropped, so a button is a plain named item here, unlike the
            // host, which shows it as a button with that label.
            PPGItem oItem = new PPGItem { Name = inName };
            mItems.Add(oItem);
            return oItem;
        }

        public PPGItem AddButton(string inName, string inLabel)
        {
            return AddItem(inName, inLabel, "Button");
        }

        /// <summary>
        /// Groups and static text are not added to the layout here, so the indexer never finds
        /// them, and AddTab, EndGroup, AddRow and EndRow do nothing. In the host, all of these
        /// shape the page.
        /// </summary>
        public PPGItem AddGroup(string inLabel, bool inBorder = true, int inWidth = 0)
        {
            return new PPGItem { Name = inLabel };
        }

        public PPGItem AddStaticText(string inText, int inWidth = -1, int inHeight = -1)
        {
            return new PPGItem { Name = inText };
        }

        public void AddTab(string inName) { }
        public void EndGroup() { }
        public void AddRow() { }
        public void EndRow() { }
    }

    public class Context : AttributeSet
    {
        public object Source;
    }

    public class PPGEventContext : Context
    {
        public siPPGEventID EventID;
    }

    public class Menu
    {
        public string Name;
        public List<string[]> Items = new List<string[]>();
        internal Type Plugin;

        public void AddCallbackItem(string inLabel, string inCallback)
        {
            Items.Add(new string[] { inLabel, inCallback });
        }
    }

    public class PluginRegistrar
    {
        public string Author, Name, Email, URL;
        public int Major, Minor;
        public List<string> Properties = new List<string>();
        public List<string> Menus = new List<string>();

        public void RegisterProperty(string inName)
        {
            Properties.Add(inName);
        }

        /// <summary>
        /// The anchor, display flag and dynamic flag are ignored and only the name is kept, while
        /// the host attaches the menu at the given anchor point.
        /// </summary>
        public void RegisterMenu(siMenuAnchorPoints inAnchor, string inName, bool inDisplayName, bool inDynamic)
        {
            Menus.Add(inName);
        }
    }
}
