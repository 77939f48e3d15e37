/*
 * Shows a list of objects in a Softimage grid parameter. Each column reads one property of the
 * objects by reflection. The values are cached as rows, which are filtered and sorted in memory,
 * and only one page of them is copied into the grid. Edits made in the grid flow back through
 * ValueChanged: it casts each cell, sets the property, reads it back and redraws the grid if the
 * object stored something else. The calls must come in this order: AddColumn for every column,
 * then InitUI and any other Init methods, then the Source assignment, which builds the grid. Page
 * size, current page and the filter flag are shared state: changing them re-clamps StartIndex and
 * usually resets History, which keeps up to 50 copies of the grid data for undo and redo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Softimage.XSIOM;

#region XSIDataBinderClass
/// <summary>
/// Keeps three views of the same data consistent. Rows holds every object's values, mValues holds
/// the displayed rows flattened, and the grid holds one page of mValues.
/// </summary>
public class XSIDataBinder
{

    //references to grid and it's ppgitem
    public GridData Grid;
    /// <summary>
    /// Receives the ReadOnlyColumns and ShowColumns attributes as ';'-joined strings of 1 and 0.
    /// </summary>
    public PPGItem GridItem;

    // all information of the displayed data

    public List<XSIDataColumn> Columns = new List<XSIDataColumn>();
    /// <summary>
    /// One row per source object. Sorting changes the order of Rows, but each row keeps its source
    /// index, and its Values stay indexed by XSIDataColumn.Index.
    /// </summary>
    public List<XSIDataRow> Rows = new List<XSIDataRow>();


    //source list of objects
    private IList mSource;

    //first object displayed on the grid
    public int StartIndex;

    //number of entries displayed on the grid
    private int mMaxEntries;

    //displayed page
    private int mCurPage;

    //filtering properties
    private bool mIsFiltering = false;
    /// <summary>
    /// Number of rows that passed the last RefreshFilters. ItemsCount uses it only while
    /// IsFiltering is true.
    /// </summary>
    private int mFilteredCount;

    //name of the displayed data
    private string DataDesc;

    //who says no to undo/redo?
    private History mHistory = new History();

    //selection handler
    public GridSelection Selection;

    //ui handler
    private GridUIHandler GridUI;

    //currently displayed values
    private object[] mValues = new object[0];

    //decimals displayed
    private int mDecimals = 3;

    //connects displayed rows to fullrows
    public int[] DisplayedRows;


    #region couplingMethods

    /// <summary>
    /// Creates no UI handler, so InitUI must run before Source or any method that touches GridUI.
    /// </summary>
    public XSIDataBinder(GridData inGrid, PPGItem inGridItem, string inDataDesc)
    {
        Grid = inGrid;
        GridItem = inGridItem;
        DataDesc = inDataDesc;
        Selection = new GridSelection(inGrid);
    }

    /// <summary>
    /// Setting the source rebuilds everything and then writes the page count, current page and the
    /// "shown / total" count into the UI.
    /// </summary>
    public Object Source
    {
        get { return mSource; }
        set
        {
            // A value that is not an IList becomes null. RebuildGrid then does nothing, but the UI
            // parameters below are still written.
            mSource = value as IList;

            RebuildGrid();
            GridUI.PagesParam.Value = Pages;
            GridUI.CurPageParam.Value = CurPage;
            // With 7 of 10 rows passing the filters and filtering on, this shows "7 / 10".
            GridUI.MaxItemsParam.Value = ItemsCount.ToString() + " / " + Rows.Count.ToString();
        }
    }

    /// <summary>
    /// Counts all rows, including those hidden by filters.
    /// </summary>
    public bool IsEmpty
    {
        get { return Rows.Count == 0; }
    }

    /// <summary>
    /// Rows hidden by filters count only while filtering is on. Otherwise every row is counted.
    /// </summary>
    public int ItemsCount
    {
        get
        {
            if (IsFiltering)
                return mFilteredCount;
            else
                return Rows.Count;
        }
    }

    /// <summary>
    /// The getter returns the number of rows on the current page, not the page size. With 120
    /// items, a page size of 50 and StartIndex 100, it gives min(250, min(50, 20)) = 20. Without a
    /// page size, it gives min(ItemsCount, 250).
    /// </summary>
    public int MaxEntries
    {

        get
        {
            if (mMaxEntries > 0)
                return Math.Min(250, Math.Min(mMaxEntries, ItemsCount - StartIndex));
            else
                return Math.Min(ItemsCount, 250);
        }
        set
        {
            mMaxEntries = value;
            // Re-applies the current page so that it is clamped to the page count of the new size.
            CurPage = mCurPage + 1;
        }
    }

    /// <summary>
    /// Pages are 1-based here but stored 0-based in mCurPage.
    /// </summary>
    public int CurPage
    {
        get { return mCurPage + 1; }
        set
        {
            if (mMaxEntries > 0)
            {
                int PageCount = Pages;
                // Clamps to 1..Pages. With no items Pages is 0, and the Max with 1 still gives
                // page index 0.
                value = Math.Max(1, Math.Min(value, PageCount)) - 1;
                // The first absolute row of the page, a whole page size per page before it.
                StartIndex = value * mMaxEntries;
                // Snapshots belong to one page, so history is cleared only when the page really
                // changes.
                if (mCurPage != value)
                {
                    mHistory.Clear();
                    mCurPage = value;
                }
            }
            else
            {
                // With no page size, everything is one page starting at row 0.
                mCurPage = 0;
                StartIndex = 0;
            }
        }
    }

    /// <summary>
    /// The page count for the current item count. It is 0 when there are no items and a page size
    /// is set.
    /// </summary>
    public int Pages
    {

        get
        {
            // For example, 120 items with a page size of 50 give ceil(2.4) = 3 pages.
            if (mMaxEntries > 0)
                return (int)Math.Ceiling((float)ItemsCount / mMaxEntries);
            else
                return 1;
        }
    }

    /// <summary>
    /// Switching filtering changes ItemsCount, so the old snapshots no longer line up with the
    /// rows.
    /// </summary>
    public bool IsFiltering
    {
        get { return mIsFiltering; }
        set
        {
            mIsFiltering = value;
            mHistory.Clear();
            // The item count has changed, so the page is clamped again.
            CurPage = CurPage;
        }
    }
    #endregion


    #region Columns

    /// <summary>
    /// Index is the column's position at the time it is added. It never changes and is used to
    /// index Row.Values, even after the column is moved in the list.
    /// </summary>
    public XSIDataColumn AddColumn(string inFieldName, bool inReadOnly, Type inType)
    {
        XSIDataColumn Col = new XSIDataColumn(inFieldName, inReadOnly, inType);
        Col.Index = Columns.Count;
        Columns.Add(Col);
        return Col;
    }

    /// <summary>
    /// Labels and types the grid columns in list order. It relies on at least one column, because
    /// Substring drops the trailing ';'.
    /// </summary>
    private void SetUpColumns()
    {
        string ReadOnlyStr = "";

        Grid.BeginEdit();
        for (int Cnt = 0; Cnt < Columns.Count; Cnt++)
        {
            Grid.SetColumnLabel(Cnt, Columns[Cnt].Caption);
            Grid.SetColumnType(Cnt, Columns[Cnt].Type);
            ReadOnlyStr += Columns[Cnt].IsReadOnly ? "1;" : "0;";
        }
        // Produces a string such as "0;1;0" when only the second column is read-only.
        GridItem.SetAttribute("ReadOnlyColumns", ReadOnlyStr.Substring(0, ReadOnlyStr.Length - 1));
        Grid.EndEdit();
    }

    /// <summary>
    /// Marks a column visible when its caption is among the given names. The ShowColumns string
    /// follows the list order of Columns.
    /// </summary>
    internal void SetVisibleColumns(string[] inVisibleColumnNames)
    {
        string StrVisible = "";
        foreach (XSIDataColumn Col in Columns)
        {
            string StrVis = "0;";
            Col.Visible = false;
            foreach (string Str in inVisibleColumnNames)
            {
                // Compares exact captions, so columns sharing a caption are shown or hidden
                // together.
                if (Str == Col.Caption)
                {
                    Col.Visible = true;
                    StrVis = "1;";
                    break;
                }
            }
            StrVisible += StrVis;
        }
        // Like SetUpColumns, this needs at least one column for the Substring call.
        GridItem.SetAttribute("ShowColumns", StrVisible.Substring(0, StrVisible.Length - 1));
    }

    /// <summary>
    /// Sets every column's Visible flag and writes an all-"1" ShowColumns string.
    /// </summary>
    internal void AllColumnsVisible()
    {
        string StrVisible = "";
        foreach (XSIDataColumn Col in Columns)
        {
            StrVisible += "1;";
            Col.Visible = true;
        }
        GridItem.SetAttribute("ShowColumns", StrVisible.Substring(0, StrVisible.Length - 1));
    }

    /// <summary>
    /// Returns the list position of the column whose fixed Index matches, or -1 if none does.
    /// </summary>
    private int GetcolumnIndex(int Index)
    {
        int ColCount = 0;
        foreach (XSIDataColumn Col in Columns)
        {
            if (Col.Index == Index)
                return ColCount;
            ColCount++;
        }
        return -1;
    }

    /// <summary>
    /// Returns the list position of the first column with that caption, or -1. The string overloads
    /// below do nothing when the result is -1.
    /// </summary>
    private int GetcolumnIndex(string columnName)
    {
        int ColCount = 0;
        foreach (XSIDataColumn Col in Columns)
        {
            if (Col.Caption == columnName)
                return ColCount;
            ColCount++;
        }
        return -1;
    }

    /// <summary>
    /// Joins the captions of visible columns in list order, for example "a;c". It returns "" when
    /// none are visible.
    /// </summary>
    private string GetVisibleColumnsString()
    {
        string ReturnString = "";
        foreach (XSIDataColumn Col in Columns)
            if (Col.Visible)
                ReturnString += Col.Caption + ";";
        if (ReturnString.Length > 0)
            return ReturnString.Substring(0, ReturnString.Length - 1);
        else
            return "";
    }

    /// <summary>
    /// Builds the column chooser entries as pairs, giving each caption twice, as label and value.
    /// </summary>
    private object[] GetColumnsArray()
    {
        object[] ReturnArray = new object[Columns.Count * 2];

        foreach (XSIDataColumn Col in Columns)
        {
            // Slots are placed by the fixed Index, not by the current list position.
            ReturnArray[Col.Index * 2] = Col.Caption;
            ReturnArray[Col.Index * 2 + 1] = Col.Caption;
        }

        return ReturnArray;
    }

    /// <summary>
    /// Moves the first selected column one place left. The first column wraps to the end.
    /// </summary>
    public void MoveColumnLeft()
    {
        Selection.Init(StartIndex);
        if (Selection.SelectedColumns.Count > 0)
        {
            int MoveTo = Selection.SelectedColumns[0] - 1;
            // Moving from position 0 targets the last position. After the Remove, inserting at
            // Count - 1 appends the column.
            if (MoveTo < 0)
                MoveTo = Columns.Count - 1;
            XSIDataColumn Column = Columns[Selection.SelectedColumns[0]];
            Columns.Remove(Column);
            Columns.Insert(MoveTo, Column);
            SetUpColumns();
            // The shown columns are flagged in list order, so they follow the move.
            SetVisibleColumns(GetVisibleColumnsString().Split(';'));
            RefreshGrid();
            // Snapshots hold the old column order, so a new history starts.
            mHistory.Clear();
            mHistory.AddValues(Grid.Data as Array);
            // Keeps the moved column selected at its new position.
            Selection.SelectColumn(MoveTo);
        }
    }

    /// <summary>
    /// Mirror of MoveColumnLeft. The last column wraps to position 0.
    /// </summary>
    public void MoveColumnRight()
    {
        Selection.Init(StartIndex);
        if (Selection.SelectedColumns.Count > 0)
        {
            int MoveTo = Selection.SelectedColumns[0] + 1;
            // Moving past the end wraps to the front. After the Remove, position 0 is still valid.
            if (MoveTo >= Columns.Count)
                MoveTo = 0;
            XSIDataColumn Column = Columns[Selection.SelectedColumns[0]];
            Columns.Remove(Column);
            Columns.Insert(MoveTo, Column);
            SetUpColumns();
            // The shown columns are flagged in list order, so they follow the move.
            SetVisibleColumns(GetVisibleColumnsString().Split(';'));
            RefreshGrid();
            // Snapshots hold the old column order, so a new history starts.
            mHistory.Clear();
            mHistory.AddValues(Grid.Data as Array);
            Selection.SelectColumn(MoveTo);
        }
    }



    /// <summary>
    /// Applies the chooser parameter's ';'-separated captions, keeping the selection across the
    /// redraw.
    /// </summary>
    public void SetVisibleColumns()
    {
        SaveSelection();
        SetVisibleColumns((GridUI.ColumnChooserParam.Value as string).Split(";".ToCharArray()));
        RefreshGrid();
    }

    /// <summary>
    /// Cycles the sort of the column at list position colIndex. None goes to ascending, ascending
    /// goes to descending, and descending goes back to ascending.
    /// </summary>
    public void ToggleSortMode(int colIndex)
    {

        XSIDataColumn Col = Columns[colIndex];
        switch (Col.SortMode)
        {
            case ColumnSorting.Ascending:
                SortColumn(colIndex, false);
                Col.SortMode = ColumnSorting.Descending;
                break;
            case ColumnSorting.Descending:
                SortColumn(colIndex, true);
                Col.SortMode = ColumnSorting.Ascending;
                break;
            // Only when a new column starts sorting are the other columns reset to None, so at
            // most one shows a sort mode from then on.
            case ColumnSorting.None:
                SortColumn(colIndex, true);
                Col.SortMode = ColumnSorting.Ascending;
                for (int j = 0; j < Columns.Count; j++)
                {
                    if (colIndex != j)
                        Columns[j].SortMode = ColumnSorting.None;
                }
                break;
        }
        RefreshGrid();
        // Snapshots hold the rows in their old order, so a new history starts.
        mHistory.Clear();
        mHistory.AddValues(Grid.Data as Array);
    }

    public void ToggleSortMode(string columnName)
    {
        int ColIndex = GetcolumnIndex(columnName);
        if (ColIndex >= 0)
        {
            ToggleSortMode(ColIndex);
        }
    }

    /// <summary>
    /// Sorts all rows, including hidden ones, with RowComparer. Descending order is the ascending
    /// result reversed.
    /// </summary>
    private void SortColumn(int columnIndex, bool Ascending)
    {
        RowComparer Comp = new RowComparer(Columns[columnIndex]);
        Rows.Sort(Comp);
        if (!Ascending)
            Rows.Reverse();
    }

    #endregion Columns

    #region filter

    /// <summary>
    /// A row stays visible only if its value in every column passes that column's filters. A row is
    /// hidden at the first failing column.
    /// </summary>
    public void RefreshFilters()
    {
        int VisibleCount = 0;
        bool FilterFit = true;

        for (int rowCnt = 0; rowCnt < Rows.Count; rowCnt++)
        {

            FilterFit = true;
            foreach (XSIDataColumn Column in Columns)
            {
                // Row values are looked up by the column's fixed Index, so the column order in the
                // list does not matter here.
                if (!Column.MatchFilters(Rows[rowCnt].Values[Column.Index]))
                {
                    FilterFit = false;
                    break;
                }
            }

            if (FilterFit)
            {
                Rows[rowCnt].Visible = true;
                VisibleCount++;
            }
            else
            {
                Rows[rowCnt].Visible = false;
            }

        }
        GridUI.RefreshFilterMessage(Columns);
        // Set together with the Visible flags, so that ItemsCount equals the number of visible
        // rows that RefreshValues will copy.
        mFilteredCount = VisibleCount;
        // Visible rows have changed, so the cached slide-edit baseline must be rebuilt and the page
        // clamped again.
        GridUI.Obsolete = true;
        CurPage = CurPage;
    }

    /// <summary>
    /// Returns an empty array when no column has that caption.
    /// </summary>
    public object[] GetFilters(string columnName)
    {
        int ColIndex = GetcolumnIndex(columnName);
        if (ColIndex >= 0)
        {
            return GetFilters(ColIndex);
        }
        return new object[0];
    }

    /// <summary>
    /// Returns a flat array of filter text and position, which the UI can list. The position is the
    /// filterIndex that RemoveFilter expects.
    /// </summary>
    public object[] GetFilters(int ColumnIndex)
    {
        List<ColumnFilter> Filters = Columns[ColumnIndex].Filters;
        int FilterCount = Filters.Count;
        object[] FilterArgs = new object[FilterCount * 2];
        for (int i = 0; i < FilterCount; i++)
        {
            FilterArgs[i * 2] = Filters[i].ToString();
            FilterArgs[i * 2 + 1] = i.ToString();
        }
        return FilterArgs;
    }

    /// <summary>
    /// Puts the label of the first selected grid column into the filter column parameter.
    /// </summary>
    public void GetColumn()
    {
        SaveSelection();
        List<int> SelectedColumns = Selection.SelectedColumns;
        if (SelectedColumns.Count > 0)
        {
            // Reads the label from the grid, which SetUpColumns filled with captions in list
            // order.
            string ColName = Grid.GetColumnLabel(SelectedColumns[0]);
            GridUI.FilterColumnParam.Value = ColName;
        }
    }

    public void AddFilter(string ColName)
    {
        int ColIndex = GetcolumnIndex(ColName);

        if (ColIndex >= 0)
        {
            AddFilter(ColIndex);
        }
    }

    /// <summary>
    /// Builds a filter from the UI parameters and then refreshes the filters, the grid and the
    /// page/count display.
    /// </summary>
    public void AddFilter(int ColIndex)
    {
        string Val = (string)GridUI.FilterValueParam.Value;
        bool Exclude = ((string)GridUI.FilterExcludeParam.Value == "false");
        // The operator parameter must hold the name of a FilterOperator member. Enum.Parse throws
        // otherwise.
        FilterOperator Operator = (FilterOperator)Enum.Parse(typeof(FilterOperator), (string)GridUI.FilterOperatorParam.Value);
        // The filter value is always passed as text, whatever type the column has.
        Columns[ColIndex].AddFilter(Val, typeof(string), Exclude, Operator);
        RefreshFilters();
        RefreshGrid();
        GridUI.CurPageParam.Value = CurPage;
        GridUI.PagesParam.Value = Pages;
        GridUI.MaxItemsParam.Value = ItemsCount.ToString() + " / " + Rows.Count.ToString();
        // The rows shown have changed, so a new history starts.
        mHistory.Clear();
        mHistory.AddValues(Grid.Data as Array);
    }

    public void RemoveFilter(string colName, int filterIndex)
    {
        int ColIndex = GetcolumnIndex(colName);
        if (ColIndex >= 0)
            RemoveFilter(ColIndex, filterIndex);
    }

    /// <summary>
    /// filterIndex is the position in the column's filter list, as numbered by GetFilters.
    /// </summary>
    public void RemoveFilter(int colIndex, int filterIndex)
    {
        Columns[colIndex].Filters.RemoveAt(filterIndex);
        RefreshFilters();
        RefreshGrid();
        GridUI.CurPageParam.Value = CurPage;
        GridUI.PagesParam.Value = Pages;
        GridUI.MaxItemsParam.Value = ItemsCount.ToString() + " / " + Rows.Count.ToString();
        // The rows shown have changed, so a new history starts.
        mHistory.Clear();
        mHistory.AddValues(Grid.Data as Array);
    }    
    #endregion filter

    #region values

    /// <summary>
    /// Reads every column's property from one source object. Each value is placed at the column's
    /// fixed Index.
    /// </summary>
    public object[] GetValuesFromObject(int ObjIndex)
    {
        object[] ReturnValues = new object[Columns.Count];
        foreach (XSIDataColumn Column in Columns)
        {
            // Looks up the property by name and by the column's declared type, so a property of
            // another type is not matched.
            object Val = mSource[ObjIndex].GetType().GetProperty(Column.FieldName, Column.mType).GetValue(mSource[ObjIndex], null);
            if (Val is double || Val is float)
                Val = Math.Round(Convert.ToDouble(Val), mDecimals);
            ReturnValues[Column.Index] = Val;
        }
        return ReturnValues;
    }

    /// <summary>
    /// Rebuilds all rows from the source. Each row remembers its source position i, which keeps the
    /// link to the object after sorting.
    /// </summary>
    public void GetValuesFromObjects()
    {
        Rows.Clear();
        for (int i = 0; i < mSource.Count; i++)
        {
            object[] Values = GetValuesFromObject(i);
            // Rows are rebuilt in source order, so any earlier sort order is lost here.
            Rows.Add(new XSIDataRow(Values, i));
        }
    }

    /// <summary>
    /// Flattens the displayed rows into mValues, one block of Columns.Count values per row. It also
    /// records each displayed row's position in Rows.
    /// </summary>
    internal void RefreshValues()
    {
        // Sized from ItemsCount, which matches the rows the loop copies only while mFilteredCount
        // is current.
        mValues = new object[ItemsCount * Columns.Count];
        DisplayedRows = new int[ItemsCount];
        int Offset = 0;
        int Cnt = 0;
        foreach (XSIDataRow Row in Rows)
        {
            if (!IsFiltering || Row.Visible)
            {
                // If only rows 0 and 2 are visible while filtering, DisplayedRows becomes [0, 2].
                DisplayedRows[Offset] = Cnt;
                int ColIndex = 0;
                foreach (XSIDataColumn Column in Columns)
                {
                    // Values are stored in list order but read by fixed Index. With columns listed
                    // as [B (Index 1), A (Index 0)], a row stores Values[1] and then Values[0].
                    mValues[Offset * Columns.Count + ColIndex] = Row.Values[Column.Index];
                    ColIndex++;
                }
                Offset++;
            }
            Cnt++;
        }
    }

    #region grid



    //called after refreshing columns, values, ... 
    public void RebuildGrid()
    {
        // Does nothing without a source or columns. AddColumn and InitUI must have run before the
        // source is set.
        if ((mSource != null) && (Columns != null) && (Columns.Count > 0))
        {
            // Filtering must run before RefreshGrid, because RefreshValues sizes its arrays from
            // the filtered count.
            mHistory.Clear();
            Grid.RowCount = MaxEntries;
            Grid.ColumnCount = Columns.Count;
            SetUpColumns();
            GetValuesFromObjects();
            RefreshFilters();
            RefreshGrid();
            // Re-applies the chooser's visible columns when the UI has a column chooser.
            if (GridUI.AllowsShowHide)
                SetVisibleColumns();
            // The freshly built page becomes the first undo snapshot.
            mHistory.AddValues(Grid.Data as Array);
        }
    }

    /// <summary>
    /// Copies the current page of mValues into the grid and sets row labels. The selection is saved
    /// before this and restored after.
    /// </summary>
    internal bool RefreshGrid()
    {
        Selection.Init(StartIndex);
        RefreshValues();
        object[] NewValues = new object[0];
        // Sets the row count to the rows on this page, for example 20 on a last page of 120 items
        // with a page size of 50.
        Grid.RowCount = MaxEntries;
        if (mSource != null)
        {
            NewValues = new object[Columns.Count * MaxEntries];

            // MaxEntries already keeps within the page size, the rows left and 250, so the loop
            // fills exactly NewValues.
            int MaxValue = StartIndex + MaxEntries;
            int Cnt = 0;
            for (int i = StartIndex; i < MaxValue; i++)
            {
                // Labels carry the 1-based position among the displayed rows, for example "Desc
                // 51" for the first row of page 2 with a page size of 50.
                Grid.SetRowLabel(i - StartIndex, DataDesc + " " + (i + 1).ToString());
                int ColCnt = 0;
                foreach (XSIDataColumn Col in Columns)
                {
                    // With StartIndex 50, 20 rows and 3 columns, this copies mValues[150..209]
                    // into NewValues[0..59].
                    NewValues[Cnt] = mValues[i * Columns.Count + ColCnt];
                    Cnt++;
                    ColCnt++;
                }
            }
        }
        Grid.Data = NewValues;
        RedoSelection();
        // Returns true in every case.
        return true;
    }
    #endregion grid
    #endregion values

    #region ValueChanged


    /// <summary>
    /// Writes the selected cells back (or the whole page when nothing is selected) and records a
    /// snapshot.
    /// </summary>
    public bool ValueChanged()
    {
        return ValueChanged(false, true);
    }


    /// <summary>
    /// Refreshes the objects by inserting the gridvalues
    /// </summary>
    /// <param name="ForceAll">if true all the values will be set, not only those which have been edited</param>
    /// <param name="SaveHistory">if true the current state will be saved so that a user can undo/redo by step</param>
    public bool ValueChanged(bool ForceAll, bool SaveHistory)
    {

        // Becomes true whenever the grid must be redrawn because it differs from what the objects
        // now hold.
        bool ValueChanged = false;

        // The grid data is read as a two-dimensional array indexed column first, then row within
        // the page.
        Array NValues = Grid.Data as Array;


        Selection.Init(StartIndex);

        List<int[]> CellsWorkingOn = new List<int[]>();

        // Each cell is [column list position, absolute displayed row]. ForceAll, or an empty
        // selection, covers every cell of the page.
        if (ForceAll || Selection.SelectedCells.Count == 0)
        {
            for (int i = 0; i < Columns.Count; i++)
                for (int j = 0; j < MaxEntries; j++)
                    CellsWorkingOn.Add(new int[] { i, j + StartIndex });
        }

        foreach (int[] Cell in CellsWorkingOn.Count > 0 ? CellsWorkingOn : Selection.SelectedCells)
        {
            // Cell[0] is a list position, so Column.Index is used for the row values and Cell[0]
            // for mValues.
            XSIDataColumn Column = Columns[Cell[0]];

            // store the working value
            object StoredVal = mValues[Cell[1] * Columns.Count + Cell[0]];

            // axquire the grid value to prepare an eventually change
            object NVal = NValues.GetValue(Cell[0], Cell[1] - StartIndex);
            // Cast it to the proper type
            NVal = Column.CastValue(NVal);
            // if it's not readable data, we have to take the working value
            if (NVal == null)
            {
                // Text that cannot be cast is replaced by the old value. The grid is redrawn to
                // show it again.
                NVal = StoredVal;
                ValueChanged = true;
            }
            // if both values are not equal, try to set the new value
            else if (!Column.ValuesEquals(NVal, StoredVal))
            {
                // store the new value, first of all the value itself
                XSIDataRow SourceRow = Rows[DisplayedRows[Cell[1]]];
                // The property is found by name only here. The value is then read back, because
                // the object may store something other than what was set.
                PropertyInfo ValueProperty = mSource[SourceRow.Index].GetType().GetProperty(Column.FieldName);
                ValueProperty.SetValue(mSource[SourceRow.Index], NVal, null);
                // and now read it again
                StoredVal = ValueProperty.GetValue(mSource[SourceRow.Index], null);
                // Once a redraw is already needed, further comparisons are skipped.
                if (!ValueChanged)
                {
                    // if we now have an other value than the workingvalue, we have to refresh the grid
                    if (!Column.ValuesEquals(NVal, StoredVal))
                        ValueChanged = true;
                }
                // A rounded value may differ from the typed text, so floating values always
                // trigger a redraw.
                if (StoredVal is double || StoredVal is float)
                {
                    StoredVal = Math.Round(Convert.ToDouble(StoredVal), mDecimals);
                    ValueChanged = true;
                }

                // store the new values
                mValues[Cell[1] * Columns.Count + Cell[0]] = StoredVal;

                // store the new value in the row      
                SourceRow.Values[Column.Index] = StoredVal;

            }
        }

        // in case we have to refresh the grid, we do it
        if (ValueChanged)
            RefreshGrid();


        // Undo and Redo pass false here, so loading a snapshot does not add one.
        if (SaveHistory)
            mHistory.AddValues(Grid.Data as Array);

        return ValueChanged;
    }

    #endregion valuechanged


    #region Paging


    /// <summary>
    /// CurPage is clamped, so on page 1 nothing changes and nothing is redrawn.
    /// </summary>
    public void PreviousPage()
    {
        int OldVal = CurPage;
        CurPage -= 1;
        // Only a real page change redraws the grid and starts a new history.
        if (CurPage != OldVal)
        {
            GridUI.CurPageParam.Value = CurPage;
            RefreshGrid();
            mHistory.Clear();
            mHistory.AddValues(Grid.Data as Array);
        }
    }

    /// <summary>
    /// Mirror of PreviousPage. On the last page the clamp keeps the page, and nothing happens.
    /// </summary>
    public void NextPage()
    {
        int OldVal = CurPage;
        CurPage += 1;
        if (CurPage != OldVal)
        {
            GridUI.CurPageParam.Value = CurPage;
            RefreshGrid();
            mHistory.Clear();
            mHistory.AddValues(Grid.Data as Array);
        }
    }
    #endregion paging


    #region Selection

    /// <summary>
    /// tries to reselect the old selection after refreshing the grid.
    /// </summary>
    public void RedoSelection()
    {
        // Restores the selection saved by Selection.Init. The new StartIndex is recorded
        // afterwards so that later selections map to the page now shown.
        Selection.RedoSelection();
        Selection.StartIndex = StartIndex;
    }

    /// <summary>
    /// Stores the selection in the Selection object
    /// </summary>
    public void SaveSelection()
    {
        // Other methods call this before changing the grid, so that RedoSelection can restore the
        // selection afterwards.
        Selection.Init(StartIndex);
    }

    #endregion Selection

    #region UI

    #region init

    /// <summary>
    /// Initialises all ui items. This is the method of choice.
    /// </summary>
    public void InitUI(Parameter inColumnChooserParam, PPGItem inColumnChooserItem, Parameter inDisplayItemsParam, Parameter inMaxItemsParam, Parameter inCurPageParam, Parameter inPagesParam, Parameter inFilterColumnParam, Parameter inFilterExcludeParam, Parameter inFilterOperatorParam, Parameter inFilterValueParam, Parameter inFilterMessageParam, Parameter inFilterActiveParam)
    {
        // Builds the full UI handler. The chooser items and visible captions come from the
        // columns, so AddColumn must be called first.
        GridUI = new GridUIHandler(inColumnChooserParam, inColumnChooserItem, inDisplayItemsParam, inMaxItemsParam, inCurPageParam, inPagesParam, inFilterColumnParam, inFilterExcludeParam, inFilterOperatorParam, inFilterValueParam, inFilterMessageParam, inFilterActiveParam);
        GridUI.ColumnChooserItem.UIItems = GetColumnsArray();
        GridUI.ColumnChooserParam.Value = GetVisibleColumnsString();
        // Puts the clamped page size (at most 250) into the UI.
        MaxEntries = (int)GridUI.DisplayItemsParam.Value;
        // If the UI asks for 400 items, mMaxEntries keeps 400 and the parameter shows 250.
        GridUI.DisplayItemsParam.Value = Math.Min(250, mMaxEntries);
    }

    // ui using no columns,edits or whatsoever
    public void InitUI(Parameter inDisplayItemsParam, Parameter inMaxItemsParam, Parameter inCurPageParam, Parameter inPagesParam)
    {
        // A page size of 0 or less means one page holding every row, capped at 250.
        GridUI = new GridUIHandler(inDisplayItemsParam, inMaxItemsParam, inCurPageParam, inPagesParam);
        MaxEntries = (int)GridUI.DisplayItemsParam.Value;
        GridUI.DisplayItemsParam.Value = Math.Min(250, mMaxEntries);
    }

    /// <summary>
    /// These Init methods need GridUI, so InitUI must have run first.
    /// </summary>
    public void InitSearchReplace(Parameter inSearchParam, Parameter inReplaceParam)
    {
        GridUI.InitSearchReplace(inSearchParam, inReplaceParam);
    }

    public void InitFiltering(Parameter inFilterColumnParam, Parameter inFilterExcludeParam, Parameter inFilterOperatorParam, Parameter inFilterValueParam, Parameter inFilterMessageParam, Parameter inFilterActiveParam)
    {
        GridUI.InitFiltering(inFilterColumnParam, inFilterExcludeParam, inFilterOperatorParam, inFilterValueParam, inFilterMessageParam, inFilterActiveParam);
    }

    /// <summary>
    /// Adds a column chooser to an existing UI and fills it the same way as the full InitUI.
    /// </summary>
    public void InitColumnChooser(Parameter inColumnChooserParam, PPGItem inColumnChooserPPGItem)
    {
        GridUI.InitColumnsShowHide(inColumnChooserParam, inColumnChooserPPGItem);
        GridUI.ColumnChooserItem.UIItems = GetColumnsArray();
        GridUI.ColumnChooserParam.Value = GetVisibleColumnsString();
    }

    #endregion init

    #region uiInteraction
    /// <summary>
    /// Applies a new page size from the UI. The comparison uses the capped size, so writing the
    /// clamped value back does not trigger a second change.
    /// </summary>
    public void SetDisplayItems()
    {
        SaveSelection();
        if (Math.Min(250, mMaxEntries) != (int)GridUI.DisplayItemsParam.Value)
        {
            MaxEntries = (int)GridUI.DisplayItemsParam.Value;
            GridUI.DisplayItemsParam.Value = Math.Min(250, mMaxEntries);
            int pages = Pages;
            // The page shown in the UI before re-clamping. It is compared with the clamped page so
            // that the UI is updated only when they differ.
            int OldPage = (int)GridUI.CurPageParam.Value;
            GridUI.PagesParam.Value = pages;
            // we have to check if the user has clicked  after the value change
            if (OldPage != CurPage)
                GridUI.CurPageParam.Value = CurPage;

            //paging has been changed, the grid has to be refreshed
            RefreshGrid();
            GridUI.Obsolete = true;
            mHistory.Clear();
            mHistory.AddValues(Grid.Data as Array);
        }
    }

    /// <summary>
    /// Applies the page typed in the UI and writes the clamped value back, so that page 9 of 3
    /// shows as 3.
    /// </summary>
    public void SetCurPage()
    {
        SaveSelection();
        int pagebefore = CurPage;
        CurPage = (int)GridUI.CurPageParam.Value;
        GridUI.CurPageParam.Value = CurPage;

        // The grid is redrawn only on a real change. The history and the slide-edit baseline are
        // reset in every case.
        if (pagebefore != CurPage)
        {
            RefreshGrid();
        }
        mHistory.Clear();
        mHistory.AddValues(Grid.Data as Array);
        GridUI.Obsolete = true;
    }

    public void SetFilterActive()
    {
        SaveSelection();
        // Filtering changes the item count, so the page, page count and "shown / total" text are
        // all rewritten.
        IsFiltering = (bool)GridUI.FilterActiveParam.Value;
        GridUI.CurPageParam.Value = CurPage;
        GridUI.PagesParam.Value = Pages;
        GridUI.MaxItemsParam.Value = ItemsCount.ToString() + " / " + Rows.Count.ToString();
        GridUI.Obsolete = true;
        RefreshGrid();
        mHistory.Clear();
        mHistory.AddValues(Grid.Data as Array);
    }

    #region sliding interpolation

    /// <summary>
    /// Applies the slide editor to the selected numeric cells. Each cell's new value is computed
    /// from a stored baseline, not from its current value, so moving the slider does not add up
    /// changes.
    /// </summary>
    public void EditChanged()
    {
        SaveSelection();
        if (Selection.SelectedCells.Count > 0)
        {
            Array NewValues = Grid.Data as Array;

            // The baseline is rebuilt when it is marked obsolete or when the selection is no
            // longer the one it was made for.
            if (GridUI.Obsolete || !GridUI.IsSameEdit(Selection, Columns.Count))
            {
                InitEditUserdata(Selection, NewValues);
                GridUI.Obsolete = false;
            }

            for (int i = 0; i < Selection.SelectedCells.Count; i++)
            {
                int[] Cell = Selection.SelectedCells[i];
                XSIDataColumn Column = Columns[Cell[0]];
                // Baselines are keyed by absolute row times the column count plus the column
                // position, as InitEditUserdata stores them.
                double StoredVal = GridUI.EditUserData[Cell[1] * Columns.Count + Cell[0]];
                double NewVal = 0;
                // Only double, float and int columns are changed. Cells of any other type keep
                // their text.
                if (Column.mType == typeof(double) || Column.mType == typeof(float) || Column.mType == typeof(int))
                {
                    switch ((int)GridUI.EditModeParam.Value)
                    {
                        case 0: // set
                            NewVal = (double)GridUI.EditParam.Value;
                            break;
                        case 1: // offset
                            NewVal = StoredVal + (double)GridUI.EditParam.Value;
                            break;
                        case 2: // procentual
                            // The slider value is spread in proportion to each cell's share of the
                            // total. With baselines 10 and 30 (total 40) and a value of 8, this
                            // gives 10 + 10/40*8 = 12 and 30 + 30/40*8 = 36. A total of 0 is
                            // replaced by 0.000001.
                            NewVal = StoredVal + (StoredVal / (GridUI.EditTotal == 0 ? 0.000001 : GridUI.EditTotal)) * (double)GridUI.EditParam.Value;
                            break;
                    }
                    if (Column.mType == typeof(int))
                        NewVal = Math.Round(NewVal);
                    // The value is written as text into the page array, column first, as the grid
                    // data is read.
                    NewValues.SetValue(NewVal.ToString(), Cell[0], Cell[1] - StartIndex);
                }
            }
            Grid.Data = NewValues;
            RedoSelection();
            // Sends the edited cells to the objects and records a snapshot.
            ValueChanged();
        }
    }

    public void InitEdit(Parameter inEditModeParam, Parameter inEditParam)
    {
        GridUI.InitSlideEditor(inEditModeParam, inEditParam);
    }

    /// <summary>
    /// Records each selected cell's current number and their sum, as the base for EditChanged.
    /// </summary>
    public void InitEditUserdata(GridSelection inSel, Array inValues)
    {
        GridUI.EditUserData.Clear();
        GridUI.EditTotal = 0;
        foreach (int[] Cell in inSel.SelectedCells)
        {
            // Reads the value shown in the grid, at the cell's row within the page.
            object val = inValues.GetValue(Cell[0], Cell[1] - StartIndex);
            double dval = 0;
            if (val is string)
            {
                // Text is cast to the column's type first. Text that is not a number, such as a
                // name, counts as 0; EditChanged leaves it alone.
                val = Columns[Cell[0]].CastValue(val);
            }
            if (val is double || val is int || val is float)
            {
                dval = Convert.ToDouble(val);
            }
            // Uses the same key layout as mValues, so each absolute cell has exactly one entry.
            GridUI.EditUserData.Add(Cell[1] * Columns.Count + Cell[0], dval);
            GridUI.EditTotal += dval;
        }
    }

    /// <summary>
    /// Switching to the proportional mode resets the slider to 0. It also marks the baseline
    /// obsolete, so the next slide starts from the current values.
    /// </summary>
    public void EditModeChanged()
    {
        if ((int)GridUI.EditModeParam.Value > 1)
        {
            GridUI.EditParam.Value = 0;
            GridUI.Obsolete = true;
        }
    }

    #endregion slide

    #region search/replace

    /// <summary>
    /// Replaces text in the selected cells of string columns and then writes the changes to the
    /// objects.
    /// </summary>
    public void SearchReplace()
    {
        SaveSelection();
        if (GridUI.HasSearchReplace)
        {
            Array NewValues = Grid.Data as Array;
            SaveSelection();
            if (Selection.SelectedCells.Count > 0)
            {
                foreach (int[] Cell in Selection.SelectedCells)
                {
                    if (Columns[Cell[0]].mType == typeof(string))
                    {
                        string s = (string)NewValues.GetValue(Cell[0], Cell[1] - StartIndex);
                        // String.Replace changes every occurrence of the search text, matching
                        // case.
                        s = s.Replace((string)GridUI.EditSearch.Value, (string)GridUI.EditReplace.Value);
                        NewValues.SetValue(s, Cell[0], Cell[1] - StartIndex);
                    }
                }
                Grid.Data = NewValues;
                RedoSelection();
                // Writes the replaced text back to the objects and records a snapshot.
                ValueChanged();
            }
        }
        // Restores the selection even when nothing was replaced.
        RedoSelection();
    }
    #endregion search/replace
    #endregion uiinteraction


    #endregion UI


    // check the undo/redo stack and grab values continued by user changes
    public bool Undo()
    {
        // Moves back one snapshot. It returns false, and leaves the grid as it is, when already at
        // the first one.
        if (mHistory.Undo())
        {
            Selection.Init(StartIndex);
            // The snapshot holds the same page layout, since every change of page, filter, sort or
            // column order starts a new history.
            Grid.Data = mHistory.HistoryValues;
            RedoSelection();
            // ForceAll writes every page cell to the objects, so they match the restored grid. No
            // snapshot is added, so the history position stays.
            ValueChanged(true, false);
            return true;
        }
        return false;
    }

    public bool Redo()
    {
        if (mHistory.Redo())
        {
            Selection.Init(StartIndex);
            Grid.Data = mHistory.HistoryValues;
            RedoSelection();
            ValueChanged(true, false);
            return true;
        }
        return false;
    }

}
#endregion XSIDataBinderClass


#region HistoryClass
/// <summary>
/// A list of grid-data copies with a position marking the one shown. Undo and Redo only move the
/// position. AddValues appends, keeping at most 50 entries.
/// </summary>
internal class History
{

    private List<Array> mHistory = new List<Array>();

    /// <summary>
    /// Index of the snapshot shown. It is 0 after Clear, and Count - 1 after every AddValues.
    /// </summary>
    private int HistoryPosition;
    public Array HistoryValues
    {
        get
        {
            // Needs at least one snapshot. After Clear, the list is empty until AddValues runs.
            return mHistory[HistoryPosition];
        }
    }
    
    public void Clear()
    {
        mHistory = new List<Array>();
        HistoryPosition = 0;
    }
    
    public void AddValues(Array inValues)
    {
        // After an undo, the state on show is added again first, so that undoing this new step
        // returns to it.
        if (IsRedoAble())
            mHistory.Add(HistoryValues);
        // Stores a copy, so later edits to the grid data do not change earlier snapshots. The
        // input must be two-dimensional.
        Array AddVals = Array.CreateInstance(typeof(Object), inValues.GetLength(0), inValues.GetLength(1));
        Array.Copy(inValues, AddVals, inValues.Length);
        mHistory.Add(AddVals);
        // With 51 entries, the oldest is dropped, and the position below still points to the
        // newest.
        if (mHistory.Count > 50)
            mHistory.RemoveAt(0);
        // For example, with [A, B, C] at position 1 after one undo, adding D gives [A, B, C, B, D]
        // at position 4. Undoing then returns to B, and then to C.
        HistoryPosition = mHistory.Count - 1;


    }

    public bool IsUndoAble()
    {
        // Position 0 is the oldest snapshot, so there is nothing earlier to return to.
        return HistoryPosition > 0;
    }

    public bool IsRedoAble()
    {
        // True only after an Undo, when newer snapshots are still in the list.
        return HistoryPosition < (mHistory.Count - 1);
    }

    public bool Undo()
    {
        if (IsUndoAble())
        {
            // Steps back one snapshot; the later ones stay for Redo.
            HistoryPosition--;
            return true;
        }
        return false;
    }

    public bool Redo()
    {
        if (IsRedoAble())
        {
            // Moves forward to the next newer snapshot, which Undo left in place.
            HistoryPosition++;
            return true;
        }
        return false;
    }
    
}
#endregion Historyclass
