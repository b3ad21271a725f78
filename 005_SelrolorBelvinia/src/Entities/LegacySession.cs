using System.Collections.Generic;

namespace Belvinia.Entities
{
    // The session as the older Belvinia SDK keeps it (filled from the current SDK's session after a login).
    public class Session
    {
        public string id;
        public string AccessToken;
        public string account_id;
        public string application_id;
        public Dictionary<string, object> properties;
    }
}
