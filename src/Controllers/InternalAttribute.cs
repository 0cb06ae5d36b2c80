/*
 * Defines a marker attribute that can be placed only on properties.
 */
using System;

namespace jqGridSample.Controllers
{
    /// <summary>
    /// JqGridHelper.GetJsonData drops properties carrying this attribute when the caller names no
    /// fields. Explicitly named fields are still output even if marked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InternalAttribute : Attribute
    { 
    }
}
