/*
 * Result envelopes. ResultMessage carries IsSuccess, Message and an untyped Data, and
 * ServiceResultMessage adds an int Code that defaults to 0. Each has a generic subclass whose Data
 * hides the base property with new, so the typed and untyped values are stored separately. The
 * static factories build error or success results, and every success factory sets Message to "".
 */
using System;
using System.Text.Json;

namespace Branebex.Common.WebModels
{
    /// <summary>
    /// 后台返回数据包含类型
    /// </summary>
    public class ResultMessage<T> : ResultMessage
    {
        /// <summary>
        /// Hides the base Data. Setting this leaves ResultMessage.Data null, and code holding the
        /// object as a ResultMessage reads the base property.
        /// </summary>
        public new T Data { get; set; }

    }
    /// <summary>
    /// 后台返回数据
    /// </summary>
    public class ResultMessage
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        public object Data { get; set; }


        /// <summary>
        /// Copies only IsSuccess and Message. The source's Data is not carried over, so the typed
        /// Data starts as default(T).
        /// </summary>
        public static ResultMessage<T> Convert<T>(ResultMessage error)
        {
            return new ResultMessage<T>()
            {
                IsSuccess = error.IsSuccess,
                Message = error.Message
            };
        }
        public static ResultMessage GetError(string _message)
        {
            return new ResultMessage()
            {
                IsSuccess = false,
                Message = _message
            };
        }
        /// <summary>
        /// Data stays null.
        /// </summary>
        public static ResultMessage<T> GetError<T>(string _message) where T : class
        {
            return Convert<T>(GetError(_message));
        }
        public static ResultMessage GetError(string _message, object _data)
        {
            return new ResultMessage()
            {
                IsSuccess = false,
                Message = _message,
                Data = _data,
            };
        }
        /// <summary>
        /// The data goes into the typed Data, so the base Data stays null.
        /// </summary>
        public static ResultMessage<T> GetError<T>(string _message, T _data) where T : class
        {
            return new ResultMessage<T>()
            {
                IsSuccess = false,
                Message = _message,
                Data = _data,
            };
        }

        public static ResultMessage Success()
        {
            return new ResultMessage()
            {
                IsSuccess = true,
                Message = "",
            };
        }



        public static ResultMessage Success(object _data)
        {
            return new ResultMessage()
            {
                IsSuccess = true,
                Message = "",
                Data = _data,
            };
        }

        public static ResultMessage<T> Success<T>() where T : class
        {

            // Wraps the untyped success, so Message is "" and the typed Data is null.
            return Convert<T>(Success());
        }



        public static ResultMessage<T> Success<T>(T _data) where T : class
        {
            return new ResultMessage<T>()
            {
                IsSuccess = true,
                Message = "",
                Data = _data,
            };
        }
    }

    /// <summary>
    /// 后台内部返回数据包含类型
    /// </summary>
    public class ServiceResultMessage<T> : ServiceResultMessage
    {
        /// <summary>
        /// Same hiding as ResultMessage&lt;T&gt;: the typed and base Data are separate.
        /// </summary>
        public new T Data { get; set; }
    }

    /// <summary>
    /// 后台内部返回数据
    /// </summary>
    public class ServiceResultMessage
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Stays 0 except when set through the GetError overloads that take a code.
        /// </summary>
        public int Code { get; set; } = 0;
        public object Data { get; set; }


        /// <summary>
        /// Copies IsSuccess and Message but not Code or Data. For example, converting GetError(404,
        /// "x") gives Code 0.
        /// </summary>
        public static ServiceResultMessage<T> Convert<T>(ServiceResultMessage error)
        {
            return new ServiceResultMessage<T>()
            {
                IsSuccess = error.IsSuccess,
                Message = error.Message
            };
        }
        public static ServiceResultMessage GetError(string _message)
        {
            return new ServiceResultMessage()
            {
                IsSuccess = false,
                Message = _message
            };
        }
        public static ServiceResultMessage<T> GetError<T>(string _message) where T : class
        {
            return Convert<T>(GetError(_message));
        }
        public static ServiceResultMessage GetError(int code, string _message)
        {
            return new ServiceResultMessage()
            {
                Code = code,
                IsSuccess = false,
                Message = _message
            };
        }
        /// <summary>
        /// Builds the typed result directly, so the code is kept. Unlike the other generic
        /// factories, T has no class constraint.
        /// </summary>
        public static ServiceResultMessage<T> GetError<T>(int code, string _message)
        {
            return new ServiceResultMessage<T>()
            {
                Code = code,
                IsSuccess = false,
                Message = _message
            };
        }

        public static ServiceResultMessage GetError(string _message, object _data)
        {
            return new ServiceResultMessage()
            {
                IsSuccess = false,
                Message = _message,
                Data = _data,
            };
        }
        /// <summary>
        /// The data goes into the typed Data, and the base Data stays null.
        /// </summary>
        public static ServiceResultMessage<T> GetError<T>(string _message, T _data) where T : class
        {
            return new ServiceResultMessage<T>()
            {
                IsSuccess = false,
                Message = _message,
                Data = _data,
            };
        }

        public static ServiceResultMessage Success()
        {
            return new ServiceResultMessage()
            {
                IsSuccess = true,
                Message = "",
            };
        }



        public static ServiceResultMessage Success(object _data)
        {
            return new ServiceResultMessage()
            {
                IsSuccess = true,
                Message = "",
                Data = _data,
            };
        }

        public static ServiceResultMessage<T> Success<T>() where T : class
        {

            // Wraps the untyped success, so Message is "", Code is 0 and Data is null.
            return Convert<T>(Success());
        }



        public static ServiceResultMessage<T> Success<T>(T _data) where T : class
        {
            return new ServiceResultMessage<T>()
            {
                IsSuccess = true,
                Message = "",
                Data = _data,
            };
        }

    }
}
