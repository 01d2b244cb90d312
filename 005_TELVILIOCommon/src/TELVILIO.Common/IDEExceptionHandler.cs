/*
 * Turns unhandled Web API exceptions into an ApiResponse body returned through IDEActionResult,
 * overriding Handle from the ExceptionHandler base. The response is chosen by the innermost
 * exception from GetBaseException. Entity validation errors are flattened into field/error pairs,
 * SQL errors are mapped by their error number, ApiException messages are passed through, and
 * anything else gets a generic message. Every branch inside the try sends HTTP 200 and carries the
 * error in the body's StatusCode; only a failure while building the response sends HTTP 500. Every
 * branch of the type chain except ApiException writes the response JSON to LoggerHandler.
 */
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.ExceptionHandling;
using System.Data.Entity.Validation;
using Newtonsoft.Json;
using System.Collections.Generic;
using TELVILIO.Common.Models;
using System.Data.SqlClient;

namespace TELVILIO.Common.Handlers
{
    public class IDEExceptionHandler : ExceptionHandler
    {
        private readonly string messageDefault = "Oops halaman bermasalah, silahkan hubungi admin untuk bantuan lebih lanjut!";

        public IDEExceptionHandler()
        {
        }

        /// <summary>
        /// Follows InnerException down to the innermost exception and returns its message. For A
        /// wrapping B wrapping C, it returns C's message.
        /// </summary>
        private static string GetInnerErrorMessage(Exception ex)
        {
            string errorMessage = ex.Message;
            if (ex.InnerException != null)
            {
                return GetInnerErrorMessage(ex.InnerException);
            }
            return errorMessage;
        }

        public override void Handle(ExceptionHandlerContext context)
        {
            ApiResponse data = new ApiResponse();
            try
            {
                if (context.Exception is NullReferenceException)
                {
                    data = new ApiResponse
                    {
                        StatusCode = 500,
                        Message = context.Exception.GetBaseException()?.Message
                    };

                    context.Result = new IDEActionResult<object>(context.Request, data, HttpStatusCode.OK);
                }

                string message = context.Exception.Message;
                var baseException = context.Exception.GetBaseException();
                // innerMessage is set only when the exception wraps another one. With no inner
                // exception it stays null, so the later "message - innerMessage" texts end in " -
                // ".
                string innerMessage = baseException != context.Exception ? context.Exception.GetBaseException()?.Message : null;

                // Collects every validation error of every failed entity as an {error, field}
                // pair, so the body shows which properties failed. The top-level Message stays the
                // default text.
                if (baseException is DbEntityValidationException)
                {
                    List<dynamic> errorList = new List<dynamic>();
                    foreach (DbEntityValidationResult result in (baseException as DbEntityValidationException).EntityValidationErrors)
                    {
                        foreach (var error in result.ValidationErrors)
                        {
                            errorList.Add(
                               new
                               {
                                   error = error.ErrorMessage,
                                   field = error.PropertyName
                               });
                        }
                    }

                    data = new ApiResponse
                    {
                        StatusCode = 500,
                        Message = messageDefault,
                        InnerMessage = context.Exception.GetBaseException()?.Message,
                        Data = new { error = innerMessage, field = errorList }
                    };
                    LoggerHandler.Error(JsonConvert.SerializeObject(data, Formatting.Indented));
                    context.Result = new IDEActionResult<object>(context.Request, data, HttpStatusCode.OK);

                }
                else if (baseException is SqlException)
                {
                    SqlException sql = baseException as SqlException;
                    // Takes the text between the marker and the first ")" in the message. When no
                    // ")" comes earlier, a message ending "The duplicate key value is (abc)."
                    // yields abc.
                    if (sql.Number == 2601)
                    {
                        string searchfor = "The duplicate key value is (";
                        int foundat = sql.Message.IndexOf(searchfor);
                        var dupvalue = sql.Message.Substring(foundat + searchfor.Length,
                                       sql.Message.IndexOf(")") - (foundat + searchfor.Length));
                        innerMessage = "Duplicate entry for value '" + dupvalue + "'";
                        message = "Duplicate entry. Because it's already used by another data";
                        data = new ApiResponse
                        {
                            StatusCode = 2601,
                            Message = message,
                            InnerMessage = context.Exception.GetBaseException()?.Message
                        };
                    }
                    else if (sql.Number == 547)
                    {
                        innerMessage = "Cannot delete data because it's already used by another entry/record.";
                        message = "Ooops, data ini sudah digunakan diproses lain !";
                        data = new ApiResponse
                        {
                            StatusCode = 547,
                            Message = message,
                            InnerMessage = innerMessage
                        };
                    }
                    else if (sql.Number == 2627)
                    {
                        message = "Ooops, data ini sudah ada !";
                        data = new ApiResponse
                        {
                            StatusCode = 2627,
                            Message = message,
                            InnerMessage = innerMessage
                        };
                    }
                    else
                    {
                        data = new ApiResponse
                        {
                            StatusCode = sql.Number,
                            Message = message,
                            InnerMessage = message + " - " + innerMessage
                        };
                    }
                    // The stack trace logged is that of the outer exception, the one Web API
                    // caught.
                    LoggerHandler.Error(JsonConvert.SerializeObject(data, Formatting.Indented));
                    LoggerHandler.Error("s :" + context.Exception.StackTrace);
                    context.Result = new IDEActionResult<object>(context.Request, data, HttpStatusCode.OK);
                }
                else if (baseException is ApiException)
                {
                    data = new ApiResponse
                    {
                        StatusCode = 500,
                        Message = message
                    };
                    context.Result = new IDEActionResult<object>(context.Request, data, HttpStatusCode.OK);
                }
                else
                {
                    data = new ApiResponse
                    {
                        StatusCode = 500,
                        Message = "Mohon, Periksa Koneksi Anda !!",
                        InnerMessage = message + " - " + innerMessage
                    };
                    LoggerHandler.Error(JsonConvert.SerializeObject(data, Formatting.Indented));
                    LoggerHandler.Error("s :" + context.Exception.StackTrace);
                    context.Result = new IDEActionResult<object>(context.Request, data, HttpStatusCode.OK);
                }
            }
            catch(Exception ex)
            {
                data = new ApiResponse
                {
                    StatusCode = 500,
                    Message = messageDefault,
                    InnerMessage = "Error on DxExceptionHandler: " + ex.Message
                };
                LoggerHandler.Error(JsonConvert.SerializeObject(data, Formatting.Indented));
                LoggerHandler.Error("s :" + ex.StackTrace);
                context.Result = new IDEActionResult<object>(context.Request, data, HttpStatusCode.InternalServerError);
            }
            

        }
    }    
}
