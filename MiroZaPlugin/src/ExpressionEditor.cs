/*
 * Builds a property page that lists scene expressions in a grid and lets the user edit, filter,
 * sort, page through and select from them. Define creates the parameters and DefineLayout arranges
 * them, with both ending up at Refresh. Refresh hands the parameters to one XSIDataBinder held in
 * the Binder field. It then gathers Expression objects from the current selection or the whole
 * scene and assigns them to Binder.Source. PPGEvent routes button clicks and parameter changes to
 * that same Binder, so Binder must exist before any event other than init reaches it.
 */
using System.Collections.Generic;
using Softimage.XSIOM;

public class ExpressionEditor : Base
{
	private XSIDataBinder Binder;

	/// <summary>
	/// Runs when the property is created. It adds every parameter the layout and InitBinding look
	/// up by name, so renaming one here means renaming it in both places. It then calls the
	/// two-argument Refresh, which fills the grid because Binder is still null or empty at that
	/// point.
	/// </summary>
	public bool Define( Context in_ctxt ) 
	{
		CustomProperty oCustomProperty;
		oCustomProperty = (CustomProperty)in_ctxt.Source;
		oCustomProperty.AddGridParameter("Grid");
		oCustomProperty.AddParameter3("ColumnsChooser", siVariantType.siString, "FullName,Object,Parameter,Definition,Targets,Active", "", "", false, false);
		// DisplayItems defaults to 30 rows per page, accepts 1 to 250, and has a suggested range
		// of 1 to 100.
		oCustomProperty.AddParameter2("DisplayItems", siVariantType.siInt4, 30, 1, 250, 1, 100, siParamClassification.siClassifUnknown, 4, null, null, null);
		oCustomProperty.AddParameter2("AllItems", siVariantType.siString, "0 / 0", "", "", "", "", siParamClassification.siClassifUnknown, 2, null, null, null);
		oCustomProperty.AddParameter2("CurPage", siVariantType.siInt4, 0, 0, 1000000, 0, 1000000, siParamClassification.siClassifUnknown, 4, null, null, null);		
		oCustomProperty.AddParameter2("Pages", siVariantType.siInt4, 0, 0, 1000000, 0, 1000000, siParamClassification.siClassifUnknown, 2, null, null, null);		
		oCustomProperty.AddParameter3("EditSearch", siVariantType.siString, "", "", "", false, false);
		oCustomProperty.AddParameter3("EditReplace", siVariantType.siString, "", "", "", false, false);
		oCustomProperty.AddParameter3("FilterName", siVariantType.siString, "", null, null, false, true);
		// FilterExclude defaults to "true", which matches the "Is" entry of its combo.
		// FilterOperator defaults to "Equals", which matches "equal to". The defaults therefore
		// start as a valid combo choice.
		oCustomProperty.AddParameter3("FilterActive", siVariantType.siBool, false, false, true, false, false);
		oCustomProperty.AddParameter3("FilterExclude", siVariantType.siString, "true", null, null, false, false);
		oCustomProperty.AddParameter3("FilterOperator", siVariantType.siString, "Equals", "", "", false, false);
		oCustomProperty.AddParameter3("FilterValue", siVariantType.siString, "ObjectName", "", "", false, false);
		oCustomProperty.AddParameter3("NameFilters", siVariantType.siString, "", "", "", false, false);
		oCustomProperty.AddParameter3("FiltersMessage", siVariantType.siString, "", "", "", false, true);
		// SearchType 0 selects the first combo entry, "Expressions on objects". InitXSIBinding
		// branches on the values 0 to 3.
		oCustomProperty.AddParameter3("SearchType", siVariantType.siInt4, 0, 0, 1000000, false, false);
		Refresh(oCustomProperty, in_ctxt);
		return true;
	}

