/*
 * Outcome codes for an export: success, no GPS data, or an exception.
 */
using System;

namespace CalbeRel.Locators
{
    public enum ExportResult
    {
        Ok,
        NoGpsData,
        Exception
    }
}
