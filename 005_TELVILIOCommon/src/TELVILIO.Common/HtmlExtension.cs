/*
 * Replaces each check-mark character in the text with its HTML numeric character reference.
 */
using System;
using System.Linq.Expressions;
using System.Linq.Dynamic;
using TELVILIO.Common.Models;

namespace TELVILIO.Common.Extension
{
    public static class HtmlExtension
    {
        public static string Convert(this string text)
        {      
            return text.Replace("✓", "&#10003;");
        }
    }
}
