/*
 * Drives a property page that lists the mapping rules of the mixer template selected in the scene,
 * one From/To row per rule, in a paged, sortable, filterable grid with undo, search and replace,
 * and rule deletion. Define creates the page's parameters and DefineLayout arranges them. PPGEvent
 * then routes buttons and parameter changes to one XSIDataBinder. Refresh builds that binder on
 * first use, rebinds its search and filter inputs, then reloads the rules from the current
 * selection. Every button handler other than Refresh therefore relies on Refresh having already
 * run, from Define or from the page's init event.
 */
using System;
using System.Collections.Generic;

//XSI SDK
using Softimage.XSIOM;

public class TemplateEditor : Base
{
    //===========================
    private XSIDataBinder Binder;
    // The mixer template whose rules the grid shows, kept for Delete item.
    private ProjectItem Template;

    /// <summary>
    /// Creates every parameter the layout and binder use. The script names here are the keys read
    /// later by Refresh, PPGEvent and DefineLayout, so renaming one means changing it in all of
    /// them.
    /// </summary>
    public bool Define(Context in_ctxt)
    {
        CustomProperty oCustomProperty;
        oCustomProperty = (CustomProperty)in_ctxt.Source;

        oCustomProperty.AddGridParameter("Grid");
        // Rows per page: default 30, allowed range 1 to 250.
        oCustomProperty.AddParameter2("DisplayItems", siVariantType.siInt4, 30, 1, 250, 1, 100, siParamClassification.siClassifUnknown, 4);

        // Handed to the binder as its item-count display, starting as "0 / 0".
        oCustomProperty.AddParameter2("AllItems", siVariantType.siString, "0 / 0", "", "", "", "", siParamClassification.siClassifUnknown, 2);

        // Current page and page count, both limited to 0 through 1000000.
        oCustomProperty.AddParameter2("CurPage", siVariantType.siInt4, 0, 0, 1000000, 0, 1000000, siParamClassification.siClassifUnknown, 4);
        oCustomProperty.AddParameter2("Pages", siVariantType.siInt4, 0, 0, 1000000, 0, 1000000, siParamClassification.siClassifUnknown, 2);


        // Search and replace texts, passed to the binder by InitSearchReplace on every Refresh.
        oCustomProperty.AddParameter3("EditSearch", siVariantType.siString, "", "", "", false, false);
        oCustomProperty.AddParameter3("EditReplace", siVariantType.siString, "", "", "", false, false);


        // FilterName and FiltersMessage are read-only through the last argument of AddParameter3,
        // so they show values set from code.
        oCustomProperty.AddParameter3("FilterName", siVariantType.siString, "", null, null, false, true);
        oCustomProperty.AddParameter3("FilterActive", siVariantType.siBool, false, false, true, false, false);

        // These defaults are among the stored values of the combos built in DefineLayout: "true"
        // for FilterExclude and "Equals" for FilterOperator.
        oCustomProperty.AddParameter3("FilterExclude", siVariantType.siString, "true", null, null, false, false);
        oCustomProperty.AddParameter3("FilterOperator", siVariantType.siString, "Equals", "", "", false, false);
        oCustomProperty.AddParameter3("FilterValue", siVariantType.siString, "ObjectName", "", "", false, false);
        oCustomProperty.AddParameter3("NameFilters", siVariantType.siString, "", "", "", false, false);
        oCustomProperty.AddParameter3("FiltersMessage", siVariantType.siString, "", "", "", false, true);


        // Builds the binder and loads the rules at creation time, so the grid is already filled
        // when the page first opens.
        Refresh(oCustomProperty, in_ctxt);
        return true;
    }

