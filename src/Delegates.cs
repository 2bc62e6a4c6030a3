/*
 * Declares callback signatures for a closed wrapper's id and new error messages.
 */
using System;

namespace ralvario
{
    public delegate void WrapperClosedDelegate(System.Guid id);
    public delegate void NewErrMsgDelegate(string message);
}
