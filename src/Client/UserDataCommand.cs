/*
 * Reads the player's stored registration details from the userdata answer: thirteen fields in
 * fixed order. The gender text becomes a bool and the birth date parts become a DateTime.
 */
using System;
using AdLoading;

namespace Client
{
	// userdata: the registration details the server keeps for the player, to edit them.
	public class UserDataCommand : NetworkCommand
	{
		public string Email;
		public string Accepted;
		public string FirstName;
		public string LastName;
		public bool IsMale;
		public DateTime BirthDate;
		public string Street;
		public string StreetNo;
		public string Place;
		public string Postcode;
		public string Country;

		public UserDataCommand(State owner) : base(owner, "userdata")
		{
		}

		public override bool Execute()
		{
			// On an error nothing is read, and every field keeps its previous value.
			if (HasError()) {
				return false;
			}
			string male, day, month, year;
			GetField(0, out Email);
			GetField(1, out Accepted);
			GetField(2, out FirstName);
			GetField(3, out LastName);
			GetField(4, out male);
			GetField(5, out day);
			GetField(6, out month);
			GetField(7, out year);
			GetField(8, out Street);
			GetField(9, out StreetNo);
			GetField(10, out Place);
			GetField(11, out Postcode);
			GetField(12, out Country);
			// Only the text "1" counts as male. Any other value gives false.
			IsMale = male == "1";
			int d, m, y;
			// BirthDate is set only when all three parts parse as integers; otherwise it keeps its
			// old value. Day 5, month 3 and year 1990 give new DateTime(1990, 3, 5), year first.
			if (int.TryParse(day, out d) && int.TryParse(month, out m) && int.TryParse(year, out y)) {
				BirthDate = new DateTime(y, m, d);
			}
			return true;
		}
	}
}