    /// <summary>
    /// Lays the page out top to bottom: page size and item count, then the grid with an action
    /// column beside it, then the filter summary, page navigation and the filter editor. Button
    /// script names given here are the strings PPGEvent switches on.
    /// </summary>
    public bool DefineLayout(Context in_ctxt)
    {
        PPGLayout oLayout;
        PPGItem oItem;
        oLayout = (PPGLayout)in_ctxt.Source;
        oLayout.Clear();
        oLayout.AddButton("Refresh", "");


        //== Results by page
        oLayout.AddRow();
        oItem = oLayout.AddItem("DisplayItems", "Results by page", "Number");
        oItem.SetAttribute("NoSlider", true);
        oItem.SetAttribute("CX", 100);

        oItem = oLayout.AddItem("AllItems", "/", "edit");
        oItem.SetAttribute("NoSlider", true);
        oItem.SetAttribute("CX", 100);
        oLayout.AddStaticText(" items", -1, -1);
        oLayout.EndRow();

        //== Grid
        oLayout.AddRow();
        oItem = oLayout.AddItem("Grid", null, null);
        oItem.SetAttribute("NoLabel", true);
        // The grid takes 80 percent of the row. The action group beside it gets the other 20.
        oItem.SetAttribute("WidthPercentage", 80);

        //== Action box
        oItem = oLayout.AddGroup("Actions", true, 0);
        oLayout.AddRow();
        oLayout.AddButton("Undo", "");
        oLayout.AddButton("Redo", "");
        oLayout.EndRow();

        //== Search and replace
        oLayout.AddGroup("Search and replace", true, 0);
        oLayout.AddItem("EditSearch", "Search", "edit");
        oLayout.AddItem("EditReplace", "Replace", "edit");
        oLayout.AddButton("SearchReplace", "Search & Replace");
        oLayout.EndGroup();

        oLayout.AddButton("Remove", "Delete item");
        oLayout.AddButton("Sort", "Sort selected column");
        oLayout.EndGroup();
        // oItem still holds the Actions group returned by AddGroup above, so this width goes to
        // that group after it has been closed.
        oItem.SetAttribute("WidthPercentage", 20);

        oLayout.EndRow();


        //== Filters
        oLayout.AddRow();
        oItem = oLayout.AddItem("FiltersMessage", "Filters", null);
        oItem.SetAttribute("WidthPercentage", 65);
        oLayout.AddItem("FilterActive", "Active", null);
        oLayout.EndRow();

        oLayout.AddRow();
        oLayout.AddButton("PreviousPage", "<- Previous");
        oItem = oLayout.AddItem("CurPage", "Page", "Number");
        oItem.SetAttribute("NoSlider", true);
        oItem.SetAttribute("CX", 100);

        oItem = oLayout.AddItem("Pages", "/", "Number");
        oItem.SetAttribute("NoSlider", true);
        oItem.SetAttribute("CX", 100);
        oLayout.AddStaticText(" pages", -1, -1);
        oLayout.AddButton("NextPage", "Next  ->");
        oLayout.EndRow();

        oLayout.AddGroup("Filters", true, 0);

        oLayout.AddRow();

        oItem = oLayout.AddGroup("", false, 0);
        oItem.SetAttribute("NoLabel", true);
        oLayout.AddButton("GetColumnFilters", "Get filters on selected column");
        oLayout.AddItem("FilterName", "Active Column ", "");
        oLayout.EndGroup();


        // Single-selection list of the active column's filters. RemoveFilter parses its value as
        // an index.
        PPGItem oItems = oLayout.AddItem("NameFilters", "Names filters", "ListBox");
        oItems.SetAttribute("MultiSelectionListBox", false);
        oItems.SetAttribute("CY", 50);
        oItems.SetAttribute("NoLabel", true);

        oLayout.AddButton("RemoveFilter", "Remove filter");
        oLayout.EndRow();

        oLayout.AddRow();
        oLayout.AddButton("AddFilter", "Add filter");

        oItem = oLayout.AddItem("FilterExclude", "Value", "Combo");
        // Combo items alternate label and stored value, so choosing "Is not" stores "false" in
        // FilterExclude.
        oItem.UIItems = new object[] { "Is", "true", "Is not", "false" };

        oItem = oLayout.AddItem("FilterOperator", "", "Combo");
        // The stored value, such as "IsBiggerOrEqual", is what FilterOperator holds and what
        // reaches the binder through InitFiltering.
        oItem.UIItems = new object[] { "equal to", "Equals", "bigger than", "IsBigger", "bigger or equal than", "IsBiggerOrEqual", "smaller than", "IsSmaller", "smaller or equal than", "IsSmallerOrEqual", "containing", "Contains" };
        oItem.SetAttribute("NoLabel", true);

        oItem = oLayout.AddItem("FilterValue", "", "edit");
        oItem.SetAttribute("NoLabel", true);

        oLayout.EndRow();

        oLayout.EndGroup();

        return true;
    }

