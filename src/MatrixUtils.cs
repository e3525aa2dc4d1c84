/*
 * Defines serializable generic row and matrix containers built from nested lists, plus an iterator
 * that collects one enumerator per row. A matrix is indexed as [row, cell], so x picks the row and
 * y the cell within it. Nothing forces rows to share a length, and ColumnsCount reports only the
 * first row's cell count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MatrixUtils
{
    [Serializable]
    public class Row<T>
    {
        public List<T> cells = new List<T>();

        public T this[int index]
        {
            get { return cells[index]; }
            set { cells[index] = value; }
        }
    }

    [Serializable]
    public class Matrix<T>
    {
        public List<Row<T>> rows = new List<Row<T>>();

        public T this[int x, int y]
        {
            get { return rows[x][y]; }
            set { rows[x][y] = value; }
        }

        public int RowsCount
        {
            get { return rows.Count; }
        }

        public int ColumnsCount
        {
            get
            {
                if (RowsCount <= 0)
                    return 0;
                else
                    return rows[0].cells.Count;
            }
        }
    }

    public class MatrixIterator<T>
    {
        List<IEnumerator<T>> enumerators;
        public MatrixIterator(Matrix<T> matrix)
        {
            // Null rows are logged and left out, so the enumerator list can be shorter than the
            // row count.
            this.enumerators = new List<IEnumerator<T>>(matrix.rows.Count);
            foreach (Row<T> row in matrix.rows)
            {
                if (row != null)
                {
                    this.enumerators.Add(row.cells.GetEnumerator());
                }
                else Debug.LogError("Have null collection");
            }
        }
    }
}
