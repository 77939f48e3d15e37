/*
 * Builds a Softimage custom property page that shows the selected 3D objects in a paged,
 * filterable and sortable grid through an XSIDataBinder. Define registers the parameters and
 * DefineLayout arranges them on two tabs. PPGEvent routes events to the binder. On the first
 * siOnInit event, InitBinding creates the single binder and ties it to those parameters. After
 * that, button clicks and parameter changes are forwarded to it. The "Get values from selection"
 * button rebuilds the row list from the current scene selection.
 */
using System;
using System.Collections.Generic;
using Softimage.XSIOM;

/// <summary>
/// Plugin callback class. The binder field is the only state kept between events, so every handler
/// after siOnInit works on the same binder instance.
/// </summary>
public class DataBindingTest : Base
{
	/// <summary>
	/// Stays null until the first siOnInit event reaches InitBinding. Every button and parameter
	/// handler in PPGEvent dereferences it, so those handlers assume that initialization has
	/// already run.
	/// </summary>
	private XSIDataBinder Binder; 

    /// <summary>
    /// Registers every parameter the layout and the event code look up by script name. Renaming any
    /// of them means changing the matching strings in DefineLayout, PPGEvent and InitBinding too.
    /// </summary>
    public bool Define(Context in_ctxt)
	{
		// User interface of the Custom Property

		CustomProperty oCP = (CustomProperty)in_ctxt.Source;

		// --------------- Data binding code ---------------
		// CAREFUL with the following parameters names, they are not chosen randomly 
		// (in most cases they can take final value '""', you need to ask your instructor)
		// With this part of the code, PPG will be able to display and save Data bound to the 
		// PPG.
		oCP.AddGridParameter("TestGrid");
		// The default is a comma-separated list of all twelve column names, in the same order and
		// spelling as the AddColumn calls in InitBinding.
		oCP.AddParameter3("ColumnsChooser", siVariantType.siString, "Name,Type,IsVisible,PosX,PosY,PosZ,RotX,RotY,RotZ,SclX,SclY,SclZ", "", "", false, false);
		// Rows per page, default 20, limited to 0 to 250. The binder reacts to changes through
		// SetDisplayItems.
		oCP.AddParameter3("DisplayItems", siVariantType.siInt4, 20, 0, 250, false, false);
		// Read-only text (the last AddParameter3 argument is ReadOnly) that starts as "0 / 0". It
		// is shown next to DisplayItems in the layout.
		oCP.AddParameter3("AllItems", siVariantType.siString, "0 / 0", "", "", false, true);
		// One-based page index, 1 to 10000. Editing it is routed to Binder.SetCurPage, and the
		// Previous and Next buttons go through the binder as well.
		oCP.AddParameter3("CurPage", siVariantType.siInt4, 1, 1, 10000, false, false);
		// Read-only page count, 0 to 10000, shown after the "/" label beside CurPage.
		oCP.AddParameter3("Pages", siVariantType.siInt4, 1, 0, 10000, false, true);

		// Filter Parameters
		oCP.AddParameter3("FilterName", siVariantType.siString, "", null, null, false, true);
		// If not created with the XSIDataBinder, this parameter must be a boolean (ConvertBoolSoftimage)
		oCP.AddParameter3("NameFilter", siVariantType.siBool, false, false, true, false, false);
		// Stored as the string "true" or "false", which are the values of the "Is" and "Is not"
		// combo entries. The default "true" therefore selects "Is".
		oCP.AddParameter3("NameFilterExclude", siVariantType.siString, "true", null, null, false, false);
		// Holds one of the FilterOperator enum names, and the combo in DefineLayout offers exactly
		// those six strings as values. "Equals" is the default.
		oCP.AddParameter3("NameFilterOperator", siVariantType.siString, "Equals", "", "", false, false);
		oCP.AddParameter3("NameFilterValue", siVariantType.siString, "ObjectName", "", "", false, false);
		// Backs the filter list box. The selected entry's value is read back as an integer index
		// when RemoveFilter is clicked.
		oCP.AddParameter3("NameFilters", siVariantType.siString, "", "", "", false, false);
		oCP.AddParameter3("FiltersMessage", siVariantType.siString, "", "", "", false, true);

		// Search Replace
		oCP.AddParameter3("Edit", siVariantType.siDouble, 0, -100, 100, false, false);
		// Range 0 to 2 matches the three combo values: 0 Abs, 1 Add, 2 Add%.
		oCP.AddParameter3("EditMode", siVariantType.siInt4, 0, 0, 2, false, false);
		oCP.AddParameter3("EditSearch", siVariantType.siString, "", "", "", false, false);
		oCP.AddParameter3("EditReplace", siVariantType.siString, "", "", "", false, false);

		// --------------- End of data binding code ---------------


		return true;
	}

