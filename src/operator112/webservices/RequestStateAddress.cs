/*
 * Pairs a request URL with how the web service manager uses it.
 */
using System;

namespace com.drarezo.operator112.webservices {
	internal struct RequestStateAddress {
		public String url;
		public WebServiceManagerSpecUsage usage;
	}
}
