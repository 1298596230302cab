/*
 * Network command that searches players by a pattern. On success, DelimitedReader splits the first
 * response field into tokens, and PlayerEntry.Parse turns each token into a Players item.
 */
namespace App.Services
{
	using System;
	using System.Collections.Generic;
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class FindPlayersRequest : NetworkCommand
	{
	   public class PlayerEntry
	   {
	      public int Id;
	
	      public string Name;
	
	      public PlayerEntry()
	      {
	      }
	
	      /// <summary>
	      /// A token such as "(42,Bob)" loses its first and last characters, is split on commas,
	      /// and yields Id 42 and Name "Bob". Extra parts are ignored, so "(7,A,B)" gives Name "A".
	      /// Fewer than two parts returns false, and a non-numeric id makes Convert.ToInt32 throw.
	      /// </summary>
	      public bool Parse(string text)
	      {
	         if (text.Length >= 2 && '(' == text[0])
	         {
	            text = text.Substring(1, text.Length - 2);
	         }
	
	         string[] parts = text.Split(',');
	         if (parts.Length >= 2)
	         {
	            Id = Convert.ToInt32(parts[0]);
	            Name = parts[1];
	            return true;
	         }
	
	         return false;
	      }
	   }
	
	   private string pattern;
	
	   public List<PlayerEntry> Players = new List<PlayerEntry>();
	
	   public FindPlayersRequest(State state, string pattern)
	   : base(state, "findplayers")
	   {
	      this.pattern = pattern;
	      A("pattern", pattern);
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public string GetPattern()
	   {
	      return pattern;
	   }
	
	   public override bool Execute()
	   {
	      if (HasError())
	      {
	         return false;
	      }
	
	      int count = GetFieldCount();
	      if (count > 0)
	      {
	         string data;
	         GetField(0, out data);
	         DelimitedReader reader = new DelimitedReader(ref data);
	         while (reader.HasMore())
	         {
	            string token = reader.ReadToken();
	            PlayerEntry entry = new PlayerEntry();
	            // Parsing stops at the first bad token, but entries added before it stay in
	            // Players. With no fields at all, Execute succeeds with an empty list.
	            if (!entry.Parse(token))
	            {
	               return false;
	            }
	
	            Players.Add(entry);
	         }
	      }
	
	      return true;
	   }
	}
}
