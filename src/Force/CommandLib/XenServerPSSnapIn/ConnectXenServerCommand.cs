/*
 * Cmdlet that signs in to one server and records the session in the global session table, where it
 * becomes the default for later cmdlets.
 */
using System;
using System.Management.Automation;
using XenAPI;
namespace Obrotro.XenServer.Commands {
    [Cmdlet(VerbsCommunications.Connect, "XenServer", DefaultParameterSetName = "Server")]
    public class ConnectXenServerCommand : PSCmdlet {

        private string url = null;
        [Parameter(Mandatory = true, ParameterSetName = "Url")]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        private string server = null;
        [Alias("svr")]
        [Parameter(Mandatory = true, ParameterSetName = "Server")]
        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        /// <summary>
        /// Defaults to 443 and is used only in the Server parameter set, where it is part of the
        /// URL that is built.
        /// </summary>
        private int port = 443;
        [Parameter(ParameterSetName = "Server")]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        private string userName = null;
        [Parameter]
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        private string password = null;
        [Parameter]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        protected override void ProcessRecord()
        {
            if (url == null)
                url = String.Format(CommonCmdletFunctions.ServerUrlFormat, server, port);

            Session session = new Session(url);
            session.login_with_password(UserName, Password);

            // An existing table is reused so that earlier connections stay. Reconnecting to the
            // same URL replaces its session, and the newest connection always becomes the default.
            XenServerSessions sessions = GetVariableValue(CommonCmdletFunctions.SessionsVariable) as XenServerSessions ?? new XenServerSessions();
            sessions[url] = session;
            sessions.DefaultUrl = url;
            CommonCmdletFunctions.SetXenServerSessions(this, sessions);
        }
    }
}
