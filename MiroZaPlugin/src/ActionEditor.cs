/*
 * Shows the items of the first selected action source as a paged, sortable, filterable grid in a
 * property page, with undo/redo, search and replace, and delete. Define creates the page's
 * parameters and DefineLayout arranges them. PPGEvent sends each button and parameter change to
 * the shared Binder. Refresh builds Binder on its first call, rebinds the search and filter
 * parameters on every call, and then reloads one ActionObj row per source item. Define and the
 * OnInit event both call Refresh, and the button and parameter handlers rely on the Binder that
 * Refresh creates.
 */
using System;
using System.Collections.Generic;
using Softimage.XSIOM;

public class ActionEditor : Base
  {

    /// <summary>
    /// Created once in InitBinding on the first Refresh and reused afterwards, so whatever state it
    /// holds survives later refreshes; every button and parameter handler goes through it.
    /// </summary>
    private XSIDataBinder Binder;
    /// <summary>
    /// Set by InitXSIBinding only when the first selected object is an ActionSource; it is never
    /// cleared, so otherwise it keeps its earlier value. The Remove button passes its FullName to
    /// RemoveActionItem.
    /// </summary>
    private ActionSource ASource;
    /// <summary>
    /// DisplayItems defaults to 30 rows per page, with a range of 1 to 250; CurPage and Pages range
    /// from 0 to 1000000. FilterExclude holds the strings "true" or "false", and FilterOperator
    /// holds names such as "Equals", to match the value half of the Combo pairs in DefineLayout.
    /// Refresh runs last, so Binder exists before any layout or event code uses it.
    /// </summary>
    public bool Define(Context in_ctxt)
    {
      CustomProperty oCustomProperty;
      oCustomProperty = (CustomProperty)in_ctxt.Source;
      oCustomProperty.AddGridParameter("Grid");
      oCustomProperty.AddParameter2("DisplayItems", siVariantType.siInt4, 30, 1, 250, 1, 100, siParamClassification.siClassifUnknown);
      oCustomProperty.AddParameter2("AllItems", siVariantType.siString, "0 / 0", "", "", "", "", siParamClassification.siClassifUnknown, 2);
      oCustomProperty.AddParameter2("CurPage", siVariantType.siInt4, 0, 0, 1000000, 0, 1000000, siParamClassification.siClassifUnknown);
      oCustomProperty.AddParameter2("Pages", siVariantType.siInt4, 0, 0, 1000000, 0, 1000000, siParamClassification.siClassifUnknown, 2);
      oCustomProperty.AddParameter3("EditSearch", siVariantType.siString, "", "", "", false, false);
      oCustomProperty.AddParameter3("EditReplace", siVariantType.siString, "", "", "", false, false);
      oCustomProperty.AddParameter3("FilterName", siVariantType.siString, "", null, null, false, true);
      oCustomProperty.AddParameter3("FilterActive", siVariantType.siBool, false, false, true, false, false);
      oCustomProperty.AddParameter3("FilterExclude", siVariantType.siString, "true", null, null, false, false);
      oCustomProperty.AddParameter3("FilterOperator", siVariantType.siString, "Equals", "", "", false, false);
      oCustomProperty.AddParameter3("FilterValue", siVariantType.siString, "ObjectName", "", "", false, false);
      oCustomProperty.AddParameter3("NameFilters", siVariantType.siString, "", "", "", false, false);
      oCustomProperty.AddParameter3("FiltersMessage", siVariantType.siString, "", "", "", false, true);
      Refresh(oCustomProperty, in_ctxt);
      return true;
    }
    /// <summary>
    /// Clear empties the layout before it is rebuilt, so each call draws it from scratch. Item
    /// names must match the parameters made in Define, and button names must match the case labels
    /// in PPGEvent.
    /// </summary>
    public bool DefineLayout(Context in_ctxt)
    {
      PPGLayout oLayout;
      PPGItem oItem;
      oLayout = (PPGLayout)in_ctxt.Source;
      oLayout.Clear();

      //Refresh button
      oLayout.AddButton("Refresh", "");

      oLayout.AddRow();
      {
        // Display current items
        oItem = oLayout.AddItem("DisplayItems", "Results by page", "Number");
        oItem.SetAttribute("NoSlider", true);
        oItem.SetAttribute("CX", 100);

        // Display all items
        oItem = oLayout.AddItem("AllItems", "/", "edit");
        oItem.SetAttribute("NoSlider", true);
        oItem.SetAttribute("CX", 100);
        oLayout.AddStaticText(" items");

        oLayout.EndRow();
      }

      oLayout.AddRow();
      {
        // Add grid
        oItem = oLayout.AddItem("Grid", null, null);
        oItem.SetAttribute("NoLabel", true);
        oItem.SetAttribute("WidthPercentage", 80);

        // oItem keeps the Actions group, so the WidthPercentage of 20 set after EndGroup applies
        // to the whole group and pairs with the grid's 80.
        oItem = oLayout.AddGroup("Actions", true, 0);

        // Undo/Redo
        oLayout.AddRow();
        oLayout.AddButton("Undo", "");
        oLayout.AddButton("Redo", "");
        oLayout.EndRow();

        oLayout.AddGroup("Search and replace", true, 0);
        oLayout.AddItem("EditSearch", "Search", "edit");
        oLayout.AddItem("EditReplace", "Replace", "edit");
        oLayout.AddButton("SearchReplace", "Search & Replace");
        oLayout.EndGroup();

        oLayout.AddButton("Remove", "Delete item");

        oLayout.AddButton("Sort", "Sort selected column");

        // End  command group
        oLayout.EndGroup();
        oItem.SetAttribute("WidthPercentage", 20);
        oLayout.EndRow();

      }

      // Status
      oLayout.AddRow();
      {
        oItem = oLayout.AddItem("FiltersMessage", "Filters", null);
        oItem.SetAttribute("WidthPercentage", 65);
        oLayout.AddItem("FilterActive", "Active", null);
        oLayout.EndRow();
      }

      // Result pages
      oLayout.AddRow();
      {
        oLayout.AddButton("PreviousPage", "<- Previous");
        // Current page number
        oItem = oLayout.AddItem("CurPage", "Page", "Number");
        oItem.SetAttribute("NoSlider", true);
        oItem.SetAttribute("CX", 100);

        // Pages number
        oItem = oLayout.AddItem("Pages", "/", "Number");
        oItem.SetAttribute("NoSlider", true);
        oItem.SetAttribute("CX", 100);
        oLayout.AddStaticText(" pages");
        oLayout.AddButton("NextPage", "Next  ->");
        oLayout.EndRow();
      }

      // Filters
      oLayout.AddGroup("Filters", true, 0);

      //Filter column
      oLayout.AddRow();
      {

        oItem = oLayout.AddGroup("", false, 0);
        oItem.SetAttribute("NoLabel", true);
        oLayout.AddButton("GetColumnFilters", "Get filters on selected column");
        oLayout.AddItem("FilterName", "Active Column ", "");
        oLayout.EndGroup();

        // List of filters
        PPGItem ListBox = oLayout.AddItem("NameFilters", "Names filters", "ListBox");
        ListBox.SetAttribute("MultiSelectionListBox", false);
        ListBox.SetAttribute("CY", 50);
        ListBox.SetAttribute("NoLabel", true);
        oItem = oLayout.AddButton("RemoveFilter", "Remove filter");
        oLayout.EndRow();
      }
      oLayout.AddRow();
      {
        oItem = oLayout.AddButton("AddFilter", "Add filter");
        oItem = oLayout.AddItem("FilterExclude", "Value", "Combo");
        // Combo UIItems alternate label and stored value, so choosing "Is" stores "true" and
        // choosing "Is not" stores "false".
        oItem.UIItems = new object[] { "Is", "true", "Is not", "false" };
        // Filter Operator
        oItem = oLayout.AddItem("FilterOperator", "", "Combo");
        // Labels are shown to the user, and the second entry of each pair is stored in
        // FilterOperator; for example "bigger than" stores "IsBigger".
        oItem.UIItems = new object[] { "equal to", "Equals", "bigger than", "IsBigger", "bigger or equal than", "IsBiggerOrEqual", "smaller than", "IsSmaller", "smaller or equal than", "IsSmallerOrEqual", "containing", "Contains" };
        oItem.SetAttribute("NoLabel", true);

        // Filter value
        oItem = oLayout.AddItem("FilterValue", "", "edit");
        oItem.SetAttribute("NoLabel", true);
        oLayout.EndRow();
      }

      // End filter group
      oLayout.EndGroup();
      return true;
    }

    /// <summary>
    /// Handles page initialisation, closing, button clicks and parameter edits. Buttons that change
    /// the filter list set the Refresh attribute so the page redraws with the new list box items.
    /// </summary>
    public bool PPGEvent(Context in_ctxt)
    {
      PPGEventContext oContext = (PPGEventContext)in_ctxt;
      siPPGEventID eventID = oContext.EventID;

      if (eventID == siPPGEventID.siOnInit)
      {
        CustomProperty oCustomProp = (CustomProperty)oContext.Source;
        Refresh(oCustomProp, in_ctxt);
      }
      else if (eventID == siPPGEventID.siOnClosed)
      {
        CustomProperty oCustomProp = (CustomProperty)oContext.Source;
        Log("OnClosed called for " + oCustomProp.FullName);
      }
      else if (eventID == siPPGEventID.siButtonClicked)
      {
        CustomProperty oCustomProp = (CustomProperty)oContext.Source;
        // The Button attribute holds the script name given to AddButton in DefineLayout.
        String button = (String)oContext.GetAttribute("Button");
        switch (button)
        {
          case "Refresh":
            Refresh(oCustomProp, in_ctxt);
            break;
          case "Undo":
            // When no more undo available, Binder.Undo() function return false
            if (!Binder.Undo())
              Error("Nothing to undo !!");
            break;
          case "Redo":
            // When no more redo available, Binder.Redo() function return false
            if (!Binder.Redo())
              Error("Nothing to redo !!");
            break;
          case "PreviousPage":
            Binder.PreviousPage();
            break;
          case "NextPage":
            Binder.NextPage();
            break;
          case "Remove":
            // The selection is saved before removal, and RedoSelection restores it after Refresh
            // has rebuilt the rows.
            Binder.SaveSelection();

            // Get selected cells of next target (remove duplicates)
            List<int[]> indices = Binder.Selection.SelectedCells;

            // Each selected cell is an int array whose index 1 is the grid row. Rows are
            // deduplicated so that several cells in one row add its target only once; for example,
            // cells (0,2), (3,2) and (1,5) give rows 2 and 5.
            List<int> selectedRows = new List<int>();
            String selection = "";
            // Sort selected rows (remove duplicate and save list)
            foreach (int[] itemToDelete in indices)
            {

              if (!selectedRows.Contains(itemToDelete[1]))
              {
                selectedRows.Add(itemToDelete[1]);
                // DisplayedRows maps a visible grid row to its index in Rows, and Values[1] is the
                // Target column, the second one added in InitBinding. Each target is followed by a
                // comma.
                selection += (String)Binder.Rows[Binder.DisplayedRows[itemToDelete[1]]].Values[1] + ",";

              }
            }

            if (selection != "")
            {
              // Substring drops the trailing comma, so "a,b," becomes "a,b". Refresh then re-reads
              // the items, because the command changes the source's items.
              GetXSI().ExecuteCommand("RemoveActionItem", new Object[] { ASource.FullName, selection.Substring(0, selection.Length - 1) });
              Refresh(oCustomProp, in_ctxt);
              Binder.RedoSelection();
            }
            else
            {
              Error("Please select some cells");
            }
            break;

          case "Sort":
            Binder.SaveSelection();

            // Get selection columns
            List<int> SortCols = Binder.Selection.SelectedColumns;
            // Only the first selected column is used for sorting.
            if (SortCols.Count > 0)
            {
              // Get Grid Data
              GridData GD = oCustomProp.Parameters["Grid"].get_Value(0) as GridData;

              // Get Column name
              string Col = GD.GetColumnLabel(SortCols[0]);
              // The sort is keyed by the column label read from the grid data, not by its index.
              Binder.ToggleSortMode(Col);
            }
            else
              Error("Please select a column !");
            break;
          case "SearchReplace":
            Binder.SearchReplace();
            break;
          case "GetColumnFilters":
            Binder.GetColumn();
            // Refresh Listbox items
            oCustomProp.PPGLayout["NameFilters"].UIItems = Binder.GetFilters((String)oCustomProp.Parameters["FilterName"].get_Value(0));
            // Setting the Refresh attribute makes the page redraw so that the new UIItems appear.
            in_ctxt.SetAttribute("Refresh", true);
            break;
          case "AddFilter":
            String Column = (String)oCustomProp.Parameters["FilterName"].get_Value(0);
            Binder.AddFilter(Column);
            // Refresh Listbox items
            oCustomProp.PPGLayout["NameFilters"].UIItems = Binder.GetFilters(Column);
            in_ctxt.SetAttribute("Refresh", true);
            break;
          case "RemoveFilter":
            int NameFilter;
            // return false if filter value is not a number
            if (!Int32.TryParse((String)oCustomProp.Parameters["NameFilters"].get_Value(0), out NameFilter))
              break;

            String ColName = (String)oCustomProp.Parameters["FilterName"].get_Value(0);
            Binder.RemoveFilter(ColName, NameFilter);

            // Refresh Listbox items
            oCustomProp.PPGLayout["NameFilters"].UIItems = Binder.GetFilters(ColName);
            in_ctxt.SetAttribute("Refresh", true);
            break;

        }
      }
      else if (eventID == siPPGEventID.siParameterChange)
      {
        // For parameter changes the event source is the Parameter itself, so the property is
        // reached through its Parent.
        Parameter changedParam = (Parameter)oContext.Source;
        CustomProperty oCustomProp = (CustomProperty)changedParam.Parent;
        String changedParamScriptName = changedParam.ScriptName;
        switch (changedParamScriptName)
        {
          // User change DisplayItems
          case "DisplayItems":
            Binder.SetDisplayItems();
            break;
          case "CurPage":
            Binder.SetCurPage();
            break;
          case "Grid":
            Binder.ValueChanged();
            break;
          case "FilterActive":
            Binder.SetFilterActive();
            break;
        }
      }
      return true;
    }

    /// <summary>
    /// Rebinds every page parameter, rebuilds the grid data from the current selection, and asks
    /// the page to redraw. Define, OnInit and the Refresh and Remove buttons all call it.
    /// </summary>
    private void Refresh(CustomProperty prop, Context in_ctxt)
    {
      InitBinding((GridData)prop.Parameters["Grid"].get_Value(0),
      prop.PPGLayout["Grid"],
      prop.Parameters["DisplayItems"],
      prop.Parameters["AllItems"],
      prop.Parameters["CurPage"],
      prop.Parameters["Pages"],
      prop.Parameters["EditSearch"],
      prop.Parameters["EditReplace"],
      prop.Parameters["FilterName"],
      prop.Parameters["FilterExclude"],
      prop.Parameters["FilterOperator"],
      prop.Parameters["FilterValue"],
      prop.Parameters["FiltersMessage"],
      prop.Parameters["FilterActive"]);
      InitXSIBinding();
      in_ctxt.SetAttribute("Refresh", true);
    }


    /// <summary>
    /// The Binder, its columns and InitUI are set up only when Binder is null. Search/replace and
    /// filtering are bound again on every call with the Parameter objects fetched by the current
    /// Refresh.
    /// </summary>
    private void InitBinding(GridData inGrid, PPGItem inGridItem, Parameter inDisplayItemsParam, Parameter inMaxItemsParam, Parameter inCurPageParam, Parameter inPagesParam,
      Parameter inSearchParam, Parameter inReplaceParam, Parameter inFilterColumnParam, Parameter inFilterExcludeParam, Parameter inFilterOperatorParam, Parameter inFilterValueParam, Parameter inFilterMessageParam, Parameter inFilterActiveParam)
    {
      if (Binder == null)
      {
        Binder = new XSIDataBinder(inGrid, inGridItem, "Item");
        // Add 4 columns to Grid
        Binder.AddColumn("Active", false, typeof(bool));
        Binder.AddColumn("Target", false, typeof(string));
        Binder.AddColumn("Type", true, typeof(string));
        Binder.AddColumn("Source", false, typeof(string));

        // Init UI 
        Binder.InitUI(inDisplayItemsParam, inMaxItemsParam, inCurPageParam, inPagesParam);
      }

      // should be recalled every time we refresh the binding

      // Init Search/Replace & Filters actions
      Binder.InitSearchReplace(inSearchParam, inReplaceParam);
      Binder.InitFiltering(inFilterColumnParam, inFilterExcludeParam, inFilterOperatorParam, inFilterValueParam, inFilterMessageParam, inFilterActiveParam);
    }

    /// <summary>
    /// Create the data source with items data
    /// </summary>
    private void InitXSIBinding()
    {
      // objs starts empty, so if nothing is selected, or the first selected object is not an
      // ActionSource, the grid is given an empty list.
      List<ActionObj> objs = new List<ActionObj>();
      //Get selected actions
      XSICollection selObjs = (XSICollection)GetXSI().ExecuteCommand("GetValue", new object[] { "SelectionList" });
      if (selObjs.Count > 0)
      {
        // if first element is an Action Source
        if (selObjs.get_Items(0) is ActionSource)
        {
          // Store actionsource to be accessed by search, replace, delete functions
          ASource = selObjs.get_Items(0) as ActionSource;


          //For each item in action add a line in Grid
          foreach (AnimationSourceItem item in ASource.SourceItems)
          {
            objs.Add(new ActionObj(item));

          }
        }
      }
      // Assigning Source hands the Binder a new list of rows on every refresh.
      Binder.Source = objs;

    }

  }