    /// <summary>
    /// Routes page events. Init reloads the grid, closing only logs, and buttons and parameter
    /// changes go to Binder. Binder is the field set in InitBinding, so these handlers depend on
    /// Refresh having run on this same object.
    /// </summary>
    public bool PPGEvent(Context in_ctxt)
    {
        PPGEventContext oEventContext = (PPGEventContext)in_ctxt;
        siPPGEventID eventID = oEventContext.EventID;
        switch (eventID)
        {
            //=== Init Bindings
            case siPPGEventID.siOnInit:
                {
                    CustomProperty oProp = (CustomProperty)oEventContext.Source;
                    Refresh(oProp, in_ctxt);
                    break;
                }
            case siPPGEventID.siOnClosed:
                {
                    CustomProperty oProp = (CustomProperty)oEventContext.Source;
                    Log("OnClosed called for " + oProp.FullName);
                    break;
                }
            case siPPGEventID.siButtonClicked:
                {
                    //===== Refresh
                    CustomProperty oProp = (CustomProperty)oEventContext.Source;
                    // The Button attribute carries the script name given to AddButton in
                    // DefineLayout.
                    string button = (string)oEventContext.GetAttribute("Button");

                    switch (button)
                    {
                        case ("Refresh"):
                            {
                                Refresh(oProp, in_ctxt);
                                break;
                            }
                        //=== Undo
                        case ("Undo"):
                            {
                                // A false result from Undo or Redo shows an error and leaves the
                                // grid as it is.
                                if (!Binder.Undo())
                                    Error("Nothing to undo !!");
                                break;
                            }
                        //=== Redo
                        case ("Redo"):
                            {
                                if (!Binder.Redo())
                                    Error("Nothing to redo !!");
                                break;
                            }
                        //===== Page
                        case ("PreviousPage"):
                            {
                                Binder.PreviousPage();
                                break;
                            }
                        case ("NextPage"):
                            {
                                Binder.NextPage();
                                break;
                            }
                        //======= Remove item
                        case ("Remove"):
                            {
                                // Saves the selection first, so RedoSelection can put it back
                                // after Refresh rebuilds the rows.
                                Binder.SaveSelection();
                                List<int[]> SelectedCells = Binder.Selection.SelectedCells;
                                List<int> SelectedItems = new List<int>();
                                // Each entry is a cell pair, and index 1 is taken as the row. A
                                // row is counted once even when several of its cells are selected.
                                // Its rule is numbered from 1, in the order InitXSIBinding listed
                                // the rules.
                                foreach (int[] RowCol in SelectedCells)
                                {
                                    int Rule = Binder.Rows[Binder.DisplayedRows[RowCol[1]]].Index + 1;
                                    if (!SelectedItems.Contains(Rule))
                                        SelectedItems.Add(Rule);
                                }
                                if (SelectedItems.Count == 0)
                                    Error("Please select some cells");
                                else
                                {
                                    // Highest number first, so the rules still to remove keep
                                    // their numbers.
                                    SelectedItems.Sort();
                                    // Sort then Reverse gives descending order: rules 2, 5, 3
                                    // become 2, 3, 5 and then 5, 3, 2.
                                    SelectedItems.Reverse();
                                    foreach (int Rule in SelectedItems)
                                        GetXSI().ExecuteCommand("RemoveMappingRule", new object[] { Template.FullName, Rule });
                                    // Reloads the rules so rows and numbers match the template
                                    // again before the saved selection is restored.
                                    Refresh(oProp, in_ctxt);
                                    Binder.RedoSelection();
                                }
                                break;
                            }
                        //======= Sort
                        case ("Sort"):
                            {
                                Binder.SaveSelection();
                                // Only the first selected column is used. Its grid label is the
                                // name passed to ToggleSortMode, so repeated clicks toggle the
                                // sort on that column.
                                List<int> SelectedColumns = Binder.Selection.SelectedColumns;
                                if (SelectedColumns.Count > 0)
                                {
                                    GridData grid = oProp.Parameters["Grid"].get_Value(0) as GridData;
                                    String name = grid.GetColumnLabel(SelectedColumns[0]);
                                    Binder.ToggleSortMode(name);
                                }
                                else
                                    Error("Please select a column !");

                                break;
                            }

                        //======= Search and replace
                        case ("SearchReplace"):
                            {
                                Binder.SearchReplace();
                                break;
                            }

                        //======= Filters
                        case ("GetColumnFilters"):
                            {
                                // FilterName is read only after GetColumn has run. The list box is
                                // then refilled with the binder's filters for that column.
                                Binder.GetColumn();
                                String attribute = (String)oProp.Parameters["FilterName"].get_Value(0);
                                oProp.PPGLayout["NameFilters"].UIItems = Binder.GetFilters(attribute);
                                // Setting Refresh redraws the page so the new list box items
                                // appear.
                                in_ctxt.SetAttribute("Refresh", true);

                                break;
                            }
                        case ("AddFilter"):
                            {
                                String attribute = (String)oProp.Parameters["FilterName"].get_Value(0);
                                // Adds a filter for the active column, then shows that column's
                                // updated filter list.
                                Binder.AddFilter(attribute);
                                oProp.PPGLayout["NameFilters"].UIItems = Binder.GetFilters(attribute);
                                in_ctxt.SetAttribute("Refresh", true);

                                break;
                            }
                        case ("RemoveFilter"):
                            {
                                int SelectedIndex;
                                // The list box value is taken as the filter's index. If it does
                                // not parse, for example an empty value when nothing is selected,
                                // nothing is removed and the page is not redrawn.
                                if (Int32.TryParse((String)oProp.Parameters["NameFilters"].get_Value(0), out SelectedIndex))
                                {
                                    String attribute = (String)oProp.Parameters["FilterName"].get_Value(0);
                                    Binder.RemoveFilter(attribute, SelectedIndex);
                                    oProp.PPGLayout["NameFilters"].UIItems = Binder.GetFilters(attribute);
                                    in_ctxt.SetAttribute("Refresh", true);
                                }
                                break;
                            }
                    }
                    break;
                }
            case siPPGEventID.siParameterChange:
                {
                    // Only changes to DisplayItems, CurPage, Grid and FilterActive reach the
                    // binder. Edits to any other parameter are ignored here.
                    Parameter oParameter = (Parameter)oEventContext.Source;
                    CustomProperty oProp;
                    oProp = (CustomProperty)oParameter.Parent;
                    String sParameterName = oParameter.ScriptName;
                    switch (sParameterName)
                    {
                        case ("DisplayItems"):
                            {
                                Binder.SetDisplayItems();
                                break;
                            }
                        case ("CurPage"):
                            {
                                Binder.SetCurPage();
                                break;
                            }

                        case ("Grid"):
                            {
                                Binder.ValueChanged();
                                break;
                            }

                        case ("FilterActive"):
                            {
                                Binder.SetFilterActive();
                                break;
                            }
                    }
                    break;
                }
        }
        return true;
    }

