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

		/// <summary>
		/// With a null owner, no state is told of the result.
		/// </summary>
		public State Owner;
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
			Owner = owner;
			this.name = name;
		}

		public string GetName()
		{
			return name;
		}

		// the parameter names and values, in the order they are sent
		public List<string> GetParameterNames()
		{
			return keys;
		}

		public List<string> GetParameters()
		{
			return values;
		}

		/// <summary>
		/// Adds one parameter. A null value is sent as empty, and numbers are written in invariant
		/// culture so no locale separators appear.
		/// </summary>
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
		public void SetField(string key, string value)
		{
			// A repeated key overwrites the keyed value but adds a second numbered field.
			reply[key] = value;
			// e.g. commandname=x&errorcode=0&nick=a&type=2 gives field 0 "a" and field 1 "2".
			if (key != "commandname" && key != "errorcode") {
				fields.Add(value);
			}
		}

		public int GetFieldCount()
		{
			return fields.Count;
		}

		public bool GetField(string key, out string value)
		{
			return reply.TryGetValue(key, out value);
		}

		public bool GetField(int index, out string value)
		{
			// An index past the end yields null and false, as does a stored null.
			value = index < fields.Count ? fields[index] : null;
			return value != null;
		}

		// a reply field that lists rows, ((a,b,...),(a,b,...)): each row's values to read; false on an error reply
		protected bool ReadRows(int index, Action<DelimitedReader> row)
		{
			string list;
			// Rows are not read on an error reply or when the field is missing.
			if (HasError() || !GetField(index, out list)) {
				return false;
			}
			DelimitedReader reader = new DelimitedReader(ref list);
			while (reader.HasMore()) {
				string token = reader.ReadToken();
				row(new DelimitedReader(ref token));
			}
			return true;
		}

		public bool GetField(string key, out int value)
		{
			string text;
			value = 0;
			// value is 0 whenever false is returned.
			return GetField(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public bool GetField(int index, out int value)
		{
			string text;
			value = 0;
			return GetField(index, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public bool GetField(string key, out long value)
		{
			string text;
			value = 0;
			return GetField(key, out text) && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public void SetErrorCode(ErrorCodes code)
		{
			errorCode = code;
		}

		public ErrorCodes GetErrorCode()
		{
			return errorCode;
		}

		public void SetErrorMessage(string message)
		{
			errorMessage = message;
		}

		public string GetErrorMessage()
		{
			return errorMessage;
		}

		public bool HasError()
		{
			return errorCode != ErrorCodes.ERROR_OK;
		}

		// the command got no usable answer
		public bool IsCanceled()
		{
			// Covers both a command never answered and one answered with an error code.
			return !answered || HasError();
		}

		// the reply line is read: the command takes its values from it
		public void CompleteReply()
		{
			answered = true;
			// A reply that Execute rejects becomes ERROR_WRONGARGUMENTS, unless an error code is
			// already set.
			if (!Execute() && !HasError()) {
				SetErrorCode(ErrorCodes.ERROR_WRONGARGUMENTS);
				SetErrorMessage("invalid answer to " + name);
			}
		}

		public virtual bool Execute()
		{
			return !HasError();
		}

		// the request is done: the owner is told of an answered or failed command
		internal void Finish()
		{
			// Commands that were not answered and carry no error are not reported, so their owner
			// hears nothing.
			if (Owner != null && (answered || HasError())) {
				Owner.OnCommandResult(this);
			}
		}
	}
}