	/// <summary>
	/// Rebuilds the whole page each time it runs, because Clear removes any earlier layout. The
	/// row, group and end calls must stay balanced, or later items land in the wrong row or group.
	/// </summary>
	public bool DefineLayout( Context in_ctxt ) 
	{
		PPGLayout oLayout;
		PPGItem oItem;
		PPGItem oListItem;
		oLayout = (PPGLayout)in_ctxt.Source;
		oLayout.Clear();		
		oLayout.AddGroup("Search expressions", true, -1);
		oLayout.AddRow();
		oLayout.AddButton("Refresh", "Get expressions !!");
		oItem = oLayout.AddItem("SearchType", "", "Combo");
		oItem.SetAttribute("NoLabel", true);
		oLayout.EndRow();
		// The combo values 0 to 3 are the search types that InitXSIBinding tests. Type 0 finds
		// expressions on the selection, 1 those using it, 2 both, and 3 all of them.
		oItem.UIItems = new object [] {"Expressions on objects",0, "Expressions using objects",1, "Expressions on and using objects",2, "All Expressions",3 };
		oLayout.EndGroup();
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
		oItem = oLayout.AddItem("Grid");
		oItem.SetAttribute("NoLabel", true);
		oItem.SetAttribute("WidthPercentage", 80);
		// oItem keeps this group so that its width can be set after the group is closed, further
		// down.
		oItem = oLayout.AddGroup("Actions", true );
		oLayout.AddRow();
		oLayout.AddButton("Undo", "");
		oLayout.AddButton("Redo", "");
		oLayout.EndRow();
		oLayout.AddGroup("Search and replace", true);
		oLayout.AddItem("EditSearch", "Search", "edit");
		oLayout.AddItem("EditReplace", "Replace", "edit");
		oLayout.AddButton("SearchReplace", "Search & Replace");
		oLayout.EndGroup();
		oLayout.AddRow();
		oLayout.AddButton("SelectObjs", "Select objects");
		oLayout.AddButton("SelectTargets", "Select targets");
		oLayout.EndRow();
		oLayout.AddButton("Sort", "Sort selected column");
		oListItem = oLayout.AddItem("ColumnsChooser", "Columns", "ListBox");
		oListItem.SetAttribute("MultiSelectionListBox", true);
		oListItem.SetAttribute("CY", 96);
		oLayout.EndGroup();
		// oItem still holds the Actions group added above, because the controls added since then
		// were not assigned to it (the list box went to oListItem). So this width applies to the
		// whole Actions column, not to the last control added.
		oItem.SetAttribute("WidthPercentage", 16);
		oLayout.EndRow();
		oLayout.AddRow();
		oItem = oLayout.AddItem("FiltersMessage", "Filters");
		oItem.SetAttribute("WidthPercentage", 65);
		oLayout.AddItem("FilterActive", "Active");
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
		oLayout.AddGroup("Filters", true);
		oLayout.AddRow();
		oItem = oLayout.AddGroup("", false);
		oItem.SetAttribute("NoLabel", true);
		oLayout.AddButton("GetColumnFilters", "Get filters on selected column");
		oLayout.AddItem("FilterName", "Active Column ", "");
		oLayout.EndGroup();
		oItem = oLayout.AddItem("NameFilters", "Names filters", "ListBox");
		oItem.SetAttribute("MultiSelectionListBox", false);
		oItem.SetAttribute("CY", 50);
		oItem.SetAttribute("NoLabel", true);
		oItem = oLayout.AddButton("RemoveFilter", "Remove filter");
		oLayout.EndRow();
		oLayout.AddRow();
		oItem = oLayout.AddButton("AddFilter", "Add filter");
		oItem = oLayout.AddItem("FilterExclude", "Value", "Combo");
		oItem.UIItems = new object [] {"Is","true", "Is not", "false"};
		oItem = oLayout.AddItem("FilterOperator", "", "Combo");
		// The stored values are the second item of each pair, such as "IsBiggerOrEqual". They
		// reach the binder through the FilterOperator parameter given to InitFiltering.
		oItem.UIItems = new object [] {"equal to","Equals","bigger than","IsBigger","bigger or equal than","IsBiggerOrEqual","smaller than","IsSmaller","smaller or equal than","IsSmallerOrEqual","containing","Contains"};
		oItem.SetAttribute("NoLabel", true);
		oItem = oLayout.AddItem("FilterValue", "", "edit");
		oItem.SetAttribute("NoLabel", true);
		oLayout.EndRow();
		oLayout.EndGroup();
		return true;
	}