    /// <summary>
    /// Rebuilds the page layout from scratch. Clear runs first so a second layout pass does not
    /// stack duplicate controls. The Entries group, with the grid, paging and filter status, is
    /// added on both tabs and bound to the same parameters, so both tabs show one shared state.
    /// </summary>
    public bool DefineLayout(Context in_ctxt)
	{
		PPGLayout oLayout;
		PPGItem oItem;
		oLayout = (PPGLayout)in_ctxt.Source;
		oLayout.Clear();

		// -------------------------------------------------------
		// Filters and Sorting buttons
		oLayout.AddTab("Manage");

		// Sorting 
		oLayout.AddButton("PushValues", "Get values from selection");

		// Search & Replace
		oLayout.AddGroup("Edit");
		oLayout.AddItem("EditSearch", "Search", "edit");
		oLayout.AddItem("EditReplace", "Replace", "edit");
		oLayout.AddButton("SearchReplace", "Search & Replace");
		oLayout.AddRow();
		oItem = oLayout.AddItem("EditMode", "Mode", "Combo");
		// UIItems alternates display label and stored value, so this yields three entries whose
		// values are 0, 1 and 2.
		oItem.UIItems = new object[] { "Abs", 0, "Add", 1, "Add%", 2 };

		// Edit has no label of its own and sits on the same row as the Mode combo, after it.
		oItem = oLayout.AddItem("Edit", "", "Number");
		oItem.SetAttribute("NoLabel", true);
		oLayout.EndRow();
		oLayout.EndGroup();

		// Entries
		oLayout.AddGroup("Entries");
		oLayout.AddRow();
		oItem = oLayout.AddItem("DisplayItems", "Results by page", "Number");
		oItem.SetAttribute("NoSlider", true);
		oItem.SetAttribute("CX", 100);
		oItem = oLayout.AddItem("AllItems", "/", "edit");
		oItem.SetAttribute("NoSlider", true);
		oItem.SetAttribute("CX", 100);
		oLayout.AddStaticText(" items");
		oLayout.EndRow();
		oLayout.AddRow();
		oLayout.AddButton("Undo", "");
		oLayout.AddButton("Redo", "");
		oLayout.EndRow();

		// The data bound grid
		oItem = oLayout.AddItem("TestGrid", null, null);
		oItem.SetAttribute("NoLabel", true);

		oLayout.AddRow();
		oItem = oLayout.AddItem("FiltersMessage", "Filters", null);
		oItem.SetAttribute("WidthPercentage", 65);
		oLayout.AddItem("NameFilter", "Active", null);
		oLayout.EndRow();

		oLayout.AddRow();
		oLayout.AddButton("PreviousPage", "<- Previous");
		oItem = oLayout.AddItem("CurPage", "Page", "Number");
		oItem.SetAttribute("NoSlider", true);
		oItem.SetAttribute("CX", 100);
		oItem = oLayout.AddItem("Pages", "/", "Number");
		oItem.SetAttribute("NoSlider", true);
		oItem.SetAttribute("CX", 100);
		oLayout.AddStaticText(" pages");
		oLayout.AddButton("NextPage", "Next  ->");
		oLayout.EndRow();
		oLayout.EndGroup();
		// -------------------------------------------------------
		// Filters
		oLayout.AddGroup("Filters", true, 0);
		oLayout.AddRow();

		// add group and rows to group all those elements to the left
		oItem = oLayout.AddGroup("", false, 0);
		oItem.SetAttribute("NoLabel", true);
		oLayout.AddButton("GetColumnFilters", "Get filters on selected column");
		oLayout.AddItem("FilterName", "Active Column ", "");
		oLayout.EndGroup();
		// The items are not set here. They are filled from Binder.GetFilters whenever filters are
		// fetched, added or removed.
		PPGItem oFilters = oLayout.AddItem("NameFilters", "Names filters", "ListBox");
		oFilters.SetAttribute("MultiSelectionListBox", false);
		oFilters.SetAttribute("CY", 50);
		oFilters.SetAttribute("NoLabel", true);
		oItem = oLayout.AddButton("RemoveFilter", "Remove filter");
		oLayout.EndRow();
		oLayout.AddRow();
		oItem = oLayout.AddButton("AddFilter", "Add filter");
		oItem = oLayout.AddItem("NameFilterExclude", "Value", "Combo");
		// Label and value pairs. The combo stores the strings "true" or "false" in
		// NameFilterExclude.
		oItem.UIItems = new object[] { "Is", "true", "Is not", "false" };
		oItem = oLayout.AddItem("NameFilterOperator", "", "Combo");
		oItem.UIItems = new object[] { "equal to", "Equals", "bigger than", "IsBigger",
			"bigger or equal than", "IsBiggerOrEqual", "smaller than", "IsSmaller",
			"smaller or equal than", "IsSmallerOrEqual", "containing", "Contains" };
		oItem.SetAttribute("NoLabel", true);

		oItem = oLayout.AddItem("NameFilterValue", "", "edit");
		oItem.SetAttribute("NoLabel", true);
		oLayout.EndRow();
		oLayout.EndGroup();
		// -------------------------------------------------------
		// Visible Columns Management
		oLayout.AddTab("Grid options");
		oLayout.AddGroup("Columns", true, 0);
		oLayout.AddRow();
		// add group and rows to group the left panel
		oItem = oLayout.AddGroup("", false, 0);
		oItem.SetAttribute("NoLabel", true);
		oLayout.AddRow();
		oLayout.AddButton("MoveL", "<-");
		oLayout.AddStaticText("  Move column");
		oLayout.AddButton("MoveR", "->");
		oLayout.EndRow();
		oLayout.AddRow();
		// The six sort buttons only cover the first six columns. PPGEvent maps Sort0 to Sort5 onto
		// those column names by hand.
		oLayout.AddButton("Sort0", "Sort by Name");
		oItem = oLayout.AddButton("Sort1", "Sort by Type");
		oItem = oLayout.AddButton("Sort2", "Sort by Visibilty");
		oItem = oLayout.AddButton("Sort3", "Sort by PosX");
		oItem = oLayout.AddButton("Sort4", "Sort by PosY");
		oItem = oLayout.AddButton("Sort5", "Sort by PosZ");
		oLayout.EndRow();
		oLayout.EndGroup();

		// The list box for the columns chooser (because the delimiter is a',' this is not
		// a single line string (then: siControlString), because the delimiter is a'|' it's not a
		// list box (then: StringArray)
		oItem = oLayout.AddItem("ColumnsChooser", "Columns", "ListBox");
		// Multi-selection lets several columns be ticked at once. Any change is handed to
		// Binder.SetVisibleColumns.
		oItem.SetAttribute("MultiSelectionListBox", true);
		oItem.SetAttribute("CY", 80);
		oLayout.EndRow();
		oLayout.EndGroup();

		// -------------------------------------------------------
		// Entries
		oLayout.AddGroup("Entries");
		oLayout.AddRow();
		oItem = oLayout.AddItem("DisplayItems", "Results by page", "Number");
		oItem.SetAttribute("NoSlider", true);
		oItem.SetAttribute("CX", 100);
		oItem = oLayout.AddItem("AllItems", "/", "edit");
		oItem.SetAttribute("NoSlider", true);
		oItem.SetAttribute("CX", 100);
		oLayout.AddStaticText(" items");
		oLayout.EndRow();

		// The data bound grid
		oItem = oLayout.AddItem("TestGrid", null, null);
		oItem.SetAttribute("NoLabel", true);

		oLayout.AddRow();
		oItem = oLayout.AddItem("FiltersMessage", "Filters", null);
		// Same controls as on the Manage tab, with a wider status field (85 percent instead of
		// 65).
		oItem.SetAttribute("WidthPercentage", 85);
		oLayout.AddItem("NameFilter", "Active", null);
		oLayout.EndRow();

		oLayout.AddRow();
		oLayout.AddButton("PreviousPage", "<- Previous");
		oItem = oLayout.AddItem("CurPage", "Page", "Number");
		oItem.SetAttribute("NoSlider", true);
		oItem.SetAttribute("CX", 100);
		oItem = oLayout.AddItem("Pages", "/", "Number");
		oItem.SetAttribute("NoSlider", true);
		oItem.SetAttribute("CX", 100);
		oLayout.AddStaticText(" pages");
		oLayout.AddButton("NextPage", "Next  ->");
		oLayout.EndRow();
		oLayout.EndGroup();

		return true;
	}

