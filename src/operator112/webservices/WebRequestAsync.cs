/*
 * Runs one asynchronous HTTP GET for a RequestState. Any failure sends control back to the state's
 * TryToGetNext, which moves on to the next address or finishes. On success the body is read into
 * requestData and ProcessResponse delivers it. The callback runs on a thread chosen by the async
 * web request machinery.
 */
namespace com.drarezo.operator112.webservices {
using System;
using System.Net;
using System.IO;
using UnityEngine;

public class WebRequestAsync {
  /// <summary>
  /// One shared exception instance, thrown so that a non-OK status or an empty body goes through
  /// the WebException handler and retries.
  /// </summary>
  static readonly WebException WEB_EXCEPTION = new WebException();

  public void TryToGet(RequestState requestState)
  {
    try {
      var request = WebRequest.Create(requestState.CurrentUrl);
      // Setting Proxy to null makes the request skip proxy lookup.
      request.Proxy = null;
      requestState.request = request;
      request.BeginGetResponse(RequestCallback, requestState);
    } catch (System.Exception e) {
      Debug.Log("Exception raised!");
      Debug.Log("Source : " + e.Source);
      Debug.Log("Message : " + e.Message);
      requestState.TryToGetNext();
    }
  }

  void RequestCallback(IAsyncResult asynchronousResult)
  {
    bool requestFinish = false;
    RequestState requestState = (RequestState)asynchronousResult.AsyncState;
    try {
      WebRequest request = requestState.request;
      requestState.response = request.EndGetResponse(asynchronousResult);
      if (((HttpWebResponse)requestState.response).StatusCode == HttpStatusCode.OK) {
        Stream responseStream = requestState.response.GetResponseStream();
        requestState.requestData = ReadFully(responseStream);
        // An empty body counts as failure, which moves on to the next address.
        if (requestState.requestData.Length == 0) {
          throw WEB_EXCEPTION;
        }
        requestState.responseStream = responseStream;
        Debug.Log("Downloaded data from: " + requestState.request.RequestUri);
        responseStream.Close();
        requestFinish = true;
      } else {
        throw WEB_EXCEPTION;
      }
    } catch (WebException) {
      requestState.TryToGetNext();
    } catch (System.Exception e) {
      Debug.Log("Exception raised!");
      Debug.Log("Source : " + e.Source);
      Debug.Log("Message : " + e.Message);
      requestState.TryToGetNext();
    }

    // ProcessResponse is called outside the try, so an exception from the end callback is not
    // caught here and does not trigger another address.
    if (requestFinish) {
      requestState.ProcessResponse();
    }
  }

  /// <summary>
  /// Copies the stream in 4096-byte chunks until Read returns 0 and returns the bytes read. An
  /// empty stream gives an empty array.
  /// </summary>
  public byte[] ReadFully(Stream input) {
    byte[] buffer = new byte[4096];
    using (MemoryStream ms = new MemoryStream()) {
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
          ms.Write(buffer, 0, read);
        }
        return ms.ToArray();
    }
  }
}
}