/// <summary>
/// Wraps one AnimationSourceItem. Each property reads from and writes to the wrapped item, so a
/// setter changes the scene item directly.
/// </summary>
class ActionObj
{
  // reference to Action item
  private AnimationSourceItem Item;
  public ActionObj(AnimationSourceItem inItem)
  {
    Item = inItem;
  }
  public bool Active
  {
    get
    {
      return Item.Active;
    }
    set
    {
      Item.Active = value;
    }
  }
  public String Target
  {
    get
    {
      return Item.Target;
    }
    set
    {
      Item.Target = value;
    }
  }
  public String Type
  {
    get
    {
      return Item.Type;
    }
  }
  /// <summary>
  /// Gives the source as text: the value of a StaticSource, the fixed word "FCurve", or the
  /// Definition parameter of an Expression. An exception gives a fixed message, and any other
  /// source type gives "Unknown".
  /// </summary>
  public String Source
  {
    get
    {
      try
      {
        if (Item.Source is StaticSource)
        {
          StaticSource SS = Item.Source as StaticSource;
          return SS.Value.ToString();
        }
        else if (Item.Source is FCurve)
        {
          return "FCurve";
        }
        else if (Item.Source is Expression)
        {
          Expression Exp = Item.Source as Expression;
          return (String)Exp.Parameters["Definition"].get_Value(0);
        }
      }
      catch (Exception)
      {
        return "Source not implemented by XSI SDK";
      }
      return "Unknown";
    }
    // Parses the text into the runtime type of the current static value, handling only Double,
    // Single, Int32 and Boolean. Other value types and non-static sources are left as they are,
    // and parse errors are swallowed. For example, a double 1.5 set to "2.25" becomes 2.25, while
    // "abc" leaves 1.5 unchanged.
    set
    {
      try
      {
        if (Item.Source is StaticSource)
        {
          StaticSource SS = Item.Source as StaticSource;
          // GetType().ToString() returns the full type name, such as "System.Double", which the
          // case labels compare against.
          switch (SS.Value.GetType().ToString())
          {
            case "System.Double":
              SS.Value = Double.Parse(value);
              break;
            case "System.Single":
              SS.Value = float.Parse(value);
              break;
            case "System.Int32":
              SS.Value = int.Parse(value);
              break;
            case "System.Boolean":
              SS.Value = Boolean.Parse(value);
              break;
          }
        }
      }
      catch (Exception)
      {
      }
    }
  }
}
