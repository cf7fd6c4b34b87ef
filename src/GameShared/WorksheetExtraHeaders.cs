/*
 * Two class attributes that list extra worksheet column headers not tied to any member.
 * GetColumnHeaderNames adds the first set to the required headers. It maps the second set to
 * optional headers with an empty-string default. Duplicate names collapse in the HashSet.
 */
using System;
using System.Collections.Generic;

namespace GameShared
{
    [AttributeUsage(AttributeTargets.Class)]
    public class WorksheetExtraHeaders : Attribute
    {
        public WorksheetExtraHeaders(params string[] headers)
        {
            ExtraHeaders = new HashSet<string>();
            foreach(string header in headers)
            {
                ExtraHeaders.Add(header);
            }
        }

        public HashSet<string> ExtraHeaders { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class WorksheetOptionalExtraHeaders : Attribute
    {
        public WorksheetOptionalExtraHeaders(params string[] headers)
        {
            ExtraHeaders = new HashSet<string>();
            foreach(string header in headers)
            {
                ExtraHeaders.Add(header);
            }
        }

        public HashSet<string> ExtraHeaders { get; private set; }
    }
}
