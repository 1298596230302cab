using System;
using System.Collections.Generic;
using AdLoading;

namespace Client
{
	// profilesync: the profile parts kept on the server, answered as pairs of name and xml.
	public class ProfileSyncCommand : NetworkCommand
	{
		/// <summary>
		/// Keyed by the parsed property, so a name that repeats keeps the last xml received.
		/// </summary>
		public Dictionary<Property, string> Properties = new Dictionary<Property, string>();

		public ProfileSyncCommand() : base(null, "profilesync")
		{
		}

		public override bool Execute()
		{
			if (HasError()) {
				return false;
			}
			// Fields are read as name/xml pairs, and a trailing unpaired field is ignored. Names
			// that match no Property value, compared case-insensitively, are skipped.
			for (int i = 0; i + 1 < GetFieldCount(); i += 2) {
				string name, xml;
				Property property;
				GetField(i, out name);
				GetField(i + 1, out xml);
				if (Enum.TryParse(name, true, out property)) {
					Properties[property] = xml;
				}
			}
			return true;
		}
	}
}
