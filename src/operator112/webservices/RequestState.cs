/*
 * Tracks one download across an ordered fallback list of hosts. The constructor turns the spec
 * list into a lazy enumerator of host and usage pairs. Each TryToGetNext closes the previous
 * response, advances to the next address and hands itself to WebRequestAsync. When the addresses
 * run out, ProcessResponse passes requestData to the callback. requestData stays null if no
 * response body was ever read.
 */
namespace com.drarezo.operator112.webservices {
using System.Collections.Generic;
using System.IO;
using System.Net;
using com.drarezo.worldmaker.data;
using System;

public class RequestState {
  public const int BUFFER_SIZE = 4 * 1024;
public byte[] requestData;
  public byte[] bufferRead;
  public WebRequest request;
  public WebResponse response;
  public Stream responseStream;
  DataDownloaderAsync.RequestId id;
  private string urlParamsFormat;
  private string urlPathFormat;
  public string CurrentUrl { get; private set; }

  IEnumerator<RequestStateAddress> addresses;
  private Action<DataDownloaderAsync.RequestId, byte[]> actionOnEnd;
  private WebRequestAsync requestManager;

  public RequestState(DataDownloaderAsync.RequestId id,
                      string urlParamsFormat,
                      string urlPathFormat,
                      List<WebServiceManagerSpec> addresses,
                      Action<DataDownloaderAsync.RequestId, byte[]>
                          actionOnEnd) {
    bufferRead = new byte[BUFFER_SIZE];
    request = null;
    responseStream = null;
    requestManager = new WebRequestAsync();
    this.id = id;
    this.urlParamsFormat = urlParamsFormat;
    this.urlPathFormat = urlPathFormat;
    this.addresses = GetAddresses(addresses);
    this.actionOnEnd = actionOnEnd;
  }

  /// <summary>
  /// Lazy iterator that yields specs in list order and each spec's urls in order. It is consumed
  /// once, so a RequestState cannot restart its address list.
  /// </summary>
  IEnumerator<RequestStateAddress> GetAddresses(
      List<WebServiceManagerSpec> addresses) {

    for (int i = 0; i < addresses.Count; i++) {
      for (int j = 0; j < addresses[i].urls.Count; j++) {
        yield return new RequestStateAddress {
          url = addresses[i].urls[j],
              usage = addresses[i].usage
        };
      }
    }
  }

  bool SetNextUrl() {
    if (addresses.MoveNext()) {
      CurrentUrl = string.Format(
          "http://{0}/{1}", addresses.Current.url,
          GetUrlForUsage(addresses.Current.usage));
      return true;
    }

    return false;
  }

  string GetUrlForUsage(WebServiceManagerSpecUsage usage) {
    switch (usage) {
      case WebServiceManagerSpecUsage.DIRECTORY:
        return urlPathFormat;
      case WebServiceManagerSpecUsage.PARAMETERS:
        return urlParamsFormat;
      default:
        // Any other usage throws out of SetNextUrl, and from there out of TryToGetNext.
        throw new Exception(string.Format(
            "Unsupported request usage type - {0}", usage));
    }
  }

  public void TryToGetNext() {
    Clean();
    if (SetNextUrl()) {
      requestManager.TryToGet(this);
    } else {
      ProcessResponse();
    }
  }

public void ProcessResponse() {
    Clean();
    // The callback receives the id given at construction together with the downloaded bytes.
    actionOnEnd(id, requestData);

  }

  /// <summary>
  /// Closes the response and stream but leaves the fields set.
  /// </summary>
  void Clean() {
    if (response != null)
      response.Close();

    if (responseStream != null)
      responseStream.Close();
  }
}
}
