/*
 * Turns a request handler's details into Debug-level messages on one fixed channel, so muting that
 * channel or raising the logger's Severity above Debug hides all of them. LogRequest reads the
 * request fields and LogResponse reads the response fields.
 */
using Selrolor.Belvinia.Http;

namespace Selrolor.Belvinia.Logging
{
    public class RequestLogger
    {
        private const string CHANNEL_NAME = "http";
        private readonly IMultiChannelLogger logger;

        public RequestLogger(IMultiChannelLogger logger)
        {
            this.logger = logger;
        }

        public void LogRequest(IHttpRequestHandler handler, bool withBody = true)
        {
            // construct message:
            var body = withBody ? handler.RequestTextBody : string.Empty;
            // Headers pass through string.Format, so they appear as their ToString() text; with
            // withBody false the body slot is left empty.
            logger.Log(CHANNEL_NAME, LogSeverity.Debug, "Sending HTTP request: {0} {1}\nHeaders:{2}\n{3}", handler.Method,
                handler.URL, handler.RequestHeaders, body);
        }

        public void LogResponse(IHttpRequestHandler handler, bool withBody = true)
        {
            // A status code of 0 is treated as no response, so the connection error message is
            // logged instead of a body.
            if(handler.ResponseStatusCode == 0) {
                logger.Log(
                    CHANNEL_NAME,
                    LogSeverity.Debug,
                    "Response was not received due to connection error: {0}",
                    handler.ResponseConnectionErrorMessage);
                return;
            }

            // construct message:
            var body = withBody ? handler.ResponseTextBody : string.Empty;
            logger.Log(CHANNEL_NAME, LogSeverity.Debug, "Received HTTP response with status code {0}\n{1}",
                handler.ResponseStatusCode, body);
        }
    }
}
