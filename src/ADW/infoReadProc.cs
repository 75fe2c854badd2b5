/*
 * Two string helpers for export text: one replaces CRLF line breaks with AdwParamValue.returnCode,
 * the other turns each double quote into two single quotes.
 */
using System;
using System.DirectoryServices;

namespace ADW
{
    static class infoReadProc
    {
        public static string return_to_NN(string value) {
            value = value.Replace("\r\n",AdsiEdit.AdwParamValue.returnCode);
            return value;
        }

        public static string dblQuort_to_singleQuort(string value) {
            value = value.Replace("\"","''");
            return value;
        }

    }
}
