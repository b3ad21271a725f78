using Belvinia.Entities;

namespace Belvinia.Services
{
    // The older SDK's holder of the logged in session; null when logged out.
    public class SessionsService
    {
        private static SessionsService instance;

        public static SessionsService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SessionsService();
                }
                return instance;
            }
        }

        public Session CurrentSession { get; set; }
    }
}
