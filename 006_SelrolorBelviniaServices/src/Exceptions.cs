using System;
using System.Collections.Generic;

namespace Selrolor.Belvinia
{
    //
    // An error the platform reported: the server's error entity {type, title, detail}.
    //
    public class PlatformException : Exception
    {
        public string Type { get; private set; }
        public string Title { get; private set; }
        public string Detail { get; private set; }

        public PlatformException(string type, string title, string detail)
            : base(string.Format("{0} ({1}): {2}", title, type, detail))
        {
            Type = type;
            Title = title;
            Detail = detail;
        }
    }

    public class UndefinedObjectException : PlatformException
    {
        public UndefinedObjectException(string type, string title, string detail) : base(type, title, detail) {}
    }

    public class IllegalAccessException : PlatformException
    {
        public IllegalAccessException(string type, string title, string detail) : base(type, title, detail) {}
    }

    public class InvalidOperationException : PlatformException
    {
        public InvalidOperationException(string type, string title, string detail) : base(type, title, detail) {}
    }

    public class PreconditionFailedException : PlatformException
    {
        public PreconditionFailedException(string type, string title, string detail) : base(type, title, detail) {}
    }

    public class NotQualifiedException : PlatformException
    {
        public NotQualifiedException(string type, string title, string detail) : base(type, title, detail) {}
    }

    public class ServerIsBusyException : PlatformException
    {
        public ServerIsBusyException(string type, string title, string detail) : base(type, title, detail) {}
    }

    public class EntityTooBigException : PlatformException
    {
        public EntityTooBigException(string type, string title, string detail) : base(type, title, detail) {}
    }

    public class ManualMergeRequired : PlatformException
    {
        public ManualMergeRequired(string type, string title, string detail) : base(type, title, detail) {}
    }

    //
    // Errors of the HTTP exchange itself.
    //
    public class HttpException : Exception
    {
        public uint StatusCode { get; private set; }

        public HttpException(uint statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }

    public class BodyTooLargeException : HttpException
    {
        public BodyTooLargeException(string message) : base(413, message) {}
    }

    public class URITooLargeException : HttpException
    {
        public URITooLargeException(string message) : base(414, message) {}
    }

    public class ServerUnreachableException : HttpException
    {
        public ServerUnreachableException(string message) : base(0, message) {}
    }

    public class ProtocolBrokenException : Exception
    {
        public ProtocolBrokenException(string message) : base(message) {}
        public ProtocolBrokenException(string message, Exception innerException) : base(message, innerException) {}
    }

    public class RequestNotSentException : Exception
    {
        public static readonly RequestNotSentException Instance = new RequestNotSentException();

        private RequestNotSentException() : base("Request was not sent") {}
    }

    public class RequestAbortedException : Exception
    {
        public RequestAbortedException() : base("Request was aborted") {}
    }

    public class MaximumNumberOfPollRequestsReachedException : Exception
    {
        public MaximumNumberOfPollRequestsReachedException() : base("Maximum number of async poll requests reached") {}
    }

    //
    // Maps responses of requests outside the platform (downloads) to exceptions by status code.
    //
    public class HttpExceptionFactory : IExceptionFactory
    {
        public Exception FromResponse(IHttpRequestHandler handler)
        {
            uint status = handler.ResponseStatusCode;
            string message = string.Format("{0} {1} returned {2}", handler.Method, handler.URL, status);

            switch (status)
            {
                case 0:
                    return new ServerUnreachableException(handler.ResponseConnectionErrorMessage ?? message);
                case 413:
                    return new BodyTooLargeException(message);
                case 414:
                    return new URITooLargeException(message);
                default:
                    return new HttpException(status, message);
            }
        }
    }

    //
    // Maps platform error responses ({type, title, detail}) to the SDK's exceptions.
    //
    public class PlatformExceptionFactory : IExceptionFactory
    {
        private readonly ITextProtocolSerializer serializer;
        private readonly HttpExceptionFactory httpExceptionFactory = new HttpExceptionFactory();

        public PlatformExceptionFactory(ITextProtocolSerializer serializer)
        {
            this.serializer = serializer;
        }

        public Exception FromResponse(IHttpRequestHandler handler)
        {
            uint status = handler.ResponseStatusCode;
            if (status == 0 || status == 413 || status == 414)
            {
                return httpExceptionFactory.FromResponse(handler);
            }

            IDictionary<string, object> dict;
            try
            {
                dict = serializer.DeserializeSingle(handler.ResponseTextBody);
            }
            catch (ProtocolBrokenException e)
            {
                return new ProtocolBrokenException(string.Format("Unexpected server response with status {0}", status), e);
            }

            try
            {
                return FromDictionary(dict);
            }
            catch (ProtocolBrokenException e)
            {
                return e;
            }
        }

        public Exception FromDictionary(IDictionary<string, object> dict)
        {
            object type, title, detail;
            if (dict == null || !dict.TryGetValue("type", out type) || !(type is string))
            {
                throw new ProtocolBrokenException("Error entity without `type`");
            }
            dict.TryGetValue("title", out title);
            dict.TryGetValue("detail", out detail);

            var typeText = (string)type;
            var titleText = title as string;
            var detailText = detail as string;

            switch (typeText)
            {
                case "/undefined-object": return new UndefinedObjectException(typeText, titleText, detailText);
                case "/illegal-access": return new IllegalAccessException(typeText, titleText, detailText);
                case "/invalid-operation": return new InvalidOperationException(typeText, titleText, detailText);
                case "/precondition-failed": return new PreconditionFailedException(typeText, titleText, detailText);
                case "/not-qualified": return new NotQualifiedException(typeText, titleText, detailText);
                case "/server-is-busy": return new ServerIsBusyException(typeText, titleText, detailText);
                case "/entity-too-big": return new EntityTooBigException(typeText, titleText, detailText);
                case "/manual-merge-required": return new ManualMergeRequired(typeText, titleText, detailText);
                default: return new PlatformException(typeText, titleText, detailText);
            }
        }
    }
}
