/*
 * Builds the ordered host list that requests fall back through. CDN addresses come first, then
 * storage, both as DIRECTORY groups, then generate addresses as a PARAMETERS group. A group is
 * added only if it has addresses. Each group's order is shuffled on every initialization.
 * InitializeAddresses must run before any request uses defaultUrls.
 */
namespace com.drarezo.operator112.webservices {
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities.extensions;

public abstract class WebServiceManager {
  protected List<WebServiceManagerSpec> defaultUrls;

  protected WebServiceManager() {}

  public void InitializeAddresses() {
    List<string> cdnUrlList = new List<string>();
    List<string> storageUrlList = new List<string>();
    List<string> generateUrlList = new List<string>();
    cdnUrlList = ReadAddresses(Vars.CDN_ADDRESSES);
    storageUrlList = ReadAddresses(Vars.STORAGE_ADDRESSES);
    generateUrlList = ReadAddresses(Vars.GENERATE_ADDRESSES);

    defaultUrls = new List<WebServiceManagerSpec>();

    if (!cdnUrlList.IsNullOrEmpty()) {
      defaultUrls.Add(
          new WebServiceManagerSpec(
            WebServiceManagerSpecUsage.DIRECTORY,
            cdnUrlList
            ));
    }

    if (!storageUrlList.IsNullOrEmpty()) {
      defaultUrls.Add(
          new WebServiceManagerSpec(
            WebServiceManagerSpecUsage.DIRECTORY,
            storageUrlList
            ));
    }

    if (!generateUrlList.IsNullOrEmpty()) {
      defaultUrls.Add(new WebServiceManagerSpec(
          WebServiceManagerSpecUsage.PARAMETERS, generateUrlList));
    }
  }

  /// <summary>
  /// Arrays of zero or one element are copied unshuffled. A null array throws when its Length is
  /// read.
  /// </summary>
  List<string> ReadAddresses(string[] addresses) {
    if (addresses.Length > 1) {
      List<string> lal = addresses.ToList();
      lal.ShuffleThreadsafe();
      return lal;
    } else {
      return addresses.ToList();
    }
  }

  public enum ResponseCode {
    ERROR,
    FILE_NOT_FOUND,
    INTERNAL_SERVER_ERROR,
    PASS,
  }
}
}
