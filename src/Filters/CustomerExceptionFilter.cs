/*
 * Global MVC exception filter that logs each exception through IDbLog when that service resolves.
 * Except for UnauthorizedAccessException and JwtRereshTokenInvalidException, it then replaces the
 * response with a JSON error and marks the exception handled. The message depends on the
 * exception: ServiceException keeps its own code and message, SqlException number 547 found by
 * FindException gets a fixed text, file IO errors and messages containing the working directory
 * are masked, and AggregateException joins its inner messages.
 */
using Branebex.Common.Log;
using Branebex.Common.ServiceToken;
using Branebex.Common.ServiceToken.ApiIdentity;
using Branebex.Common.Utility;
using Branebex.Common.WebModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Branebex.Common.Filters
{
    /// <summary>
    /// 全局异常过滤器
    /// </summary>
    public class CustomerExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            var exception = context.Exception;

            var dbLogService = HttpHelper.GetService<IDbLog>();
            if (dbLogService != null)
            {
                dbLogService.DbWrite(exception, context.HttpContext);
            }
            // These two types are logged but not handled here, so they keep propagating.
            if (!(exception is UnauthorizedAccessException) && !(exception is JwtRereshTokenInvalidException))
            {
                //解析ApiIdentity.ServiceException特殊异常
                if (exception is ServiceException)
                {
                    context.Result = new JsonResult(ServiceResultMessage.GetError((exception as ServiceException).Code, (exception as ServiceException).Message));
                }
                else if (exception.FindException<SqlException>().Any(x => x.Number == 547))
                {
                    // SQL Server error 547 is a constraint conflict, such as a delete blocked by a
                    // foreign key, and is reported with a fixed message about related data.
                    context.Result = new JsonResult(ResultMessage.GetError("该数据已存在其他关联数据，不允许删除，请处理相关数据后重试或与运维人员联系。"));
                }
                else
                {
                    var message = exception.Message;
                    var filepath = System.IO.Directory.GetCurrentDirectory();
                    // A message containing the working directory path is replaced, so that path is
                    // never returned in the response.
                    if (IsFileIOError(exception) || message.Contains(filepath))
                    {
                        message = "文件IO异常";
                        context.Result = new JsonResult(ResultMessage.GetError(message));
                    }
                    else
                    {
                        if (exception is AggregateException)
                        {
                            // Inner messages are joined with a full-width semicolon, so inner
                            // failures A and B give A；B.
                            var msg = string.Join("；", ((AggregateException)exception).InnerExceptions.Select(x => x.Message));
                            context.Result = new JsonResult(ResultMessage.GetError(msg));
                        }
                        else
                        {
                            context.Result = new JsonResult(ResultMessage.GetError(exception.Message));
                        }
                    }
                }

                // Marking the exception handled stops it from propagating further, so the client
                // receives the JsonResult set above.
                context.ExceptionHandled = true;
            }
        }
        /// <summary>
        /// 识别异常是否为文件IO异常
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        private bool IsFileIOError(Exception exception)
        {
            // True when FindException locates a FileNotFoundException or a FileLoadException in
            // the exception.
            if (exception.FindException<FileNotFoundException>().Any() ||
                exception.FindException<FileLoadException>().Any())
            { 
                return true;
            }
            return false;
            
        }
    }
}
