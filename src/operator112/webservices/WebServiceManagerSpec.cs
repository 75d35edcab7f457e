/*
 * Pairs a list of host addresses with a usage that decides whether requests to those hosts use the
 * path format or the parameter URL format.
 */
namespace com.drarezo.operator112.webservices {
using System.Collections.Generic;

public class WebServiceManagerSpec {
  public WebServiceManagerSpecUsage usage;
  public List<string> urls;

  public WebServiceManagerSpec(WebServiceManagerSpecUsage usage,
                           List<string> urls) {
    this.usage = usage;
    this.urls = urls;
  }
}
}
