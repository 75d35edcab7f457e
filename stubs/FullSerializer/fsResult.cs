// Stand-in for FullSerializer's fsResult: success flag plus warning/error messages, merged with +.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FullSerializer
{
	public struct fsResult
	{
		private bool _success;
		private List<string> _messages;

		public static readonly fsResult Success = new fsResult { _success = true };
		public static fsResult Fail(string warning) => new fsResult { _success = false, _messages = new List<string> { warning } };

		public void AddMessage(string message) { (_messages ??= new List<string>()).Add(message); }

		public void AddMessages(fsResult result)
		{
			if (result._messages != null) (_messages ??= new List<string>()).AddRange(result._messages);
		}

		public fsResult Merge(fsResult other)
		{
			_success = _success && other._success;
			AddMessages(other);
			return this;
		}

		public static fsResult operator +(fsResult a, fsResult b) => a.Merge(b);

		public bool Failed => !_success;
		public bool HasWarnings => _messages != null && _messages.Count > 0;
		public IEnumerable<string> RawMessages => (IEnumerable<string>)_messages ?? Array.Empty<string>();
		public string FormattedMessages => string.Join(",\n", RawMessages);

		public Exception AsException
		{
			get
			{
				if (!Failed && !HasWarnings) throw new Exception("Only a failed result can be converted to an exception");
				return new Exception(FormattedMessages);
			}
		}

		public fsResult AssertSuccess()
		{
			if (Failed) throw AsException;
			return this;
		}

		public fsResult AssertSuccessWithoutWarnings()
		{
			if (Failed || HasWarnings) throw AsException;
			return this;
		}
	}
}
