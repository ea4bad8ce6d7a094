// Stand-in for Optimized ScrollView Adapter's grid (frame8.ScrollRectItemsAdapter.Util.GridView): working replacement; each list item is a row (group) of cells built from the cell prefab, filled by the project's UpdateCellViewsHolder.
using System;
using UnityEngine;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;

namespace frame8.ScrollRectItemsAdapter.Util.GridView
{
    [Serializable]
    public class GridParams : BaseParams
    {
        public RectTransform cellPrefab;
        /// <summary>Cells per row; 0 = as many cell prefabs as fit across the viewport (at least 1).</summary>
        public int numCellsPerGroup;
    }

    public class CellViewsHolder : AbstractViewsHolder
    {
        /// <summary>The part of the cell that is hidden while the cell holds no item.</summary>
        public RectTransform views;

        public override void CollectViews()
        {
            base.CollectViews();
            views = GetViews();
        }

        protected virtual RectTransform GetViews()
        {
            return root;
        }
    }

    public class CellGroupViewsHolder<TCellVH> : BaseItemViewsHolder where TCellVH : CellViewsHolder
    {
        public TCellVH[] ContainingCellViewsHolders;
        /// <summary>How many of the first cells hold an item (the last row may be part-filled).</summary>
        public int NumActiveCells;
    }

    public abstract class GridAdapter<TParams, TCellVH> : SRIA<TParams, CellGroupViewsHolder<TCellVH>>
        where TParams : GridParams
        where TCellVH : CellViewsHolder, new()
    {
        protected int _CellsCount;
        int _CellsPerGroup;

        protected abstract void UpdateCellViewsHolder(TCellVH viewsHolder);

        /// <summary>Counts here are cell counts; the rows are rebuilt from the new cell count.</summary>
        public override void ChangeItemsCount(ItemCountChangeMode changeMode, int cellsCount, int indexIfInsertingOrRemoving = -1, bool contentPanelEndEdgeStationary = false, bool keepVelocity = false)
        {
            SetUp();
            switch (changeMode)
            {
                case ItemCountChangeMode.INSERT:
                    _CellsCount += cellsCount;
                    break;
                case ItemCountChangeMode.REMOVE:
                    _CellsCount -= cellsCount;
                    break;
                default:
                    _CellsCount = cellsCount;
                    break;
            }

            int perGroup = ComputeCellsPerGroup();
            if (perGroup != _CellsPerGroup)
            {
                // Rows made for another row length can't be reused.
                ClearViewsHolders();
                _CellsPerGroup = perGroup;
            }
            int groups = (_CellsCount + _CellsPerGroup - 1) / _CellsPerGroup;
            base.ChangeItemsCount(ItemCountChangeMode.RESET, groups, -1, contentPanelEndEdgeStationary, keepVelocity);
        }

        public override void Refresh(bool contentPanelEndEdgeStationary, bool keepVelocity = false)
        {
            ChangeItemsCount(ItemCountChangeMode.RESET, _CellsCount, -1, contentPanelEndEdgeStationary, keepVelocity);
        }

        public int GetNumVisibleCells()
        {
            int n = 0;
            for (int i = 0; i < _VisibleItemsCount; i++)
                n += _VisibleItems[i].NumActiveCells;
            return n;
        }

        /// <summary>The cell at <paramref name="cellViewHolderIndex"/> among the visible cells (0 = first visible), or null.</summary>
        public TCellVH GetCellViewsHolder(int cellViewHolderIndex)
        {
            if (cellViewHolderIndex < 0)
                return null;
            for (int i = 0; i < _VisibleItemsCount; i++)
            {
                CellGroupViewsHolder<TCellVH> group = _VisibleItems[i];
                if (cellViewHolderIndex < group.NumActiveCells)
                    return group.ContainingCellViewsHolders[cellViewHolderIndex];
                cellViewHolderIndex -= group.NumActiveCells;
            }
            return null;
        }

        /// <summary>The cell showing item <paramref name="withCellItemIndex"/>, or null when it's not visible.</summary>
        public TCellVH GetCellViewsHolderIfVisible(int withCellItemIndex)
        {
            if (withCellItemIndex < 0 || _CellsPerGroup <= 0)
                return null;
            CellGroupViewsHolder<TCellVH> group = GetItemViewsHolderIfVisible(withCellItemIndex / _CellsPerGroup);
            if (group == null)
                return null;
            int j = withCellItemIndex % _CellsPerGroup;
            return j < group.NumActiveCells ? group.ContainingCellViewsHolders[j] : null;
        }

        protected override CellGroupViewsHolder<TCellVH> CreateViewsHolder(int itemIndex)
        {
            CellGroupViewsHolder<TCellVH> group = new CellGroupViewsHolder<TCellVH>();
            GameObject row = new GameObject("CellGroup");
            group.root = row.transform as RectTransform;
            group.ItemIndex = itemIndex;
            group.IsRecyclable = true;
            group.ContainingCellViewsHolders = new TCellVH[_CellsPerGroup];
            for (int j = 0; j < _CellsPerGroup; j++)
            {
                TCellVH cell = new TCellVH();
                cell.Init(_Params.cellPrefab, itemIndex * _CellsPerGroup + j, true, true);
                cell.root.SetParent(group.root, false);
                group.ContainingCellViewsHolders[j] = cell;
            }
            return group;
        }

        protected override void UpdateViewsHolder(CellGroupViewsHolder<TCellVH> newOrRecycled)
        {
            int firstCell = newOrRecycled.ItemIndex * _CellsPerGroup;
            newOrRecycled.NumActiveCells = Mathf.Clamp(_CellsCount - firstCell, 0, _CellsPerGroup);
            for (int j = 0; j < newOrRecycled.ContainingCellViewsHolders.Length; j++)
            {
                TCellVH cell = newOrRecycled.ContainingCellViewsHolders[j];
                bool used = j < newOrRecycled.NumActiveCells;
                RectTransform shown = cell.views != null ? cell.views : cell.root;
                if (shown.gameObject.activeSelf != used)
                    shown.gameObject.SetActive(used);
                if (!used)
                    continue;
                cell.ItemIndex = firstCell + j;
                UpdateCellViewsHolder(cell);
            }
        }

        protected override RectTransform GetItemPrefab()
        {
            return _Params.cellPrefab;
        }

        int ComputeCellsPerGroup()
        {
            if (_Params.numCellsPerGroup > 0)
                return _Params.numCellsPerGroup;
            // Across the scroll axis: the width of a vertical grid, the height of a horizontal one.
            RectTransform viewportRT = GetViewport();
            Rect viewport = viewportRT != null ? viewportRT.rect : new Rect();
            Rect cell = _Params.cellPrefab != null ? _Params.cellPrefab.rect : new Rect();
            float across = IsHorizontal() ? viewport.height : viewport.width;
            float cellAcross = IsHorizontal() ? cell.height : cell.width;
            if (across <= 0f || cellAcross <= 0f)
                return 1;
            return Mathf.Max(1, (int)(across / cellAcross));
        }
    }
}