	/// <summary>
	/// The siOnClosed case only writes a log line, and parameters not named in the inner switches
	/// are ignored.
	/// </summary>
	public bool PPGEvent( Context in_ctxt ) 
	{
		PPGEventContext oPPGCtxt = (PPGEventContext)in_ctxt;
		siPPGEventID eventID = oPPGCtxt.EventID;
		switch (eventID)
		{		
		case siPPGEventID.siOnInit:
		{
			CustomProperty prop = (CustomProperty)oPPGCtxt.Source;
			// Uses the two-argument Refresh, so reopening the page gathers expressions again only
			// if Binder is missing or empty.
			Refresh(prop, in_ctxt);
		}
		break;
		case siPPGEventID.siOnClosed:
		{
			CustomProperty prop = (CustomProperty)oPPGCtxt.Source;
			Log("OnClosed called for " + prop.FullName);
		}
		break;
		case siPPGEventID.siButtonClicked:
		{  
			CustomProperty prop = (CustomProperty)oPPGCtxt.Source;
			string cmdName = (string)oPPGCtxt.GetAttribute("Button");
			switch (cmdName)
			{
				case "Undo":
				// Undo and Redo report an error when the binder returns false, meaning it had
				// nothing to undo or redo.
				if(!Binder.Undo())
					Error("Nothing to undo !!");
				break;
			case "Redo":
				if(!Binder.Redo())
					Error("Nothing to redo !!");
				break;
			case "PreviousPage":
				Binder.PreviousPage();
				break;
			case "NextPage":
				Binder.NextPage();
				break;
			case "Refresh":
				// The Refresh button forces a new gathering pass even when Binder already holds
				// rows, using the current SearchType.
				Refresh(prop, in_ctxt, true);
				break;
			case "Sort":
				// SaveSelection runs before Selection is read, here and in the select cases below.
				// When several columns are selected, only the first one's label is passed to
				// ToggleSortMode.
				Binder.SaveSelection();
				List<int> mCols = Binder.Selection.SelectedColumns;
				if(mCols.Count > 0)
				{
					GridData grid = prop.Parameters["Grid"].Value as GridData;
					string mCol = grid.GetColumnLabel(mCols[0]);
					Binder.ToggleSortMode(mCol);
				}
				else
					Error("Please select a column !");
				break;
			case "SearchReplace":
				Binder.SearchReplace();
				break;
			case "SelectObjs":	
				Binder.SaveSelection();
				// cell[1] is used as a row index into DisplayedRows, so it points at a visible
				// row. iExists makes sure each row is handled once even if several of its cells
				// are selected.
				List<int[]> mCells = Binder.Selection.SelectedCells;
				if(mCells.Count > 0)
				{
					XSICollection objsToSelect = (XSICollection)GetFactory().CreateObject("XSI.Collection");
					List<int> iExists = new List<int>();
					foreach (int[] cell in mCells) 
					{
						if(!iExists.Contains(cell[1]))
						{
							// Values[0] follows the first AddColumn call in InitBinding
							// (FullName). If the columns were reordered there, this would read a
							// different column. Names that the dictionary cannot find return null
							// and are skipped.
							string mParamName = (string)Binder.Rows[Binder.DisplayedRows[cell[1]]].Values[0];
							object objToSelect = GetXSI().Dictionary.GetObject(mParamName ,false);
							if(objToSelect != null)
								objsToSelect.Add(objToSelect);
							iExists.Add(cell[1]);
						}
					}
					if(objsToSelect.Count > 0)	
						GetXSI().ExecuteCommand("SelectObj", new object[] { objsToSelect.GetAsText(), "ASITIS", false });
				}
				else
					Error("Please select some cells !");
				break;
			case "SelectTargets":
				Binder.SaveSelection();
				List<int[]> mCellsT = Binder.Selection.SelectedCells;
				if(mCellsT.Count > 0)
				{
					XSICollection objsToSelect = (XSICollection)GetFactory().CreateObject("XSI.Collection");
					List<int> iExists = new List<int>();
					foreach (int[] cell in mCellsT) 
					{
						if(!iExists.Contains(cell[1]))
						{
							// Values[5] follows the sixth AddColumn call (Targets), a
							// comma-separated list of names. For example, "a.posx,b.posy" gives
							// two lookups.
							string mTargets = (string)Binder.Rows[Binder.DisplayedRows[cell[1]]].Values[5];
							string[] arrTargets = mTargets.Split(",".ToCharArray());
							foreach (string target in arrTargets) 
							{
								object objToSelect = GetXSI().Dictionary.GetObject(target ,false);
								if(objToSelect != null)
									objsToSelect.Add(objToSelect);
								
							}
							iExists.Add(cell[1]);
						}
					}
					if(objsToSelect.Count > 0)	
						GetXSI().ExecuteCommand("SelectObj", new object[] { objsToSelect.GetAsText(), "ASITIS", false });
				}
				else
					Error("Please select some cells !");
				break;
			case "GetColumnFilters":
				Binder.GetColumn();
				// FilterName is read only after GetColumn has run. The list box items are
				// replaced, and the Refresh attribute is set so the page redraws with them.
				prop.PPGLayout["NameFilters"].UIItems = Binder.GetFilters((string)prop.Parameters["FilterName"].Value);
				in_ctxt.SetAttribute("Refresh", true);
				break;
			case "AddFilter":
				string mColName = (string)prop.Parameters["FilterName"].Value;
				Binder.AddFilter(mColName);
				prop.PPGLayout["NameFilters"].UIItems = Binder.GetFilters(mColName);
				in_ctxt.SetAttribute("Refresh", true);
				break;
			case "RemoveFilter":
				int mIndexFilter;
				// The NameFilters value is parsed as an index. If it does not parse, for example
				// when no entry is selected, the click does nothing.
				bool bInt =int.TryParse((string)prop.Parameters["NameFilters"].Value, out mIndexFilter);
				if(bInt)
				{
					string mColName2 = (string)prop.Parameters["FilterName"].Value;
					Binder.RemoveFilter(mColName2, mIndexFilter);
					prop.PPGLayout["NameFilters"].UIItems = Binder.GetFilters(mColName2);
					in_ctxt.SetAttribute("Refresh", true);
				}
				break;
			}
		}
		break;
		
		case siPPGEventID.siParameterChange:
		{
			Parameter changed = (Parameter)oPPGCtxt.Source;
			// For a parameter change, Source is the Parameter itself, so the property is reached
			// through its Parent.
			CustomProperty prop = (CustomProperty)changed.Parent;
			string mParam = changed.ScriptName;
			switch (mParam){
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
			case "ColumnsChooser":
				Binder.SetVisibleColumns();
				break;
			}
		}
		break;
		}
		return true;
	}
	/// <summary>
	/// Gathers expressions only when no binder exists yet or it holds no rows. Otherwise it just
	/// rebinds the parameters.
	/// </summary>
	private void Refresh(CustomProperty prop, Context in_ctxt)
	{
		Refresh(prop, in_ctxt, (Binder == null || Binder.IsEmpty));
    }
	
