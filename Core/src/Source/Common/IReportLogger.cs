/*
 * Declares error reporting: a Register step, and logging of an exception with optional string
 * pairs.
 */
using Core.Utils;

using System;

namespace Core.Source.Common
{
    public interface IReportLogger
    {
        void Register();
        void Log(Exception exception, params Pair<string, string>[] parameters);
    }
}
