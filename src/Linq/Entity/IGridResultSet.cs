using System.Collections.Generic;

namespace Branebex.Common.Linq.Entity
{
    //
    // 类型参数:
    //   TEntity:
    //     定义集合类型
    public interface IGridResultSet<TEntity>
    {
        // 摘要:
        //     查询的总记录数量
        int total { get; set; }
        //
        // 摘要:
        //     数据记录
        List<TEntity> rows { get; set; }
    }
}