	/// <summary>
	/// Always runs InitBinding first, because InitXSIBinding assigns Binder.Source and needs Binder
	/// to exist. The Refresh attribute asks the page to redraw afterwards.
	/// </summary>
	private void Refresh(CustomProperty prop, Context in_ctxt, bool RefreshExpressions)
	{
		int mSearchType = (int)prop.Parameters["SearchType"].Value;
		
		InitBinding((GridData)prop.Parameters["Grid"].Value,
					prop.PPGLayout["Grid"], 
					prop.Parameters["ColumnsChooser"],
					prop.PPGLayout["ColumnsChooser"],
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
		if (RefreshExpressions) {
		   	InitXSIBinding(mSearchType);
		}
		in_ctxt.SetAttribute("Refresh", true);
	}
	
	private void InitBinding(GridData inGrid,
							 PPGItem inGridItem,
							 Parameter inColumnChooserParam,
							 PPGItem inColumnChooserPPGItem,
							 Parameter inDisplayItemsParam,
							 Parameter inMaxItemsParam,
							 Parameter inCurPageParam,
							 Parameter inPagesParam,
							 Parameter inSearchParam,
							 Parameter inReplaceParam,
							 Parameter inFilterColumnParam,
							 Parameter inFilterExcludeParam,
							 Parameter inFilterOperatorParam ,
							 Parameter inFilterValueParam,
							 Parameter inFilterMessageParam,
							 Parameter inFilterActiveParam)
	{
		// Columns and the paging parameters are set up only once, when Binder is first created.
		// The column order here fixes the Values indexes 0 (FullName) and 5 (Targets) used by the
		// select buttons. FullName and Targets are added but hidden.
		if (Binder == null) {
			Binder = new XSIDataBinder(inGrid, inGridItem, "Expr");
			XSIDataColumn colName = Binder.AddColumn("FullName", true, typeof(string));
			colName.Visible = false;
			Binder.AddColumn("Object", true, typeof(string));
			Binder.AddColumn("Parameter", true, typeof(string));
			Binder.AddColumn("Active", false, typeof(bool));
			Binder.AddColumn("Definition", false, typeof(string));
			colName = Binder.AddColumn("Targets", true, typeof(string));
			colName.Visible = false;
			Binder.InitUI(inDisplayItemsParam, inMaxItemsParam, inCurPageParam, inPagesParam);
		}
		// Search/replace, the column chooser and filtering are rebound on every call, using the
		// parameters of the property passed in.
		Binder.InitSearchReplace(inSearchParam, inReplaceParam);
		Binder.InitColumnChooser(inColumnChooserParam, inColumnChooserPPGItem);
		Binder.InitFiltering(inFilterColumnParam, inFilterExcludeParam, inFilterOperatorParam, inFilterValueParam, inFilterMessageParam, inFilterActiveParam);
		
	}
	
	/// <summary>
	/// Collects the expressions into a fresh list and replaces Binder.Source with it, so the result
	/// of a previous call is not kept.
	/// </summary>
	private void InitXSIBinding(int inSearchType)
	{
		List<ExprObj> expressions = new List<ExprObj>();
		// The selection list is read once and used by both passes below.
		XSICollection objsCollec = (XSICollection)GetXSI().ExecuteCommand("GetValue", new object[] { "SelectionList" });
		// Types 1 and 3 skip the "on" pass. Type 0, type 2 and any other value run it.
		switch(inSearchType) {
		case 1:
		case 3:
			break;
		default:
			// Get expression ON
			foreach (object obj in objsCollec) 
			{
				X3DObject object3D = obj as X3DObject;
				if(object3D != null )
				{
					// For 3D objects, only parameters driven by an expression source are returned.
					// Selected items that are neither X3DObject nor Property add nothing.
					ParameterCollection sources = object3D.NodeAnimatedParameters(siSourceType.siExpressionSource, false);
					foreach (Parameter param in sources) 
					{
						expressions.Add(new ExprObj(param.Source as Expression));
					}
				}
				else if(obj is Property)
				{
					ParameterCollection propParams = (obj as Property).Parameters;
					foreach (Parameter param in propParams) 
					{
						DataSource source = param.Source;
						if(source != null && source is Expression)
							expressions.Add(new ExprObj(source as Expression));
					}
				}
			}
			break;
		}
		// Every type except 0 runs the "using" pass over the objects returned by FindObjects. Only
		// the Expression instances among them are kept.
		if(inSearchType != 0)
		{
			// Get expression USING
			XSICollection mSceneObjs = (XSICollection)GetXSI().ExecuteCommand("FindObjects", new object[] { "", "{12723EB2-7DDB-11D0-A57F-00A0C91412DE}" });
			bool exists = false;
			List<SIObject> targets = new List<SIObject>();
			foreach (object obj in mSceneObjs) 
			{
				if(obj is Expression )
				{
					Expression expression = obj as Expression;
					// Expressions whose full name contains "transient." are skipped for every
					// type.
					if(!expression.FullName.Contains("transient."))
					{
						if(inSearchType == 3)
						{    // ALL
							expressions.Add(new ExprObj(expression));
						}
						else 
						{
							if(expression.InputPorts.Count > 0)
							{
								// The targets list is shared across expressions and cleared for
								// each one, so it only ever holds the current expression's input
								// port targets.
								targets.Clear();
								foreach (InputPort inputPort in expression.InputPorts) 
								{
									if(inputPort.Target2 != null)
										targets.Add(inputPort.Target2 as SIObject);
								}
								if(targets.Count > 0)
								{
									foreach (object target in objsCollec) 
									{
										SIObject sITarget = target as SIObject;
										if(sITarget != null)
										{
											foreach (SIObject trg in targets) 
											{
												// This is a substring test. A target counts when its
												// FullName contains the selected object's Name, so
												// "cube.kine.local.posx" matches a selected object
												// named "cube".
												if(trg.FullName.Contains(sITarget.Name))
												{
													exists = true;
													break;
												}
											}
											if(exists)
											{
												// Type 2 may have listed it already in the "on" pass.
												if(!expressions.Exists(e => e.mObj.FullName == expression.FullName))
													expressions.Add(new ExprObj(expression));
												// The exists flag is declared outside the loops, so
												// it is reset here before the next expression is
												// checked. The break stops after the first matching
												// selected object, which adds the expression only
												// once in this pass.
												exists = false;
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// The binder receives the whole list at once, in the order gathered. The "on" results come
		// first, then the "using" results.
		Binder.Source = expressions;
	}
}
