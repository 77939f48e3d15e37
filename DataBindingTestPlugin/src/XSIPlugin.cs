/*
 * Registers a DataBindingTest property plugin and supplies the data model behind a paged,
 * filterable grid whose rows mirror scene objects. Each XSIDataColumn holds its value type and a
 * list of ColumnFilter conditions, and a row stays visible only if every filter on its column
 * accepts the cell value. Rows keep their cells in an object array indexed by column Index, which
 * RowComparer uses to sort by one column. GridSelection records the widget's selection in absolute
 * row numbers so it can be put back after a page is rebuilt. GridUIHandler holds the layout
 * parameters and flags that turn on each optional feature.
 */
using System;
using System.Collections.Generic;
using Softimage.XSIOM;

public class XSIPlugin : Base
{
	/// <summary>
	/// Sets the plugin's identity and version to 1.0 and registers the single DataBindingTest
	/// property; returning true accepts the load.
	/// </summary>
	public bool Load(PluginRegistrar in_reg)
	{
		in_reg.Author = "Solbevel";
		in_reg.Name = "DataBindingTestPlugin";
		in_reg.Email = "";
		in_reg.URL = "";
		in_reg.Major = 1;
		in_reg.Minor = 0;
		in_reg.RegisterProperty("DataBindingTest");
		return true;
	}

