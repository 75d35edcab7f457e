/*
 * Starts an asynchronous download. It creates a RequestState over defaultUrls and begins the first
 * attempt, and the result arrives through actionOnEnd. InitializeAddresses must have run first.
 */
namespace com.drarezo.operator112.webservices {
using com.drarezo.worldmaker.data;
using System;

public class WebServiceManagerAsync : WebServiceManager {
  public WebServiceManagerAsync() : base() {}

  public void CustomRequest(DataDownloaderAsync.RequestId id,
                            string requestParams, string requestDir,
                            Action<DataDownloaderAsync.RequestId, byte[]>
                                actionOnEnd) {
    // Arguments are passed by position: requestParams becomes the parameter format and requestDir
    // becomes the path format.
    RequestState requestState = new RequestState(
        id, requestParams, requestDir, defaultUrls, actionOnEnd);
    requestState.TryToGetNext();
  }
}
}
