/*
 * Shared helpers for the XenServer cmdlets. They find the open session a cmdlet should use, keep
 * the session table in a global PowerShell variable, recognize uuid and opaque-ref strings, and
 * turn a PowerShell hashtable into a typed dictionary. Connect-XenServer stores the table through
 * SetXenServerSessions, and GetXenSession reads it back. A cmdlet therefore fails unless a connect
 * has run first in the same session state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Text.RegularExpressions;
using XenAPI;
namespace Obrotro.XenServer.Commands {
    public static class CommonCmdletFunctions {

        internal const string SessionsVariable = "global:XenServerSessions";
        internal const string ServerUrlFormat = "https://{0}:{1}";
        private const string UuidPattern = "[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}";

        public static Session GetXenSession(PSCmdlet cmdlet, out XenServerSessions sessions, ref string url, string server, int port)
        {
            sessions = cmdlet.GetVariableValue(SessionsVariable) as XenServerSessions;
            if (sessions == null)
            {
                cmdlet.ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("No session is open: run Connect-XenServer first"), "", ErrorCategory.InvalidOperation, null));
            }
            if (url == null)
            {
                url = server != null ? String.Format(ServerUrlFormat, server, port) : sessions.DefaultUrl;
            }
            Session session;
            if (!sessions.TryGetValue(url, out session))
            {
                cmdlet.ThrowTerminatingError(new ErrorRecord(new InvalidOperationException(String.Format("No session is open for {0}", url)), "", ErrorCategory.InvalidOperation, url));
            }
            return session;
        }

        public static void SetXenServerSessions(PSCmdlet cmdlet, XenServerSessions sessions)
        {
            cmdlet.SessionState.PSVariable.Set(SessionsVariable, sessions);
        }

        public static bool IsOpaqueRef(string s)
        {
            return Regex.IsMatch(s, "^OpaqueRef:" + UuidPattern + "$");
        }

        public static bool IsUuid(string s)
        {
            return Regex.IsMatch(s, "^" + UuidPattern + "$");
        }

        public static Dictionary<T, S> ConvertHashTableToDictionary<T, S>(Hashtable table)
        {
            Dictionary<T, S> dictionary = new Dictionary<T, S>();
            foreach (DictionaryEntry entry in table)
            {
                dictionary[LanguagePrimitives.ConvertTo<T>(entry.Key)] = LanguagePrimitives.ConvertTo<S>(entry.Value);
            }
            return dictionary;
        }
    }
}