	/// <summary>
	/// Logs the registered plugin name as it unloads and always reports success.
	/// </summary>
	public bool Unload(PluginRegistrar in_reg)
	{
		string PluginName;
		PluginName = in_reg.Name;
		Log(PluginName + " has been unloaded.");
		return true;
	}
}
	/// <summary>
	/// One condition on a column's values: Operator chooses the comparison, Value is the operand,
	/// Type is the only runtime type it tests, and Exclude inverts the result.
	/// </summary>
	public class ColumnFilter
	{
		public object Value;
		public Type Type;
		public bool Exclude;
		public FilterOperator Operator;

		public ColumnFilter(object inValue, Type inType, bool inExclude, FilterOperator inOperator)
		{
			this.Operator = inOperator;
			this.Exclude = inExclude;
			this.Value = inValue;
			this.Type = inType;
		}

		/// <summary>
		/// Values of a different runtime type always pass, so a filter never hides cells it was not
		/// built for. For a matching type, the nested switch picks the comparison, and Exclude
		/// turns the outcome around. For example, IsBigger with Value 5 and Exclude set gives 7 →
		/// false and 3 → true. Types other than string, int, double and bool reach the final
		/// return, which passes them when Exclude is false and hides them when it is true.
		/// </summary>
		public bool Match(object inObject)
		{
			// Needs exact type equality, so a boxed float never matches a filter of Type double.
			if (inObject.GetType() == this.Type)
			{
				bool IsMatch = false;

				switch (this.Operator)
				{
					case FilterOperator.Equals:
						switch (this.Type.ToString())
						{
							case "System.String":
								IsMatch = (string)inObject == (string)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Int32":
								IsMatch = (int)inObject == (int)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Double":
								IsMatch = (double)inObject == (double)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Boolean":
								IsMatch = (bool)inObject == (bool)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;
						}
						break;

					case FilterOperator.IsBigger:
						switch (this.Type.ToString())
						{
							case "System.String":
								// For strings, the ordering operators compare lengths, not
								// alphabetical order: "abc" is bigger than "zz".
								IsMatch = ((string)inObject).Length > ((string)this.Value).Length;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Int32":
								IsMatch = (int)inObject > (int)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Double":
								IsMatch = (double)inObject > (double)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Boolean":
								IsMatch = (bool)inObject != (bool)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;
						}
						break;

					case FilterOperator.IsBiggerOrEqual:
						switch (this.Type.ToString())
						{
							case "System.String":
								IsMatch = ((string)inObject).Length >= ((string)this.Value).Length;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Int32":
								IsMatch = (int)inObject >= (int)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Double":
								IsMatch = (double)inObject >= (double)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Boolean":
								IsMatch = (bool)inObject != (bool)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;
						}
						break;

					case FilterOperator.IsSmaller:
						switch (this.Type.ToString())
						{
							case "System.String":
								IsMatch = ((string)inObject).Length < ((string)this.Value).Length;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Int32":
								IsMatch = (int)inObject < (int)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Double":
								IsMatch = (double)inObject < (double)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Boolean":
								IsMatch = (bool)inObject != (bool)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;
						}
						break;

					case FilterOperator.IsSmallerOrEqual:
						switch (this.Type.ToString())
						{
							case "System.String":
								IsMatch = ((string)inObject).Length <= ((string)this.Value).Length;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Int32":
								IsMatch = (int)inObject <= (int)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Double":
								IsMatch = (double)inObject <= (double)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Boolean":
								IsMatch = (bool)inObject != (bool)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;
						}
						break;

					case FilterOperator.Contains:
						switch (this.Type.ToString())
						{
							case "System.String":
								// String containment is case-sensitive and uses the default
								// ordinal comparison.
								IsMatch = ((string)inObject).Contains((string)this.Value);
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Int32":
								IsMatch = (int)inObject > (int)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Double":
								IsMatch = (double)inObject > (double)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;

							case "System.Boolean":
								IsMatch = (bool)inObject == (bool)this.Value;
								if (!this.Exclude)
									return IsMatch;
								return !IsMatch;
						}
						break;
				}

				return !this.Exclude;
			}
			else
				return true;
		}

		/// <summary>
		/// Builds the phrase shown in the filter message. For example, Exclude with IsBiggerOrEqual
		/// and Value 5 gives "is not bigger or equal than 5". Value must not be null, because
		/// ToString is called on it.
		/// </summary>
		public override string ToString()
		{
			string Op = "";
			switch (this.Operator)
			{
				case FilterOperator.Equals:
					Op = "equal to ";
					break;
				case FilterOperator.IsBigger:
					Op = "bigger than ";
					break;
				case FilterOperator.IsBiggerOrEqual:
					Op = "bigger or equal than ";
					break;
				case FilterOperator.IsSmaller:
					Op = "smaller than ";
					break;
				case FilterOperator.IsSmallerOrEqual:
					Op = "smaller or equal than ";
					break;
				case FilterOperator.Contains:
					Op = "containing ";
					break;
			}
			return (this.Exclude ? "is not " : "is ") + Op + this.Value.ToString();
		}
	}

    /// <summary>
    /// Describes one grid column: its field name and caption, its position in each row's Values
    /// array, its display state, and the filters that decide which rows are shown.
    /// </summary>
    public class XSIDataColumn
    {
      /// <summary>
      /// The .NET type of the cell values; the casting, comparing, sorting and widget-type logic
      /// all switch on its full name.
      /// </summary>
      public Type mType;
      public bool Visible = true;
      public string FieldName = "";
      public string Caption = "";
      /// <summary>
      /// Must equal the position of this column's value in every XSIDataRow.Values, since
      /// RowComparer reads cells by it.
      /// </summary>
      public int Index = 0;
      public bool IsDefault = false;
      public ColumnSorting SortMode = ColumnSorting.None;
      public bool IsReadOnly = false;

      public List<ColumnFilter> Filters;

			public XSIDataColumn(string inFieldName, bool inReadOnly, Type inType)
			{
        // The caption starts as the field name and can be changed later without affecting the
        // field binding.
        this.FieldName = this.Caption = inFieldName;
				this.IsReadOnly = inReadOnly;
				this.mType = inType;
				Filters = new List<ColumnFilter>();
			}

			/// <summary>
			/// Adds one more condition; it does not replace or merge an existing filter, even one
			/// with the same operator.
			/// </summary>
			public void AddFilter(object inValue, Type inType, bool inExclude, FilterOperator inOperator)
			{
				this.Filters.Add(new ColumnFilter(inValue, inType, inExclude, inOperator));
			}

			/// <summary>
			/// Only bool columns are shown as checkboxes; every other type, numbers included, uses
			/// a text cell.
			/// </summary>
			public siGridWidgetColumnType Type
			{
				get
				{
					if (this.mType == typeof(bool))
						return siGridWidgetColumnType.siGridWidgetColumnTypeCheckbox;
					else
						return siGridWidgetColumnType.siGridWidgetColumnTypeText;
				}
			}

			/// <summary>
			/// Combines the filters with AND and stops at the first failure; a column with no
			/// filters accepts everything.
			/// </summary>
			public bool MatchFilters(object inObject)
			{
				foreach (ColumnFilter Cf in this.Filters)
				{
					if (!Cf.Match(inObject))
						return false;
				}
				return true;
			}

			/// <summary>
			/// Turns a value typed into a cell into the column's type. Numeric text is parsed with
			/// the current culture, and doubles and floats are rounded to three decimals, so
			/// "1.23456" becomes 1.235. Text that cannot be parsed, and column types not handled
			/// here, give null. A string or bool column throws InvalidCastException if given a
			/// value of another type.
			/// </summary>
			internal object CastValue(object newValue)
			{
				switch (this.mType.ToString())
				{
					case "System.String":
						return (string)newValue;

					case "System.Boolean":
						return (bool)newValue;

					case "System.Int32":
						if (newValue is string)
						{
							int val;
							if (int.TryParse((string)newValue, out val))
								return val;
						}
						else
							return (int)newValue;
						break;

					case "System.Double":
						if (newValue is string)
						{
							double val;
							if (double.TryParse((string)newValue, out val))
								return Math.Round(val, 3);
						}
						else
							return Math.Round((double)newValue, 3);
						break;
					case "System.Single":
						if (newValue is string)
						{
							float val;
							if (float.TryParse((string)newValue, out val))
								return (float)Math.Round(val, 3);
						}
						else
							return (float)Math.Round(Convert.ToDouble(newValue), 3);
						break;
				}
				return null;

			}

			/// <summary>
			/// Compares a new value with the stored one in the column's type. Unhandled column
			/// types return false, so such values are always treated as changed.
			/// </summary>
			internal bool ValuesEquals(object newValue, object oldValue)
			{
				switch (this.mType.ToString())
				{
					case "System.String":
						return (string)newValue == (string)oldValue;

					case "System.Int32":
						return (int)newValue == (int)oldValue;

					case "System.Double":
						return (double)newValue == (double)oldValue;

					case "System.Single":
						// The rows hold a float column's values as doubles.
						return (float)newValue == Convert.ToSingle(oldValue);

					case "System.Boolean":
						return (bool)newValue == (bool)oldValue;
				}
				return false;
			}
    }

    /// <summary>
    /// Wraps a scene object so that its name, view visibility, type and local transform channels
    /// can be read and written as typed properties. Each accessor goes straight to the object's
    /// parameters, so nothing is cached.
    /// </summary>
    class TestXSIObj
    {
      private X3DObject mObj = null;
      public TestXSIObj(X3DObject inObj)
      {
        mObj = inObj;
      }
      public string Name
      {
        get { return mObj.Name; }
        set { mObj.Name = value; }
      }
      public bool IsVisible
      {
        // Reads viewvis from the object's visibility property; the unboxing cast throws if the
        // parameter does not hold a bool.
        get { return (bool)mObj.Properties["visibility"].Parameters["viewvis"].get_Value(0); }
        set { mObj.Properties["visibility"].Parameters["viewvis"].set_Value(0, value); }
      }
      public string Type
      {
        get { return mObj.Type; }
      }

      public double PosX
      {
        // The transform parameters are unboxed straight to double, so the getter throws if a
        // parameter holds another numeric type.
        get { return (double)mObj.Parameters["posx"].get_Value(0); }
        set { mObj.Parameters["posx"].set_Value(0, value); }
      }
      public double PosY
      {
        get { return (double)mObj.Parameters["posy"].get_Value(0); }
        set { mObj.Parameters["posy"].set_Value(0, value); }
      }
      public double PosZ
      {
        get { return (double)mObj.Parameters["posz"].get_Value(0); }
        set { mObj.Parameters["posz"].set_Value(0, value); }
      }

      public double RotX
      {
        get { return (double)mObj.Parameters["rotx"].get_Value(0); }
        set { mObj.Parameters["rotx"].set_Value(0, value); }
      }
      public double RotY
      {
        get { return (double)mObj.Parameters["roty"].get_Value(0); }
        set { mObj.Parameters["roty"].set_Value(0, value); }
      }
      public double RotZ
      {
        get { return (double)mObj.Parameters["rotz"].get_Value(0); }
        set { mObj.Parameters["rotz"].set_Value(0, value); }
      }

      public double SclX
      {
        get { return (double)mObj.Parameters["sclx"].get_Value(0); }
        set { mObj.Parameters["sclx"].set_Value(0, value); }
      }
      public double SclY
      {
        get { return (double)mObj.Parameters["scly"].get_Value(0); }
        set { mObj.Parameters["scly"].set_Value(0, value); }
      }
      public double SclZ
      {
        get { return (double)mObj.Parameters["sclz"].get_Value(0); }
        set { mObj.Parameters["sclz"].set_Value(0, value); }
      }
    }

  /// <summary>
  /// Sorts rows by the value in one column.
  /// </summary>
  public class RowComparer : IComparer<XSIDataRow>
  {
    XSIDataColumn Column;
    public RowComparer(XSIDataColumn inColumn)
    {
      Column = inColumn;
    }

    #region IComparer<XSIDataRow> Members

    /// <summary>
    /// Both rows must hold a value of the column type at Column.Index; a null string or a value of
    /// another type throws. For booleans, false sorts before true. Column types not listed here,
    /// such as float, compare as equal.
    /// </summary>
    public int Compare(XSIDataRow x, XSIDataRow y)
    {
      object valX = x.Values[Column.Index];
      object valY = y.Values[Column.Index];
      switch (Column.mType.ToString())
      {
        case "System.String":
          return ((string)valX).CompareTo((string)valY);
        case "System.Int32":
          return ((int)valX).CompareTo((int)valY);
        case "System.Double":
          return ((double)valX).CompareTo((double)valY);
        case "System.Boolean":
          bool BX = (bool)valX;
          bool BY = (bool)valY;
          if (BX == false && BY == true)
            return -1;
          if (BX == true && BY == false)
            return 1;
          return 0;
      }
      return 0;
    }

    #endregion
  }

  /// <summary>
  /// A grid row: Values holds one cell per column in column Index order, and Index is the row's own
  /// position number.
  /// </summary>
  public class XSIDataRow
  {
    public object[] Values;
    public string Caption = "";
    public bool Visible = true;
    public int Index = 0;

    public XSIDataRow(object[] inValues, int inIndex)
    {
      Values = inValues;
      Index = inIndex;
    }
  }

  /// <summary>
  /// Snapshot of the grid widget's selection. Row numbers are stored as widget row plus StartIndex,
  /// so they stay valid across pages; column numbers are stored unchanged. Each cell is stored as
  /// {column, absolute row}.
  /// </summary>
  public class GridSelection
  {
    public List<int> SelectedColumns = new List<int>();
    public List<int> SelectedRows = new List<int>();
    public List<int[]> SelectedCells = new List<int[]>();
    public GridData mGrid;
    public int StartIndex = 0;

    public GridSelection(GridData inGrid)
    {
      mGrid = inGrid;
    }

    /// <summary>
    /// Replaces the snapshot with what the widget shows now, offset by inStartIndex. With
    /// StartIndex 50, a selected widget row 3 is stored as 53. Columns are checked only during the
    /// first row's pass, so a grid with no rows records no selected columns. Always returns true.
    /// </summary>
    public bool Init(int inStartIndex)
    {
      StartIndex = inStartIndex;
      SelectedColumns.Clear();
      SelectedRows.Clear();
      SelectedCells.Clear();

      for (int j = 0; j < this.mGrid.RowCount; j++)
      {
        if (IsRowSelected(j))
          this.SelectedRows.Add(j + StartIndex);
        for (int i = 0; i < this.mGrid.ColumnCount; i++)
        {
          if (j == 0)
            if (IsColumnSelected(i))
              this.SelectedColumns.Add(i);
          if (IsCellSelected(i, j))
            this.SelectedCells.Add(new int[2] { i, j + StartIndex });
        }
      }
      return true;
    }
    public bool IsRowSelected(int inRow)
    {
      return mGrid.GridWidget.IsRowSelected(inRow);
    }
    public bool IsColumnSelected(int inCol)
    {
      return mGrid.GridWidget.IsColumnSelected(inCol);
    }
    public bool IsCellSelected(int inCol, int inRow)
    {
      return mGrid.GridWidget.IsCellSelected(inCol, inRow);
    }

    /// <summary>
    /// Clears the widget and applies the stored selection to the current page by subtracting
    /// StartIndex, so stored row 53 becomes widget row 3. Rows and cells at or past RowCount are
    /// skipped. -1 in AddToSelection marks a whole row or column. Cells already covered by a
    /// selected row or column are not added again.
    /// </summary>
    public void RedoSelection()
    {
      this.mGrid.GridWidget.ClearSelection();
      foreach (int row in SelectedRows)
      {
        if (this.mGrid.RowCount > row - StartIndex)
          this.mGrid.GridWidget.AddToSelection(-1, row - StartIndex);
      }
      foreach (int column in SelectedColumns)
        this.mGrid.GridWidget.AddToSelection(column, -1);
      foreach (int[] cell in SelectedCells)
      {
        if (!this.SelectedRows.Contains(cell[1]) && !this.SelectedColumns.Contains(cell[0]) && this.mGrid.RowCount > cell[1] - StartIndex)
          this.mGrid.GridWidget.AddToSelection(cell[0], cell[1] - StartIndex);
      }
    }

    /// <summary>
    /// Makes one column the whole selection, records each of its cells on the current page, then
    /// rebuilds the widget. Those cells are skipped in RedoSelection because the column itself is
    /// selected.
    /// </summary>
    public void SelectColumn(int Index)
    {
      SelectedColumns.Clear();
      SelectedRows.Clear();
      SelectedCells.Clear();
      SelectedColumns.Add(Index);
      for (int i = 0; i < this.mGrid.RowCount; i++)
      {
        SelectedCells.Add(new int[2] { Index, i + StartIndex });
      }
      RedoSelection();
    }
  }

  /// <summary>
  /// Holds the parameters and layout item used by one grid's property page, plus a flag for each
  /// optional feature. A feature's parameters are set only by its Init method, so code should check
  /// the flag before using them.
  /// </summary>
  internal class GridUIHandler
  {
    public Parameter ColumnChooserParam, DisplayItemsParam, MaxItemsParam, CurPageParam, PagesParam, FilterColumnParam, FilterExcludeParam, FilterOperatorParam, FilterValueParam, FilterMessageParam, FilterActiveParam, EditSearch, EditReplace, EditModeParam, EditParam;
    public PPGItem ColumnChooserItem;
    public bool AllowsShowHide = false, AllowsFiltering = false, HasEditor = false, HasSearchReplace = false;
    public bool Obsolete = true;
    /// <summary>
    /// EditUserData maps a cell key, row times column count plus column, to a double. IsSameEdit
    /// compares its keys with a selection.
    /// </summary>
    public double EditTotal = 0;
    public Dictionary<int, double> EditUserData = new Dictionary<int, double>();

    /// <summary>
    /// Paging-only setup: column show/hide, filtering, the slide editor and search/replace stay off
    /// until their Init methods are called.
    /// </summary>
    public GridUIHandler(Parameter inDisplayItemsParam, Parameter inMaxItemsParam, Parameter inCurPageParam, Parameter inPagesParam)
    {
      this.DisplayItemsParam = inDisplayItemsParam;
      this.MaxItemsParam = inMaxItemsParam;
      this.CurPageParam = inCurPageParam;
      this.PagesParam = inPagesParam;
    }

    /// <summary>
    /// Full setup that turns on column show/hide and filtering in addition to paging.
    /// </summary>
    public GridUIHandler(Parameter inColumnChooserParam, PPGItem inColumnChooserItem, Parameter inDisplayItemsParam, Parameter inMaxItemsParam, Parameter inCurPageParam, Parameter inPagesParam, Parameter inFilterColumnParam, Parameter inFilterExcludeParam, Parameter inFilterOperatorParam, Parameter inFilterValueParam, Parameter inFilterMessageParam, Parameter inFilterActiveParam)
    {
      InitColumnsShowHide(inColumnChooserParam, inColumnChooserItem);
      this.DisplayItemsParam = inDisplayItemsParam;
      this.MaxItemsParam = inMaxItemsParam;
      this.CurPageParam = inCurPageParam;
      this.PagesParam = inPagesParam;
      InitFiltering(inFilterColumnParam, inFilterExcludeParam, inFilterOperatorParam, inFilterValueParam, inFilterMessageParam, inFilterActiveParam);
    }

    public void InitColumnsShowHide(Parameter inColumnChooserParam, PPGItem inColumnChooserItem)
    {
      this.ColumnChooserParam = inColumnChooserParam;
      this.ColumnChooserItem = inColumnChooserItem;
      this.AllowsShowHide = true;
    }

    public void InitFiltering(Parameter inFilterColumnParam, Parameter inFilterExcludeParam, Parameter inFilterOperatorParam, Parameter inFilterValueParam, Parameter inFilterMessageParam, Parameter inFilterActiveParam)
    {
      this.FilterColumnParam = inFilterColumnParam;
      this.FilterExcludeParam = inFilterExcludeParam;
      this.FilterOperatorParam = inFilterOperatorParam;
      this.FilterValueParam = inFilterValueParam;
      this.FilterMessageParam = inFilterMessageParam;
      this.FilterActiveParam = inFilterActiveParam;
      this.AllowsFiltering = true;
    }

    public void InitSlideEditor(Parameter inEditModeParam, Parameter inEditParam)
    {
      this.EditModeParam = inEditModeParam;
      this.EditParam = inEditParam;
      this.HasEditor = true;
    }

    public void InitSearchReplace(Parameter inEditSearch, Parameter inEditReplace)
    {
      this.EditSearch = inEditSearch;
      this.EditReplace = inEditReplace;
      this.HasSearchReplace = true;
    }

    /// <summary>
    /// True only when the selection has exactly as many cells as EditUserData and every cell's key
    /// is present. With ColumnsCount 5, the cell in column 2 of row 3 has key 3*5+2 = 17. Keys use
    /// the absolute row stored in the selection.
    /// </summary>
    public bool IsSameEdit(GridSelection inSel, int ColumnsCount)
    {
      if (inSel.SelectedCells.Count == EditUserData.Count)
      {
        foreach (int[] pos in inSel.SelectedCells)
        {
          if (!this.EditUserData.ContainsKey(pos[1] * ColumnsCount + pos[0]))
            return false;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Writes a summary of all active filters into the message parameter. For example, a Name
    /// column with two filters gives "Name : is equal to a, is not containing b", and columns are
    /// joined with " &amp; ". When no column has filters, an empty string is written.
    /// </summary>
    internal void RefreshFilterMessage(List<XSIDataColumn> Columns)
    {
      if (this.AllowsFiltering)
      {
        string mes = "";
        foreach (XSIDataColumn Column in Columns)
        {
          if (Column.Filters.Count > 0)
          {
            mes += Column.Caption + " : ";
            foreach (ColumnFilter Filter in Column.Filters)
            {
              mes += Filter.ToString() + ", ";
            }
            // Removes the trailing ", " left after the last filter of this column.
            mes = mes.Substring(0, mes.Length - 2);
            mes += " & ";
          }
        }
        // Removes the final " & " separator; an empty message is left as it is.
        if (mes.Length > 2)
          mes = mes.Substring(0, mes.Length - 3);
        this.FilterMessageParam.set_Value(0, mes);
      }
    }
  }
