/*
 * Contract to list the available systems and to fetch the scope strings granted to a single
 * system, looked up by its ID string.
 */
using System.Collections.Generic;
using Branebex.Common.ServiceToken.ApiIdentity.Model;

namespace Branebex.Common.ServiceToken.ApiIdentity
{
    public interface ISystemService
    {
        /// <summary>
        /// 获取系统列表
        /// </summary>
        List<SystemModel> GetSystemList();

        /// <summary>
        /// 获取系统的权限列表
        /// </summary>
        List<string> GetScopeList(string systemID);

        
    }
}