    /// <summary>
    /// Handles all property page events and always returns true. Most actions are delegated to
    /// Binder. Those that change list box items or the row source also set the "Refresh" attribute
    /// so the page redraws.
    /// </summary>
    public bool PPGEvent(Context in_ctxt)
	{
		String refreshString = "Refresh";
		PPGEventContext oCtx = (PPGEventContext)in_ctxt;
		siPPGEventID eventID = oCtx.EventID;
		switch (eventID)
		{
			case siPPGEventID.siOnInit:
				{
					CustomProperty oCP = (CustomProperty)oCtx.Source;
					// Each parameter and layout item is fetched by script name and passed in the
					// order InitBinding expects. The grid data comes from the parameter's value.
					InitBinding((GridData)oCP.Parameters["TestGrid"].get_Value(0), oCP.PPGLayout["TestGrid"],
						oCP.Parameters["ColumnsChooser"], oCP.PPGLayout["ColumnsChooser"],
						oCP.Parameters["DisplayItems"], oCP.Parameters["AllItems"], oCP.Parameters["CurPage"],
						oCP.Parameters["Pages"], oCP.Parameters["FilterName"],
						oCP.Parameters["NameFilterExclude"], oCP.Parameters["NameFilterOperator"],
						oCP.Parameters["NameFilterValue"], oCP.Parameters["FiltersMessage"],
						oCP.Parameters["NameFilter"], oCP.Parameters["EditMode"], oCP.Parameters["Edit"],
						oCP.Parameters["EditSearch"], oCP.Parameters["EditReplace"]);
					break;
				}
			case siPPGEventID.siOnClosed:
				{
					break;
				}
			case siPPGEventID.siButtonClicked:
				{
					// --------------- Event code ---------------
					CustomProperty oCP = (CustomProperty)oCtx.Source;
					String in_szButton = (String)oCtx.GetAttribute("Button");
					switch (in_szButton)
					{
						case "Undo":
							// Undo and Redo return false when there is nothing to step back to or
							// forward to. That case is reported as an error instead of being
							// ignored.
							if (!Binder.Undo())
								Error("Nothing to undo !!");
							break;
						case "Redo":
							if (!Binder.Redo())
								Error("Nothing to redo !!");
							break;
						case "PushValues":
							// Replaces the binder's rows with the current selection. Refresh is
							// then set so the page shows the new rows.
							InitXSIBinding((GridData)oCP.Parameters["TestGrid"].get_Value(0),
								oCP.PPGLayout["TestGrid"], (int)oCP.Parameters["DisplayItems"].get_Value(0));
							in_ctxt.SetAttribute(refreshString, true);
							break;
						case "MoveL":
							{
								Binder.MoveColumnLeft();
								break;
							}
						case "MoveR":
							{
								Binder.MoveColumnRight();
								break;
							}
						case "PreviousPage":
							{
								Binder.PreviousPage();
								break;
							}
						case "NextPage":
							{
								Binder.NextPage();
								break;
							}
						case "SearchReplace":
							{
								Binder.SearchReplace();
								break;
							}
						case "Sort0":
							{
								// Takes a column name rather than a button index, so it must match
								// a name registered with AddColumn.
								Binder.ToggleSortMode("Name");
								break;
							}
						case "Sort1":
							{
								Binder.ToggleSortMode("Type");
								break;
							}
						case "Sort2":
							{
								Binder.ToggleSortMode("IsVisible");
								break;
							}
						case "Sort3":
							{
								Binder.ToggleSortMode("PosX");
								break;
							}
						case "Sort4":
							{
								Binder.ToggleSortMode("PosY");
								break;
							}
						case "Sort5":
							{
								Binder.ToggleSortMode("PosZ");
								break;
							}
						case "GetColumnFilters":
							{
								// The filter list is fetched for the column name held in
								// FilterName only after GetColumn returns, so these two steps must
								// stay in this order.
								Binder.GetColumn();

								// update filters list box
								oCP.PPGLayout["NameFilters"].UIItems =
									Binder.GetFilters((String)oCP.Parameters["FilterName"].get_Value(0));
								in_ctxt.SetAttribute(refreshString, true);
								break;
							}
						case "AddFilter":
							{
								// get column we are adding the filter on
								String sColumnName = (String)oCP.Parameters["FilterName"].get_Value(0);
								// The filter is added to whichever column was last loaded into
								// FilterName, not the grid's current selection.
								Binder.AddFilter(sColumnName);
								// update filters list box
								oCP.PPGLayout["NameFilters"].UIItems =
									Binder.GetFilters(sColumnName);
								in_ctxt.SetAttribute(refreshString, true);
								break;
							}
						case "RemoveFilter":
							{
								int iFilterIndex;
								// The list box value is the selected filter's position as text.
								// For example, "2" parses to index 2.
								bool filtersParsed = int.TryParse(
									(String)oCP.Parameters["NameFilters"].get_Value(0), out iFilterIndex);

								// if no filter is selected the string is empty and cannot be parsed
								if (filtersParsed)
								{
									// get column we are removing the filter from
									String sColumnName = (String)oCP.Parameters["FilterName"].get_Value(0);
									Binder.RemoveFilter(sColumnName, iFilterIndex);
									// update filters list box
									oCP.PPGLayout["NameFilters"].UIItems =
										Binder.GetFilters(sColumnName);
									in_ctxt.SetAttribute(refreshString, true);
								}
								break;
							}
					}
					break;
					// --------------- End of event code ---------------
				}
			case siPPGEventID.siTabChange:
				{
					String in_szTabName = (String)oCtx.GetAttribute("Tab");
					Log("Tab changed to: " + in_szTabName);
					break;
				}
			case siPPGEventID.siParameterChange:
				{
					// --------------- Event Code ---------------
					Parameter oParameter = (Parameter)oCtx.Source;
					// The page's source here is the changed parameter, so the owning property is
					// reached through its parent.
					CustomProperty oCP = (CustomProperty)oParameter.Parent;
					String scriptName = oParameter.ScriptName;
					// Only seven script names are forwarded to the binder. Every other parameter
					// change is just logged below.
					switch (scriptName)
					{
						case "ColumnsChooser":
							{
								Binder.SetVisibleColumns();
								break;
							}
						case "DisplayItems":
							{
								Binder.SetDisplayItems();
								break;
							}
						case "CurPage":
							{
								Binder.SetCurPage();
								break;
							}
						case "TestGrid":
							{
								// Fired when a cell in the grid is edited, which lets the binder
								// take the new value.
								Binder.ValueChanged();
								break;
							}
						case "NameFilter":
							{
								Binder.SetFilterActive();
								break;
							}
						case "Edit":
							{
								Binder.EditChanged();
								break;
							}
						case "EditMode":
							{
								Binder.EditModeChanged();
								break;
							}
					}
					Log("Parameter Changed: " + scriptName);
					break;
				}
			// --------------- End of event code ---------------
		}

		return true;
	}

