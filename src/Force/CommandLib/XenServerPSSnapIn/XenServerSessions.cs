using System.Collections.Generic;
using XenAPI;
namespace Obrotro.XenServer.Commands {
    // The open sessions by server URL, and which one is the default.
    public class XenServerSessions : Dictionary<string, Session> {

        /// <summary>
        /// Connect-XenServer sets this to the most recently connected URL.
        /// </summary>
        private string defaultUrl = null;
        public string DefaultUrl
        {
            get { return defaultUrl; }
            set { defaultUrl = value; }
        }
    }
}