    //===========================
    private void Refresh(CustomProperty prop, Context in_ctxt)
    {
        // Rebinds the page's parameters, then reloads the rules. The order matters because
        // InitXSIBinding assigns to Binder, which InitBinding creates on the first call.
        InitBinding(
                (GridData)prop.Parameters["Grid"].get_Value(0),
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
                prop.Parameters["FilterActive"]

            );

        InitXSIBinding();

        // Asks the page to redraw so the grid shows the newly loaded rows.
        in_ctxt.SetAttribute("Refresh", true);
    }


    private void InitBinding(
        GridData inGrid,
        PPGItem inGridItem,
        Parameter inDisplayItemsParam,
        Parameter inMaxItemsParam,
        Parameter inCurPageParam,
        Parameter inPagesParam,
        Parameter inSearchParam,
        Parameter inReplaceParam,
        Parameter inFilterColumnParam,
        Parameter inFilterExcludeParam,
        Parameter inFilterOperatorParam,
        Parameter inFilterValueParam,
        Parameter inFilterMessageParam,
        Parameter inFilterActiveParam
        )
    {
        // The binder, its From and To string columns and its paging controls are built once, so
        // the same binder object stays in use across refreshes. Search and filter parameters are
        // rebound on every call.
        if (Binder == null)
        {
            Binder = new XSIDataBinder(inGrid, inGridItem, "Item");
            Binder.AddColumn("From", false, typeof(string));
            Binder.AddColumn("To", false, typeof(string));
            Binder.InitUI(inDisplayItemsParam, inMaxItemsParam, inCurPageParam, inPagesParam);
        }

        Binder.InitSearchReplace(inSearchParam, inReplaceParam);
        Binder.InitFiltering(inFilterColumnParam, inFilterExcludeParam, inFilterOperatorParam, inFilterValueParam, inFilterMessageParam, inFilterActiveParam);
    }

    private void InitXSIBinding()
    {
        List<TemplateItemObj> Items = new List<TemplateItemObj>();

        // Uses the current scene selection. Rules are loaded only when its first item is of type
        // "MixerProp". Otherwise the binder gets an empty list and Template keeps its earlier
        // value.
        XSICollection sel = (XSICollection)GetXSI().ExecuteCommand("GetValue", new object[] { "SelectionList" });
        if (sel.Count > 0 && (sel.get_Items(0) as SIObject).Type == "MixerProp")
        {
            Template = sel.get_Items(0) as ProjectItem;
            // count is read once from GetNumMappingRules, and rules are numbered from 1. A
            // template with 3 rules yields items 1, 2 and 3, and one with 0 rules yields none.
            for (int count = (int)GetXSI().ExecuteCommand("GetNumMappingRules", new object[] { sel.get_Items(0) }), ii = 1; ii <= count; ii++)
            {
                Items.Add(new TemplateItemObj(GetXSI(), sel.get_Items(0) as ProjectItem, ii));
            }
        }

        // Hands the new list, which may be empty, to the binder as its rows.
        Binder.Source = Items;
    }
}
