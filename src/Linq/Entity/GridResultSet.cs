/*
 * Holds a page of grid rows with a total count, and assigning rows applies a sort left pending in
 * the web session. The setter reads an OrderByStatementView from the current HTTP session and
 * sorts the list in place by that property through reflection. It then clears the entry, so the
 * sort applies to one assignment only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branebex.Common.Linq.Entity
{
    [Serializable]
    public class GridResultSet<TEntity> : IGridResultSet<TEntity>
    {
        private OrderByStatementView _orderby;
        private List<TEntity> _rows;
        public List<TEntity> rows
        {
            get
            {
                return _rows;
            }
            set
            {
                // Needs a current HTTP context with session state; with no pending entry the list
                // is stored unsorted.
                _orderby = (OrderByStatementView)System.Web.HttpContext.Current.Session["Branebex_Common_Linq_Entity_CurOrderby"];
                if (_orderby != null)
                {
                    value.Sort(listComparision);
                    System.Web.HttpContext.Current.Session["Branebex_Common_Linq_Entity_CurOrderby"] = null;
                }
                _rows = value;
            }
        }

        int listComparision(TEntity source, TEntity target)
        {
            var entityType = typeof(TEntity);
            // The property is looked up again for each comparison, and an unknown name throws on
            // the first one.
            var orderProperty = entityType.GetProperty(_orderby.OrderBy);
            if (orderProperty == null)
            {
                throw new Exception("类" + entityType.Name + "不包含" + _orderby.OrderBy + "属性。");
            }
            var sourceVal = orderProperty.GetValue(source, null);
            var targetVal = orderProperty.GetValue(target, null);


            if (_orderby.isAsc)
            {
                // Values are compared by their own type, so 9 sorts before 10, and null sorts first.
                return System.Collections.Comparer.Default.Compare(sourceVal, targetVal);
            }
            else
            {
                return System.Collections.Comparer.Default.Compare(targetVal, sourceVal);
            }
        }

        public int total { get; set; }
    }
}
