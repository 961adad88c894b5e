/*
 * Marks methods, can be applied several times to one method, and is inherited by overrides.
 */
using System;

namespace NetworkLib
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public sealed class MyRPC : Attribute
    {


    }
}
