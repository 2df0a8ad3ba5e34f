/*
 * Contract to write an exception with its HTTP context, or a JSON object, to a database log.
 */
using System;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;


namespace Branebex.Common.Log
{
    public interface IDbLog
    {
        bool DbWrite(Exception ex, HttpContext httpContext);
        bool DbWrite(JObject jobject);
    }
}
