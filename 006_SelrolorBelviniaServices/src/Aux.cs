using System;
using System.Collections;
using System.Collections.Generic;

namespace Selrolor.Belvinia.Services
{
    public static class Aux
    {
        public static void CheckForNullArgument(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }

    //
    // Makes a fresh handler carrying the same request, for retries.
    //
    public class HttpRequestHandlerCopyFactory
    {
        private readonly IHttpRequestHandlerFactory handlerFactory;

        public HttpRequestHandlerCopyFactory(IHttpRequestHandlerFactory handlerFactory)
        {
            this.handlerFactory = handlerFactory;
        }

        public IHttpRequestHandler Copy(IHttpRequestHandler handler)
        {
            var copy = handlerFactory.CreateHttpRequestHandler();
            copy.URL = handler.URL;
            copy.Method = handler.Method;
            copy.Proxy = handler.Proxy;
            copy.TimeoutSeconds = handler.TimeoutSeconds;
            copy.RequestContentType = handler.RequestContentType;
            copy.RequestTextBody = handler.RequestTextBody;
            copy.RequestBinaryBody = handler.RequestBinaryBody;
            foreach (var header in handler.RequestHeaders)
            {
                copy.RequestHeaders[header.Key] = header.Value;
            }
            return copy;
        }
    }

    public interface IIdempotencyIDGenerator
    {
        String GenerateNext();
    }

    //
    // Credentials a session is created with (the body of POST /sessions).
    //
    public abstract class LoginData : IDictConvertable
    {
        public abstract IDictionary<string, object> ToDictionary();
    }

    public interface IGuestAccountCreator
    {
        string EmailAddress { get; }
        string Password { get; }
        Exception Error { get; }

        IEnumerator CreateAccount();
    }
}

namespace Selrolor.Belvinia
{
    // How a guest account is made on first start.
    public enum InitialAccountType
    {
        TemporaryAccount,
    }

    public class EmailPasswordLoginData : Services.LoginData
    {
        public string ApplicationId { get; private set; }
        public string EmailAddress { get; private set; }
        public string Password { get; private set; }

        public EmailPasswordLoginData(string applicationId, string emailAddress, string password)
        {
            ApplicationId = applicationId;
            EmailAddress = emailAddress;
            Password = password;
        }

        public override IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>
            {
                {"application_id", ApplicationId},
                {"email", EmailAddress},
                {"password", Password},
            };
        }
    }
}