    /// <summary>
    /// Runs on every siOnInit, but the null check means the binder is built and wired only the
    /// first time. Later inits reuse the existing binder and ignore the parameters passed in.
    /// </summary>
    private void InitBinding(GridData inGrid, PPGItem inGridItem,
	Parameter inColumnChooserParam, PPGItem inColumnChooserItem,
	Parameter inDisplayItemsParam, Parameter inMaxItemsParam, Parameter inCurPageParam,
	Parameter inPagesParam, Parameter inFilterColumnParam, Parameter inFilterExcludeParam,
	Parameter inFilterOperatorParam, Parameter inFilterValueParam, Parameter inFilterMessageParam,
	Parameter inFilterActiveParam, Parameter inEditModeParam, Parameter inEditParam,
	Parameter inSearchParam, Parameter inReplaceParam)
	{
		// create Binder
		if (Binder == null)
		{
			// create Binder
			Binder = new XSIDataBinder(inGrid, inGridItem, "Obj");

			// Add Columns
			Binder.AddColumn("Name", false, typeof(String));
			// Column names and types here must match the ColumnsChooser default string and the
			// names used by the sort buttons.
			Binder.AddColumn("Type", true, typeof(String));
			Binder.AddColumn("IsVisible", false, typeof(bool));
			Binder.AddColumn("PosX", false, typeof(double));
			Binder.AddColumn("PosY", false, typeof(double));
			Binder.AddColumn("PosZ", false, typeof(double));
			Binder.AddColumn("RotX", false, typeof(double));
			Binder.AddColumn("RotY", false, typeof(double));
			Binder.AddColumn("RotZ", false, typeof(double));
			Binder.AddColumn("SclX", false, typeof(double));
			Binder.AddColumn("SclY", false, typeof(double));
			Binder.AddColumn("SclZ", false, typeof(double));

			// Hands the paging, column-chooser and filter parameters to the binder, so it can read
			// and write them directly as the page changes.
			Binder.InitUI(inColumnChooserParam, inColumnChooserItem,
				inDisplayItemsParam, inMaxItemsParam, inCurPageParam, inPagesParam, inFilterColumnParam,
				inFilterExcludeParam, inFilterOperatorParam, inFilterValueParam, inFilterMessageParam, inFilterActiveParam);

			// init Search Replace
			Binder.InitSearchReplace(inSearchParam, inReplaceParam);

			// init Edit, done before adding the source
			Binder.InitEdit(inEditModeParam, inEditParam);
		}
	}

