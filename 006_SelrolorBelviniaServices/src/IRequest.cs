using System;
using System.Collections;
using System.Collections.Generic;

namespace Selrolor.Belvinia
{
    public interface IAbortable
    {
        void Abort();
    }

    public interface IProgressTrackable
    {
        float Progress { get; }
    }

    //
    // A request to the platform, sent by running the coroutine returned by Send.
    //
    public interface IRequest : IAbortable, IProgressTrackable
    {
        bool IsSuccessful { get; }
        bool IsFinished { get; }
        Exception Error { get; }
        IHttpRequestHandler Handler { get; }
        bool RequireSession { get; }

        IEnumerator Send();
    }

    public interface IRequest<TResult> : IRequest
    {
        TResult Result { get; }
    }

    public interface ITextDownloadRequest : IRequest<string>
    {
    }

    public interface IBinaryDownloadRequest : IRequest<byte[]>
    {
    }

    public interface IAssetBundleDownloadRequest : IRequest<UnityEngine.AssetBundle>
    {
    }

    public interface IExternalDownloadRequestFactory
    {
        IAssetBundleDownloadRequest PrepareDownloadAssetBundleRequest(string url, uint crc);
        IBinaryDownloadRequest PrepareDownloadBinaryRequest(string url);
        ITextDownloadRequest PrepareDownloadTextRequest(string url);
    }

    public interface IDictConvertable
    {
        IDictionary<string, object> ToDictionary();
    }

    public interface IExceptionFactory
    {
        Exception FromResponse(IHttpRequestHandler handler);
    }
}
