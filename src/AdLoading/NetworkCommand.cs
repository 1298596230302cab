using System;
using System.Collections.Generic;
using System.Globalization;
using AppCore;

namespace AdLoading
{
	// One command of the game server: its name and parameters as sent, then the reply fields, error code and
	// message as received. The owner state is told of the result (OnCommandResult). Also called Command.
	public class NetworkCommand
	{
		// GhostserverProtocol.HttpProtocolErrors without _HTTP; GROUP_EXISTS is the game server's 49
		public enum ErrorCodes
		{
			ERROR_OK = 0,
			ERROR_NOTAUTHORIZED = 1,
			ERROR_NEWSESSIONID = 2,
			ERROR_INVALIDVERSION = 3,
			ERROR_WRONGNICKNAME = 4,
			ERROR_WRONGPASSWORD = 5,
			ERROR_ILLEGALTIMESTAMP = 6,
			ERROR_WRONGARGUMENTS = 7,
			ERROR_INTERNALERROR = 8,
			ERROR_EXTERNALERROR = 9,
			ERROR_MULTIPLEACCESS = 10,
			ERROR_SEASONOVER = 11,
			ERROR_INVALIDEDITION = 12,
			ERROR_INVALIDCREDIT = 13,
			ERROR_NOTOURNAMENT = 14,
			ERROR_WRONGCOMMAND = 15,
			ERROR_WRONGPACKETHASH = 16,
			ERROR_NICK_TAKEN = 47,
			ERROR_NICK_SSO = 48,
			ERROR_GROUP_EXISTS = 49
		}

		public State abr;
		private readonly string name;
		private readonly List<string> keys = new List<string>();
		private readonly List<string> values = new List<string>();
		private readonly Dictionary<string, string> reply = new Dictionary<string, string>();
		private readonly List<string> fields = new List<string>();
		private ErrorCodes errorCode;
		private string errorMessage;
		private bool answered;

		public NetworkCommand(State owner, string name)
		{
			abr = owner;
			this.name = name;
		}

		public string b()
		{
			return name;
		}

		// the parameter names and values, in the order they are sent
		public List<string> C()
		{
			return keys;
		}

		public List<string> GetParameters()
		{
			return values;
		}
		public List<string> c()
		{
			return GetParameters();
		}

		public void A(string key, string value)
		{
			keys.Add(key);
			values.Add(value ?? string.Empty);
		}

		public void A(string key, int value)
		{
			A(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public void A(string key, long value)
		{
			A(key, value.ToString(CultureInfo.InvariantCulture));
		}

		// a reply field; the fields after the name and the code are also numbered in their order
		public void a(string key, string value)
		{
			reply[key] = value;
			if (key != "commandname" && key != "errorcode") {
				fields.Add(value);
			}
		}

		public int D()
		{
			return fields.Count;
		}

		public bool A(string key, out string value)
		{
			return reply.TryGetValue(key, out value);
		}

		public bool A(int index, out string value)
		{
			value = index < fields.Count ? fields[index] : null;
			return value != null;
		}

		// a reply field that lists rows, ((a,b,...),(a,b,...)): each row's values to read; false on an error reply
		protected bool ReadRows(int index, Action<DelimitedReader> row)
		{
			string list;
			if (E() || !A(index, out list)) {
				return false;
			}
			DelimitedReader reader = new DelimitedReader(ref list);
			while (reader.HasMore()) {
				string token = reader.ReadToken();
				row(new DelimitedReader(ref token));
			}
			return true;
		}

		public bool A(string key, out int value)
		{
			string text;
			value = 0;
			return A(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public bool A(int index, out int value)
		{
			string text;
			value = 0;
			return A(index, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public bool A(string key, out long value)
		{
			string text;
			value = 0;
			return A(key, out text) && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public void A(ErrorCodes code)
		{
			errorCode = code;
		}

		public ErrorCodes a()
		{
			return errorCode;
		}

		public void A(string message)
		{
			errorMessage = message;
		}

		public string B()
		{
			return errorMessage;
		}

		public bool E()
		{
			return errorCode != ErrorCodes.ERROR_OK;
		}

		// the command got no usable answer
		public bool IsCanceled()
		{
			return !answered || E();
		}

		// the reply line is read: the command takes its values from it
		public void A()
		{
			answered = true;
			if (!Execute() && !E()) {
				A(ErrorCodes.ERROR_WRONGARGUMENTS);
				A("invalid answer to " + name);
			}
		}

		public virtual bool Execute()
		{
			return !E();
		}

		// the request is done: the owner is told of an answered or failed command
		internal void Finish()
		{
			if (abr != null && (answered || E())) {
				abr.OnCommandResult(this);
			}
		}
	}
}