    /// Initializes a test XSI object list and pushes it to the Binder
    /// <param name="inGrid">The grid property. Always check if it's null</param>
    private void InitXSIBinding(GridData inGrid, PPGItem inGridItem, int Items)
	{
		// get the XSI selection
		List<TestXSIObj> oObjList = new List<TestXSIObj>();
		// Asks Softimage for the current selection through the GetValue command with
		// "SelectionList" and casts the result to a collection.
		XSICollection oSelection = (XSICollection)GetXSI().ExecuteCommand("GetValue", new object[] { "SelectionList" });

		// Selected items that are not X3DObjects are skipped. An empty selection leaves an empty
		// list.
		foreach (Object o in oSelection)
		{
			if (o is X3DObject)
			{
				oObjList.Add(new TestXSIObj((X3DObject)o));
			}
		}
		// The new list replaces the binder's previous source as a whole.
		Binder.Source = oObjList;
	}
}

/// <summary>
/// Member names are the exact strings stored by the NameFilterOperator combo.
/// </summary>
public enum FilterOperator
{
	Equals,
	IsBigger,
	IsBiggerOrEqual,
	IsSmaller,
	IsSmallerOrEqual,
	Contains
}

/// <summary>
/// Ordering states for a column, with None meaning no sort is applied.
/// </summary>
public enum ColumnSorting
{
	Ascending,
	Descending,
	None
}
