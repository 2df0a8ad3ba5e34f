/*
 * Carries a sort property name and an ascending flag for sorting rows.
 */
using System.Linq.Expressions;

namespace Branebex.Common.Linq.Entity
{
    public class OrderByStatementView
    {
        public string OrderBy{ get; set; }
        public bool isAsc { get; set; }
    }
}
