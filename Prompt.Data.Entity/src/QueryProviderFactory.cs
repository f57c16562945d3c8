using System.Linq;
using System.Linq.Expressions;

namespace Prompt.Data.Entity
{
    /// <summary>
    /// 表示一个查询提供者工厂。
    /// </summary>
    public delegate IQueryProvider QueryProviderFactory(EntityConfiguration entityConfiguration);
}
